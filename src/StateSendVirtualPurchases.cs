/*
 * Sends all pending virtual-currency transfer records as one sessionless batch and removes each
 * record from the inventory as its request succeeds. It completes when no records are left or none
 * were pending.
 */
using System.Collections.Generic;
using System.Linq;
using Game2;
using Api.Requests;
using Client;
using i;

public class StateSendVirtualPurchases : StateSendSessionless 
{
    List<InAppInventory.TransferRecord> mSendingPurchases;

    public override RequestMode GetRequestMode()
    {
        return RequestMode.Sessionless;
    }

    protected override void ProcessCommand(INetworkRequest c)
    {
        // Responses are matched by order: each successful one removes the oldest record still
        // queued.
        var current = mSendingPurchases.First();
        mSendingPurchases.RemoveAt(0);

        var iabMgr = GetManager<IabManager>();
        iabMgr.Inventory.GetTransfers().Remove(current);
        
        if(mSendingPurchases.Count == 0)
        {
            CompleteRequest();
        }
    }

    public override void OnEnter()
    {
        base.OnEnter();
        
        var inventory = GetManager<IabManager>().Inventory;
        if(inventory.GetTransfers().Count == 0)
        {
            CompleteRequest();
            return;
        }

        // Copied, so removals from the inventory do not change the list being sent.
        mSendingPurchases = new List<InAppInventory.TransferRecord>(inventory.GetTransfers());

        var gameArgs = GetManager<GameArgumentsBase>();
        var deviceId = gameArgs.Edition.Id;
        foreach(var pd in mSendingPurchases)
        {
            AddCommand(new VirtualPurchaseRequest(this, deviceId, pd));
        }

        SendRequest();
    }

    protected override void CompleteRequest()
    {
        base.CompleteRequest();

        // Only a command error drops the remaining records; records survive a connection error.
        if(HadError && !HadConnectionError)
        {
            // the transaction could not be send to the Server.
            // Remove all send virtual purchases, because we can't
            // interact with the server anyway
            
            Logger.Log(GetType().Name + " failed, command error");

            var iabMgr = GetManager<IabManager>();

            mSendingPurchases.ForEach(vp => iabMgr.Inventory.GetTransfers().Remove(vp));
        }
    }
}
