/*
 * Base for states that send one batch of requests in sessionless mode and report completion.
 * Subclasses add commands in OnEnter, call SendRequest, and decide in ProcessCommand when to call
 * CompleteRequest. A failing command or a connection-level error completes the request without
 * ProcessCommand being involved. CompleteRequest disposes the protocol client, moves the batch to
 * FinishedBatchRequest and clears it, so each send starts a new batch.
 */
using i;
using J;
using Client;

public abstract class StateSendSessionless : State
{
    int mCurrentProtocolRequestCount;
    CommandBatch mBatchRequest;
    CommandBatch mFinishedBatchRequest;
    bool mConnectionError;
    bool mCommandsError;
    ProtocolClient mProtocol;

    public enum RequestMode
    {
        Standard,
        Sessionless
    }
    
    public abstract RequestMode GetRequestMode();
    protected abstract void ProcessCommand(INetworkRequest c);

    public CommandBatch BatchRequest 
    { 
        get { return mBatchRequest; } 
        private set { mBatchRequest = value; } 
    }

    public CommandBatch FinishedBatchRequest 
    { 
        get { return mFinishedBatchRequest; } 
        private set { mFinishedBatchRequest = value; } 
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

    public override void OnNetworkErrorReceived(object sender, ref bool error)
    {
        base.OnNetworkErrorReceived(sender, ref error);

        // These messages set both error flags and finish the request immediately.
        if(sender is ConnectFailedMessage ||
            sender is ConnectionClosedMessage ||
            sender is ConnectionError ||
            sender is ServerErrorMessage)
        {
            HadError = true;
            HadConnectionError = true;
            CompleteRequest();
        }
    }
    
    public override void OnMessageReceived(object sender)
    {
        base.OnMessageReceived(sender);

        // After the first error, any further responses are ignored.
        if(HadError)
        {
            return;
        }
        
        INetworkRequest c = sender as INetworkRequest;
        if(c == null) 
        {
            return;
        }

        // A single command error ends the whole batch, and ProcessCommand is not called for that
        // response.
        if(c.HadError())
        {
            HadError = true;
            CompleteRequest();
            return;
        }

        ProcessCommand(c);
    }

    protected void AddCommand(INetworkRequest command)
    {
        if(command == null) 
        {
            Logger.LogWarning();
            return;
        }
        
        command.Context = this;
        // The batch is created on first use because CompleteRequest clears it.
        if(BatchRequest == null)
        {
            BatchRequest = new CommandBatch();
        }
        BatchRequest.AddCommand(command);
    }

    protected virtual void CompleteRequest()
    {
        CancelProtocol();
        
        FinishedBatchRequest = BatchRequest;
        BatchRequest = null;

        SendCompleted();
    }

    protected void SendRequest()
    {
        HadError = false;
        HadConnectionError = false;
        
        // Sessionless is the second enum value, so the server handle becomes 1; Standard would
        // give 0.
        mCurrentProtocolRequestCount = (int)GetRequestMode();
        // At least one AddCommand call must come first, because BatchRequest is null otherwise.
        if(BatchRequest.GetCommandCount() == 0)
        {
            CompleteRequest();
            return;
        }
        
        if(Protocol == null)
        {
            GameArgumentsBase gameArgs = GetManager<GameArgumentsBase>();
            // A client is created only when none exists; CompleteRequest disposes it, so the next
            // send after a completion builds a new one.
            Protocol = new ProtocolClient(new ProtocolListener(this), gameArgs.GsServerHandle(mCurrentProtocolRequestCount), 0, gameArgs.Edition.FacebookGame);
            Protocol.SupportsCommandBundling(false);
        }
        
        if(Protocol != null)
        {
            Protocol.RequestCommand(BatchRequest);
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
}
