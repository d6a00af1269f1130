/*
 * Collects network requests into a batch and sends them over one protocol client when the state is
 * entered. Callers add commands while the state is inactive and then transition to it. Each
 * response that belongs to the batch is counted; once all have answered, or a connection-level
 * error arrives, the network stops and completion is sent. The owner then reads HadError,
 * HadConnectionError and the requests through FindFirstCommand or FindCommands. The batch stays
 * readable after exit and is replaced only when the next command is added.
 */
using Client;
using System.Collections.Generic;
using i;
using J;
using Api.Requests;

public class StateNetworkTransferShop : State
{
    /// <summary>
    /// Number of responses received for the current batch; the transfer completes when it equals
    /// the batch's command count.
    /// </summary>
    int mCurrentProtocolRequestCount;
    CommandBatch mBatchRequest;
    bool mConnectionError;
    bool mCommandsError;
    ProtocolClient mProtocol;
    /// <summary>
    /// When true, the next added command starts a fresh batch; it is set again on exit, so the
    /// previous batch stays readable until then.
    /// </summary>
    bool mReleaseBatch = true;

	public CommandBatch BatchRequest 
    { 
        get { return mBatchRequest; } 
        private set { mBatchRequest = value; } 
    }
    
    public bool HadConnectionError 
    { 
        get { return mConnectionError; } 
        private set { mConnectionError = value; } 
    }
    
    public bool HadError 
    { 
        get { return mCommandsError; } 
        private set { mCommandsError = value; } 
    }
    
    public ProtocolClient Protocol 
    {
        get { return mProtocol; } 
        private set { mProtocol = value; } 
    }

    public override void Awake()
    {
        base.Awake();
        BatchRequest = new CommandBatch();
    }

    public override void OnNodeReceived(ControlNode command) 
    {
        base.OnNodeReceived(command);
        // A version-check state reporting back also finishes this transfer.
        if(command is StateCheckVersion)
        {
            SendCompleted();
        }
    }

    public override void OnExit()
    {
        StopNetwork();
        GetManager<MenuBarManager>().UnregisterState(this);
        base.OnExit();
        // Resetting these makes the next added command open a new batch and the next transfer
        // count from zero.
        mCurrentProtocolRequestCount = 0;
        mReleaseBatch = true;
    }

    public override void OnEnter()
    {
        base.OnEnter();
        StartTransfer();
    }

    public override void OnNetworkErrorReceived(object sender, ref bool error)
    {
        base.OnNetworkErrorReceived(sender, ref error);
        
        // Connection-level failures set both the general and the connection error flag and end the
        // transfer at once.
        if(sender is ConnectFailedMessage ||
            sender is ConnectionClosedMessage ||
            sender is ConnectionError ||
            sender is ServerErrorMessage)
        {
            HadError = true;
            HadConnectionError = true;
            SendComplete();
        }

        // Any error also turns off queue handling, which StartTransfer turns back on.
        if(HadError)
        {
            SetQueueHandling(false);
        }
    }

    public override void OnMessageReceived(object sender)
    {
        INetworkRequest command = (INetworkRequest)sender;
        // Only responses that belong to the current batch are counted; others go to the base
        // handler without affecting completion.
        for(int i = 0; i < BatchRequest.GetCommandCount(); i++)
        {
            if(BatchRequest.GetCommand(i) == command)
            {
                mCurrentProtocolRequestCount++;
                if(command.HadError())
                {
                    mCommandsError = true;
                    Logger.Log(LogCat.NETWORK, command.GetCommandName() + ": (" + command.GetErrorCode() + ") " + command.GetErrorString());
                }
                break;
            }
        }

        // Example: a batch of 2 completes after its second matching response; errors in single
        // commands do not stop the count.
        if(BatchRequest.GetCommandCount() > 0 && BatchRequest.GetCommandCount() == mCurrentProtocolRequestCount)
        {
            SendComplete();
        }

        base.OnMessageReceived(sender);
    }

    public void AddCommand(INetworkRequest command)
    {
        // Adding a command while the state is active only logs a warning; the command still joins
        // the current batch.
        if(IsActive())
        {
            Logger.LogWarning("StateNetworkTransfer.AddCommand: don't add commands, if the state is active!");
        }

        AddCommandToBatch(command);
    }

