/*
 * Sends every pending in-app purchase to the server as one sessionless batch of purchase requests
 * and removes each purchase from the inventory's purchase list as its response arrives. With no
 * pending purchases it completes at once.
 */
using System.Collections.Generic;
using System.Linq;
using Api.Requests;
using Client;
using i;

public class StateSendPurchases : StateSendSessionless
{
    List<IabManager.Purchase> mSendingPurchases;

    public override RequestMode GetRequestMode()
    {
        return RequestMode.Sessionless;
    }

    protected override void ProcessCommand(INetworkRequest c)
    {
        // Each successful response removes the oldest queued purchase, so responses are matched to
        // purchases by order, not by content.
        var current = mSendingPurchases.First();
        mSendingPurchases.RemoveAt(0);
        
        var iabMgr = GetManager<IabManager>();
        iabMgr.Inventory.GetPurchases().Remove(current);
        
        if(mSendingPurchases.Count == 0)
        {
            CompleteRequest();
        }
    }

    public override void OnEnter()
    {
        base.OnEnter();

        var inventory = GetManager<IabManager>().Inventory;
        if(inventory.GetPurchases().Count == 0)
        {
            CompleteRequest();
            return;
        }
        
        // A copy, so removals from the inventory list do not change the list being sent.
        mSendingPurchases = new List<IabManager.Purchase>(inventory.GetPurchases());
        
        var gameArgs = GetManager<GameArgumentsBase>();
        var deviceId = gameArgs.Edition.Id;
        foreach(var pd in mSendingPurchases)
        {
            AddCommand(new PurchaseRequest(this, deviceId, pd));
        }
        
        SendRequest();
    }
    
    protected override void CompleteRequest()
    {
        base.CompleteRequest();
        
        // On a command error the remaining purchases are dropped from the inventory; after a
        // connection error they stay in it.
        if(HadError && !HadConnectionError)
        {
            Logger.Log(GetType().Name + " failed, command error");
            
            // If the command failed, we can remove the transactions, because there
            // is nothing we can do now.
            var iabMgr = GetManager<IabManager>();
            
            mSendingPurchases.ForEach((p) => iabMgr.Inventory.GetPurchases().Remove(p));
        }
    }
}
