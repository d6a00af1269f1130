using Constants = Magic.Game.Common.Constants;

/// <summary>
/// Modal state that shows progress, success and failure messages for purchases and restores, and
/// closes itself on minor errors or when nothing was bought.
/// </summary>
public class StateIab : State
{
    protected ResultState resultState;

    private IabManager iabManager;

    public bool WasError
    {
        get
        {
            return resultState == ResultState.Failed;
        }
    }

    #region State-methods

    public override void OnNodeAdded(ControlNode node)
    {
        base.OnNodeAdded(node);

        // The message child closing (its result read) closes this state.
        if (node is StateMultiMessage)
        {
            b();
        }
    }

    public override void OnExit()
    {
        ar<MenuBarManager>().UnregisterState(this);
        base.OnExit();
    }

    public override void OnEnter()
    {
        base.OnEnter();

        IsModal = true;

        ar<MenuBarManager>().RegisterState(this);            

        iabManager = ar<IabManager>();
    }

    public override void OnMessage(object message, ref bool handled)
    {
        base.OnMessage(message, ref handled);

        // A non-failure result with no purchase ends the state quietly.
        if (message is IabManager.ResultMessage)
        {
            var casted = message as IabManager.ResultMessage;
            if (casted.IsFailure())
            {
                HandleResult(casted.Result);
            }
            else
            {
                FinishWithoutPurchases();
            }
        }
        else if (message is IabManager.PurchaseResponse)
        {
            var casted = message as IabManager.PurchaseResponse;

            // Consumable and non-consumable purchases use different success texts.
            string leftTextKey = casted.Purchase.B() ? "StateIab.Purchased.Consumable" : "StateIab.Purchased";
            string content = Client.Localizer.C(leftTextKey);
            ShowMessage(ResultState.Done, content);
        }
        else if (message is IabManager.RestoredPurchasesEvent)
        {
            string content = Client.Localizer.C("StateIab.Restored");
            ShowMessage(ResultState.Done, content);
        }
        else if (message is IabManager.ProductListEvent)
        {
            FinishWithoutPurchases();
        }
    }

    /// <summary>
    /// Resumes the connection to the store plugin
    /// </summary>
    public void ReconnectStore()
    {
        iabManager.ResumePlugin();
    }

    /// <summary>
    /// Buy a product of the IAP-Shop using the given productId.
    /// </summary>
    /// <param Name="productId"></param>
    public void BuyProduct(string productId)
    {
        ShowMessage(ResultState.Busy, Client.Localizer.C("StateIab.InProgress"));
        iabManager.SetPluginKey(productId);
    }

    /// <summary>
    /// Restores any purchased items that were never consumed that the player currently owns.
    /// </summary>
    public void RestorePurchases()
    {
        ShowMessage(ResultState.Busy, Client.Localizer.C("StateIab.Restoring"));
        iabManager.ResetPlugin();
    }

    #endregion


    /// <summary>
    /// Sets resultState before UpdateMessageType, because the message type is derived from it. For
    /// example, Failed gives IabError. The message child is added only if it is not already shown,
    /// so repeated calls reuse one dialog.
    /// </summary>
    protected void ShowMessage(ResultState state, string text)
    {
        resultState = state;
        StateMultiMessage c = ar<StateMultiMessage>();
        if (!c.au())
        {
            aK<StateMultiMessage>();
        }
        UpdateMessageType();
        c.J(text);
    }


    private void UpdateMessageType()
    {
        StateMultiMessage multiMessage = ar<StateMultiMessage>();

        multiMessage.Type = resultState == ResultState.Busy ? StateMultiMessage.MessageType.Iab : resultState == ResultState.Failed ? StateMultiMessage.MessageType.IabError : StateMultiMessage.MessageType.IabSuccess;
    }

    /// <summary>
    /// Errors that occured during inApp are directly written to a human readable Name.
    /// </summary>
    /// <param Name="result"></param>
    public static string GetResultText(IabManager.IabResult result)
    {
        // The key is built from the enum name, so every IabResult needs a localized
        // "StateIab.<name>" entry.
        return Client.Localizer.C("StateIab." + result);
    }

    /// <summary>
    /// Checks wether the error is minor and can be discarded
    /// </summary>
    /// <param Name="result"></param>
    private bool IsMinorError(IabManager.IabResult result)
    {
        // These results close the state without showing an error.
        return result == IabManager.IabResult.ERROR_ITEMS_ALREADY_RECEIVED ||
                result == IabManager.IabResult.ERROR_INITIALIZING_FAILED ||
                result == IabManager.IabResult.ERROR_CONSUME;
    }

    /// <summary>
    /// Checks wether an error occured and takes appropriate action
    /// </summary>
    /// <param Name="result"></param>
    private void HandleResult(IabManager.IabResult result)
    {
        if (IsMinorError(result))
        {
            b();
        }
        else
        {
            var resultTxt = GetResultText(result);
            ShowMessage(ResultState.Failed, resultTxt);
        }
    }

    /// <summary>
    /// Called when the store responds that there are no items that the player owns
    /// at the moment.
    /// </summary>
    private void FinishWithoutPurchases()
    {
        resultState = ResultState.Done;
        b();
    }

    protected enum ResultState
    {
        Busy,
        Failed,
        Done
    }
}
