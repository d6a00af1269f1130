/*
 * Runs the first-time economy set-up for an installation. OnEnter completes at once if the device
 * is already registered; otherwise it prepares the network error dialog and requests the latest
 * live asset archive. After the assets load, a shop transfer registers the device and fetches the
 * server inventory. OnNodeReceived then either adopts the server inventory or uploads the local or
 * default one, may apply an edition modification, and finishes when the push-message state reports
 * back. Connection failures switch the dialog to offer retry or quit.
 */
using Client;
using System.Linq;
using Api.Requests;
using i;
using UnityEngine;
using Logger = Client.Logger;

public class StateInitEconomy : State
{
    /// <summary>
    /// Set once a connection error has been shown; after that, cancelling quits, and
    /// InitializationComplete stops before the push-message step.
    /// </summary>
    bool mConnectionError;
    /// <summary>
    /// Edition string from the inventory response; when it is non-empty, SaveInventory hands it to
    /// the modification state before completing.
    /// </summary>
    string mInventoryModification;
    /// <summary>
    /// The inventory queued for upload; it is later compared by reference to decide whether the
    /// local items must be replaced.
    /// </summary>
    InAppInventoryItems mOfflineInventory;
    StateNetworkMessage mConnectionErrorMessage;
    LiveAssetManager mLaManager;

    public override void OnNodeReceived(ControlNode command)
    {
        base.OnNodeReceived(command);

        // The push registration is the last step: the set-up has finished and leaves the tree.
        if(command is StateInitPushMessage)
        {
            Finish();
            return;
        }

        // The modification state reporting back means the inventory is final.
        var applyInventory = command as StateApplyInventoryModification;
        if(applyInventory != null)
        {
            InitializationComplete();
            return;
        }
        
        // Only shop transfer results are handled below; any other node is ignored.
        var state = command as StateNetworkTransferShop;
        if(state == null)
        {
            return;
        }

        if(state.HadConnectionError)
        {
            ConnectionError();
            return;
        }

        // The first non-empty error string among the batch's requests is shown; if none has one,
        // DisplayRetry uses the generic text.
        if(state.HadError)
        {
            var commands = state.FindCommands<INetworkRequest>();
            var errorString = commands.Where(c => !string.IsNullOrEmpty(c.GetErrorString())).Select(c => c.GetErrorString()).FirstOrDefault();
            DisplayRetry(errorString);
            return;
        }

        // A batch containing a GetInventoryRequest is the registration-and-fetch transfer started
        // after asset loading.
        var response = state.FindFirstCommand<GetInventoryRequest>();
        if(response != null)
        {
            mInventoryModification = response.Edition;
            
            var iabMgr = GetManager<IabManager>();
            iabMgr.Inventory.HasChanges = true;

            InAppInventoryItems serverInventory = null;
            if(!string.IsNullOrEmpty(response.Inventory))
            {
                string userId;
                // A non-empty user id coming out of deserialization is reported to the economy
                // manager as an inventory error.
                serverInventory = InAppInventoryItems.DeserializeFromServer(response.Inventory, out userId);
                if(!string.IsNullOrEmpty(userId))
                {
                    GetManager<EconomyManagerBase>().ReportInventoryError(userId);
                }
            }

            // When there is no usable server inventory, an empty local inventory is replaced by
            // the economy's default one; otherwise the local items are uploaded.
            if(serverInventory == null)
            {
                Logger.DebugLog(LogCat.IN_APP_PURCHASE, "empty inventory on server");

                if(iabMgr.Inventory.IsEmpty())
                {
                    Logger.DebugLog(LogCat.IN_APP_PURCHASE, "create initial inventory on server");

                    // If we don't have an inventory yet (meaning the current one is empty and we didn't
                    // receive an initial inventory either)
                    // we have to create it now on the server.
                    mOfflineInventory = GetManager<EconomyManagerBase>().GetInventory();
                }
                else
                {
                    Logger.DebugLog(LogCat.IN_APP_PURCHASE, "send local inventory to server");

                    // If the inventory is not empty, but the server had no inventory yet, we'll send the client
                    // inventory to the server.
                    mOfflineInventory = iabMgr.Inventory.GetItems();
                }

                // The upload is scheduled through Timer rather than started inside this callback.
                Timer.Add(SendLocalInventoryToServer, 1);
            }
            else
            {
                Logger.DebugLog(LogCat.IN_APP_PURCHASE, "9");

                // Load successful, overwrite local state.
                iabMgr.Inventory.GetItems().SetFromServer(serverInventory);
                iabMgr.Inventory.Save();
                
                SaveInventory();
                // Returning here skips the upload-result branch below.
                return;
            }
        }

        // Result of the upload: if the uploaded object is not the local item list (the
        // default-inventory case), the local items are cleared and then filled from it. In either
        // case the items are then marked as sent and saved.
        var resetToDefaultResponse = state.FindFirstCommand<SetInventoryRequest>();
        if(resetToDefaultResponse != null)
        {
            var iabMgr = GetManager<IabManager>();
            if(!ReferenceEquals(iabMgr.Inventory.GetItems(), mOfflineInventory))
            {
                iabMgr.Inventory.GetItems().Clear();
                iabMgr.Inventory.GetItems().ApplyAdminModification(mOfflineInventory);
            }
            iabMgr.Inventory.GetItems().OnSendSuccess();
            iabMgr.Inventory.Save();
            SaveInventory();
        }
    }

