/*
 * Fetches the inventory for the current edition with a sessionless request and stores it in the
 * IabManager inventory. When the answer also carries an Edition string,
 * StateApplyInventoryModification runs as a child with that string, and the request completes once
 * the child finishes. A command error marks the state so that later entries skip the request.
 */
using Logger = Client.Logger;

public  class StateGetInventory : StateSendSessionless
{
    bool GotCommandError;

    public override StateSendSessionless.RequestMode GetRequestMode()
    {
        return StateSendSessionless.RequestMode.Sessionless;
    }

    public override void OnControlCompleted(ControlNode sender)
    {

        StateApplyInventoryModification modification = sender as StateApplyInventoryModification;
        if ( modification != null)
        {
            CompleteRequest();
        }
        
    }

    protected override void ProcessCommand(i.INetworkRequest thisIsTheAnswer)
    {
        Api.Requests.GetInventoryRequest getInventoryMessage = thisIsTheAnswer as Api.Requests.GetInventoryRequest;
        // Any other answer type is logged and ends the request without touching the inventory.
        if (getInventoryMessage == null)
        {
            Logger.A("8" + thisIsTheAnswer);
            CompleteRequest();
            return;
        }

        string errorReason;
        InAppInventoryItems inventory = InAppInventoryItems.DeserializeFromServer(getInventoryMessage.Inventory, out errorReason);
        // A deserialize error is reported, but the returned inventory is still stored below.
        if (!string.IsNullOrEmpty(errorReason))
        {
            State.ar<EconomyManagerBase>().ReportInventoryError(errorReason);
        }

        State.ar<IabManager>().Inventory.aRA = true;
        State.ar<IabManager>().Inventory.A().SetFromServer(inventory);
        State.ar<IabManager>().Inventory.d();

        if (string.IsNullOrEmpty(getInventoryMessage.Edition))
        {
            CompleteRequest();
        }
        else
        {
            StateApplyInventoryModification b = State.ar<StateApplyInventoryModification>();
            b.InventoryModification = getInventoryMessage.Edition;
            ((ControlNode)this).d((ControlNode)b);
        }
    }

    public override void OnEnter()
    {
        base.OnEnter();

        // Set by CompleteRequest after a command error; connection errors leave it unset, so those
        // cases send the request again on the next entry.
        if (GotCommandError)
        {
            this.b();
            return;
        }

        GameArgumentsBase cuca = State.ar<GameArgumentsBase>();
        string saveFileKey = cuca.Edition.Id;
        this.AddCommand(new Api.Requests.GetInventoryRequest(this, saveFileKey));
        SendRequest();
    }

    protected override void CompleteRequest()
    {
        base.CompleteRequest();

        if (HadError && !HadConnectionError)
        {
            Logger.Error(GetType().Name + " failed, command error", null);
            GotCommandError = true;
        }
    }
}
