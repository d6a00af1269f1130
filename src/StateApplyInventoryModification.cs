/*
 * Sends a serialized inventory change to the server while a modal message is shown. OnEnter
 * records the economy manager's initialized flag, clears it and calls SendToServer. SendToServer
 * passes the current inventory through Logger.Clone, applies the change to the result and queues
 * it on the shop transfer state. OnControlCompleted routes that state's outcome to
 * connection-error, command-error or success handling, and OnExit writes the recorded flag back.
 */
using System.Linq;

public class StateApplyInventoryModification : State
{
    /// <summary>
    /// Serialized modification set by the caller before entry; null or empty makes OnEnter return
    /// without contacting the server.
    /// </summary>
    public string InventoryModification;

    StateNetworkMessage m_msg;
    InAppInventoryItems m_inventoryModification;
    bool InitializedInventory;

    public bool HasFinished
    {
        get { return m_didFinish; }
        private set { m_didFinish = value; }
    }
    bool m_didFinish;
    
    public override void OnControlCompleted(ControlNode sender)
    {
        base.OnControlCompleted(sender);
        // Only completions from the shop transfer state are handled, and connection errors are
        // checked before command errors.
        StateNetworkTransferShop sendinShop = sender as StateNetworkTransferShop;

        if (sendinShop == null) { return; }

        if (sendinShop.HadConnectionError)
        {
            HandleConnection();
            return;
        }
        if (sendinShop.HadError)
        {
            // Takes the first command whose error log is non-empty; when there is none,
            // serverMessage is null and the shown text ends at the newline.
            string serverMessage = sendinShop.FindCommands<i.INetworkRequest>()
                .Where(command => VisualItemHasErrorLogs(command))
                .Select(command => GetErrorLog(command))
                .FirstOrDefault();
            Handle(serverMessage);
            return;
        }

        HandleSuccess();
    }

    public override void OnExit()
    {
        State.ar<EconomyManagerBase>().InventoryInitialized = InitializedInventory;
        base.OnExit();
    }

    public override void OnEnter()
    {
        base.OnEnter();

        EconomyManagerBase inventoryManager = State.ar<EconomyManagerBase>();
        InitializedInventory = inventoryManager.InventoryInitialized;
        if (string.IsNullOrEmpty(InventoryModification))
        {
            b();
            return;
        }

        // The flag stays false while the request is in flight; OnExit restores the value read on
        // entry.
        State.ar<EconomyManagerBase>().InventoryInitialized = false;

        IsModal = true;
        m_msg = this.aK<StateNetworkMessage>();
        m_msg.OnButtonOkClick = HandleSuccessResponse;
        m_msg.OnButtonCancelClick = HandleCancelClick;
        m_msg.OnButtonRetryClick = HandleRetryClick;

        SendToServer();
    }

    private void HandleCancelClick()
    {
        b();
    }

    private void HandleSuccessResponse()
    {
        b();
    }

    private void HandleRetryClick()
    {
        // Retry repeats the whole send, deserializing InventoryModification again and starting
        // from the inventory as it is now.
        SendToServer();
    }

    private void Handle(string message)
    {
        message = global::Client.Localizer.C("StateNetworkTransfer.Text.CommandError") + "\n" + message;
        m_msg.J(message);
        m_msg.A(false, true, true);
    }

    private void HandleConnection()
    {
        m_msg.J(global::Client.Localizer.C("StateNetworkTransfer.Text.ConnectionError"));
        m_msg.a(false, true, true);
    }

    private void HandleSuccess()
    {
        IabManager iabManager = State.ar<IabManager>();
        // Applies the modification kept from SendToServer, which is why it is cleared only after
        // this call.
        iabManager.Inventory.A(m_inventoryModification);

        iabManager.Inventory.A().OnSendSuccess();
        iabManager.Inventory.d();
        m_inventoryModification = null;

        HasFinished = true;
        m_msg.J(global::Client.Localizer.C("StateApplyInventoryModification.Text.Finished"));
        m_msg.B(false, false, false);

        ControlNode.A(new IabManager.BillingContext(), true);
    }

    private void SendToServer()
    {
        HasFinished = false;
        m_msg.J(global::Client.Localizer.C("StateApplyInventoryModification.Text"));
        m_msg.A(true, true, false);
        string errorReason;
        m_inventoryModification = InAppInventoryItems.DeserializeFromServer(InventoryModification, out errorReason);
        // The request carries the current inventory with the admin modification applied, together
        // with the edition id.
        var result = global::Client.Logger.Clone<InAppInventoryItems>(State.ar<IabManager>().Inventory.A());
        result.ApplyAdminModification(m_inventoryModification);
        var stateNetworkTransferShop = State.ar<StateNetworkTransferShop>();
        var meta = State.ar<EconomyManagerBase>().GetEditionId();
        stateNetworkTransferShop.AddInventoryRequest(result, meta, true);
        ((ControlNode)this).d(stateNetworkTransferShop);

    }

    /// <summary>
    /// A request counts as having an error log when b() returns a non-empty string; GetErrorLog
    /// returns that same string.
    /// </summary>
    private static bool VisualItemHasErrorLogs(i.INetworkRequest visualItem)
    {
        return !string.IsNullOrEmpty(visualItem.b());
    }

    private static string GetErrorLog(i.INetworkRequest visualItem)
    {
        return visualItem.b();
    }
}