	public override void OnEnter()
    {
        base.OnEnter();

        // Entering again through Retry starts with a clear error flag and no pending modification.
        mConnectionError = false;
        mInventoryModification = "";

        var uconfig = GetManager<UserConfigManager>().Config;
        // An already registered device skips all network work.
        if(uconfig.InstallationDeviceRegistered)
        {
            InitializationComplete();
            return;
        }
        else
        {
            mConnectionErrorMessage = GetState<StateNetworkMessage>();
            // OK and Cancel share one handler: the first press shows the connection error, and a
            // press after that quits.
            mConnectionErrorMessage.OnButtonOkClick = mConnectionErrorMessage.OnButtonCancelClick = ConnectionRetryCancel;
            mConnectionErrorMessage.OnButtonRetryClick = Retry;
            mConnectionErrorMessage.SetText(Localizer.Get("StateInitEconomy.Text"));
            mConnectionErrorMessage.SetParam(true, true, false);
            mLaManager = GetManager<LiveAssetManager>();
            mLaManager.RequestLatestArchive(AssetLoadingCompleted);
        }
    }

    public override void OnGui()
    {
        base.OnGui();

        // The debug Skip button appears only when the IAB skip toggle is on.
        if(!Logger.HasFlag(FeatureToggles.ENABLE_IAB_SKIP))
        {
            return;
        }

        if(GUI.Button(new Rect(RootNode.ScreenWidthScaled * 0.25f, 0, RootNode.ScreenWidthScaled * 0.5f, Screen.height * 0.1f), "Skip"))
        {
            // Skipping applies the default inventory locally without any server call.
            var defaultInventory = GetManager<EconomyManagerBase>().GetInventory();
            var iabMgr = GetManager<IabManager>();
            iabMgr.Inventory.GetItems().ApplyAdminModification(defaultInventory);
            iabMgr.Inventory.Save();
            InitializationComplete();
        
            // InitializationComplete moves to the push state unless a connection error occurred;
            // SendCompleted runs only if this state is still active after that.
            if(IsActive())
            {
                SendCompleted();
            }
        }
    }

    void SaveInventory()
    {
        // Without a modification string, the set-up completes at once; otherwise the modification
        // state runs first, and its report back calls InitializationComplete.
        if(string.IsNullOrEmpty(mInventoryModification))
        {
            InitializationComplete();
        }
        else
        {
            var saveInventory = GetManager<StateApplyInventoryModification>();
            saveInventory.InventoryModification = mInventoryModification;
            TransitionTo(saveInventory);
        }
    }

    void ConnectionRetryCancel()
    {
        if(GetManager<EconomyManagerBase>().InventoryInitialized)
        {
            return;
        }

        if(mConnectionError)
        {
            Logger.Quit();
        }
        else
        {
            ConnectionError();
        }
    }

    /// <summary>
    /// Enters this state again, so OnEnter runs the whole sequence from the start.
    /// </summary>
    void Retry()
    {
        TransitionTo<StateInitEconomy>();
    }

    void AssetLoadingCompleted(bool hadError)
    {
        // A failed asset load shows the connection error without contacting the shop server.
        if(hadError)
        {
            ConnectionError();
        }
        else
        {
            var netstate = GetManager<StateNetworkTransferShop>();
            // Both requests go into one batch: first the device registration with language and
            // push token, then the inventory fetch.
            netstate.AddLanguageRequest();
            netstate.AddEditionRequest();
            TransitionTo(netstate);
        }
    }

    void DisplayRetry(string msg)
    {
        if(string.IsNullOrEmpty(msg))
        {
            msg = Localizer.Get("StateNetworkTransfer.Text.ConnectionFailed");
        }
        
        mConnectionErrorMessage.SetText(msg);
        mConnectionErrorMessage.SetParam(false, true, true);
    }

    void ConnectionError()
    {
        mConnectionError = true;
        mConnectionErrorMessage.SetText(Localizer.Get("StateInitEconomy.Text.ConnectionError"));
        // The second button flag is false on iPhone builds and true on all others.
        mConnectionErrorMessage.SetButtonStates(false, Logger.GetBuildTarget() != MagicBuildTarget.iPhone ? true : false, true);
    }

    /// <summary>
    /// Marks the device as registered and saves the user config, so later runs of OnEnter complete
    /// immediately. The inventory flag and the billing broadcast happen even after a connection
    /// error, but only the error-free path moves on to push registration.
    /// </summary>
    void InitializationComplete()
    {
        var userConfig = GetManager<UserConfigManager>();
        var uconfig = GetManager<UserConfigManager>().Config;
        uconfig.InstallationDeviceRegistered = true;
        userConfig.SaveConfig();

        GetManager<EconomyManagerBase>().InventoryInitialized = true;
        ControlNode.Broadcast(new IabManager.BillingContext(), true);
        if(mConnectionError)
        {
            return;
        }
        TransitionTo<StateInitPushMessage>();
    }

    void SendLocalInventoryToServer()
    {
        // Parameterless overload for Timer.Add that forwards the queued inventory.
        SendLocalInventoryToServer(mOfflineInventory);
    }

    void SendLocalInventoryToServer(InAppInventoryItems currentInventory)
    {
        var state = GetManager<StateNetworkTransferShop>();
        // The economy's edition id is serialized into the inventory as its user id.
        var userId = GetManager<EconomyManagerBase>().GetEditionId();
        state.AddInventoryRequest(currentInventory, userId, false);
        TransitionTo(state);
    }
}
