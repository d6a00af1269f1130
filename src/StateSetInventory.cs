/*
 * Uploads the local inventory items, serialized with the economy's edition id as user id, and on
 * success marks them as sent and saves them.
 */
using Api.Requests;
using Client;
using i;

public class StateSetInventory : StateSendSessionless 
{
    /// <summary>
    /// Set after a command error; from then on, entering this state completes at once without
    /// sending, and nothing in this class clears the flag.
    /// </summary>
    bool mResetToDefault;

    public override RequestMode GetRequestMode()
    {
        return RequestMode.Sessionless;
    }

    protected override void ProcessCommand(INetworkRequest c)
    {
        var resetResponse = c as SetInventoryRequest;
        if(resetResponse == null) 
        {
            Logger.LogWarning("11" + c);
        }
        
        // Any successful response, even one of an unexpected type, ends the request.
        CompleteRequest();
    }
    
    public override void OnEnter()
    {
        base.OnEnter();
        
        if(mResetToDefault)
        {
            SendCompleted();
            return;
        }

        var gameArgs = GetManager<GameArgumentsBase>();
        var iabMgr = GetManager<IabManager>();

        var deviceId = gameArgs.Edition.Id;
        var userId = GetManager<EconomyManagerBase>().GetEditionId();
        var inventoryToSend = iabMgr.Inventory.GetItems().SerializeForServer(userId);

        AddCommand(new SetInventoryRequest(this, deviceId, inventoryToSend, false, true));

        SendRequest();
    }

    protected override void CompleteRequest()
    {
        base.CompleteRequest();
        
        // A connection error leaves the items unsent and the flag unchanged, so the next entry
        // sends again.
        if(HadError)
        {
            if(!HadConnectionError)
            {
                // The server command failed.
                
                Logger.Log(GetType().Name + " failed, command error");

                mResetToDefault = true;
            }
        }
        else
        {
            var iabMgr = GetManager<IabManager>();
            iabMgr.Inventory.GetItems().OnSendSuccess();
            iabMgr.Inventory.Save();
        }
    }
}