    public void AddEditionRequest()
    {
        GameArgumentsBase gameArgs = GetManager<GameArgumentsBase>();
        // Requires SetEdition to have run, because the edition id comes from GameArgumentsBase.
        string editionId = gameArgs.Edition.Id;
        AddCommand(new GetInventoryRequest(this, editionId));
    }

    public void AddLanguageRequest()
    {
        var uconfig = GetManager<UserConfigManager>().Config;
        GameArgumentsBase gameArgs = GetManager<GameArgumentsBase>();
        string editionId = gameArgs.Edition.Id;
        // The push token is sent only when the user config marks it valid; otherwise null is
        // passed.
        AddCommand(new RegisterInstallationDeviceRequest(this, editionId, uconfig.Language, uconfig.PushMessageTokenValid ? uconfig.PushMessageToken : null));
    }

    public void AddInventoryRequest(InAppInventoryItems currentInventory, string userId, bool resetToDefault = false)
    {
        GameArgumentsBase gameArgs = GetManager<GameArgumentsBase>();
        string editionId = gameArgs.Edition.Id;
        // The inventory is serialized with the given user id, and resetToDefault is passed through
        // to the request.
        AddCommand(new SetInventoryRequest(this, editionId, currentInventory.SerializeForServer(userId), resetToDefault, true));
    }

    public void AddCommands(List<INetworkRequest> commands)
    {
        foreach(var c in commands)
        {
            AddCommand(c);
        }
    }

    /// <summary>
    /// Behaves the same as AddCommand apart from the warning text.
    /// </summary>
    public void AddOfflineCommand(INetworkRequest command)
    {
        if(IsActive())
        {
            Logger.LogWarning("StateNetworkTransfer.AddOfflineCommand: don't add commands, if the state is active!");
        }

        AddCommandToBatch(command);
    }

    /// <summary>
    /// Scans the batch in order; owners use it after completion to read results.
    /// </summary>
    public T FindFirstCommand<T>() where T : INetworkRequest
    {
        for(int i = 0; i < BatchRequest.GetCommandCount(); i++)
        {
            var com = BatchRequest.GetCommand(i);
            if(com is T)
            {
                return com as T;
            }
        }
        return null;
    }

    public List<T> FindCommands<T>() where T : INetworkRequest
    {
        var result = new List<T>();
        for(int i = 0; i < BatchRequest.GetCommandCount(); i++)
        {
            var com = BatchRequest.GetCommand(i);
            if(com is T)
            {
                result.Add(com as T);
            }
        }
        return result;
    }

    /// <summary>
    /// Disposes any previous client, then connects with server handle 1 and the edition's
    /// FacebookGame setting, with command bundling turned off.
    /// </summary>
    void SendProtocol()
    {
        CancelProtocol();
        GameArgumentsBase gameArgs = GetManager<GameArgumentsBase>();
        Protocol = new ProtocolClient(new ProtocolListener(this), gameArgs.GsServerHandle(1), 0, gameArgs.Edition.FacebookGame);
        Protocol.SupportsCommandBundling(false);
    }

    public override void UpdateOrdered()
    {
        base.UpdateOrdered();
    }

    void AddCommandToBatch(INetworkRequest command)
    {
        if(command != null)
        {
            command.Context = this;
            // The first command after an exit replaces the old batch instead of being appended to
            // it.
            if(mReleaseBatch)
            {
                BatchRequest = new CommandBatch();
                mReleaseBatch = false;
            }
            BatchRequest.AddCommand(command);
        }
    }

    void CancelProtocol()
    {
        if(Protocol != null)
        {
            Protocol.Dispose();
            Protocol = null;
        }
    }

    void SendComplete()
    {
        StopNetwork();

        SendCompleted();
    }

    void StartTransfer()
    {
        HadError = false;
        HadConnectionError = false;
        SetQueueHandling(true);

        // An empty batch completes immediately without opening a connection.
        if(BatchRequest.GetCommandCount() == 0)
        {
            SendComplete();
            return;
        }
        
        // An existing client is reused; a new one is created only when none exists.
        if(Protocol == null)
        {
            SendProtocol();
        }
        
        // The counter is reset just before sending, so responses to this batch are counted from
        // zero.
        mCurrentProtocolRequestCount = 0;
        if(Protocol != null && BatchRequest.GetCommandCount() > 0)
        {
            Protocol.RequestCommand(BatchRequest);
        }
    }
}
