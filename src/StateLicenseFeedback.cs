/*
 * Modal feedback screen tied to LicensePluginManager. It loads the StateNetworkTransfer layout,
 * shows a localized message and one of its button canvases. ShowCanvas hides every canvas, shows
 * the chosen one and binds whichever OK, Cancel and Retry buttons it has. Retry swaps in an
 * in-progress text with only Cancel and calls the LicensePluginManager again. A
 * LicensePluginManager.jH message calls b().
 */
using Magic.Gui.Unity;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;

public class StateLicenseFeedback : State
{
    public bool CanRetry;

    //Canvas
    public Canvas CanvasCancel;
    public Canvas CanvasCancelRetry;
    public Canvas CanvasOk;
    public Text Text;

    public override void OnEnter()
    {
        base.OnEnter();

        IsModal = true;
        A(GuiReader.A(this, "StateNetworkTransfer") as Client.GuiLayout);

        Text.A(Client.Localizer.C("StateLicenseFeedback.Text"));

        // CanRetry must be set before entry: true picks the canvas with Retry, otherwise only
        // Cancel is offered.
        ShowCanvas(CanRetry ? CanvasCancelRetry : CanvasCancel);
    }

    public override void OnMessage(object message, ref bool handled)
    {
        base.OnMessage(message, ref handled);
        if (message is LicensePluginManager.jH)
        {
            b();
        }
    }

    #region Button-functions

    private void Cancel()
    {
        Client.Logger.m();
    }

    private void Retry()
    {
        Text.A(Client.Localizer.C("StateLicenseFeedback.Inprogress.Text"));

        ShowCanvas(CanvasCancel);
        ar<LicensePluginManager>().d(false);
    }

    /// <summary>
    /// Disables other Canvasses and Enables wanted Canvas along with linked Buttonresponse.
    /// </summary>
    private void ShowCanvas(Canvas canvas)
    {
        // Hiding all three first leaves exactly one canvas visible, including when Retry calls
        // this again.
        CanvasOk.Visible = CanvasCancel.Visible = CanvasCancelRetry.Visible = false;
        canvas.Visible = true;

        Button b;
        b = canvas.GetControlById<Button>("ButtonOk");
        if (b != null)
        {
            b.OnAction = this.OnOkClicked;
        }

        b = canvas.GetControlById<Button>("ButtonCancel");
        if (b != null)
        {
            b.OnAction = this.OnCancelClicked;
        }

        b = canvas.GetControlById<Button>("ButtonRetry");
        if (b != null)
        {
            b.OnAction = this.OnRetryClicked;
        }
    }
    #endregion

    #region Button-responses

    /// <summary>
    /// OK and Cancel both lead to the same Cancel routine.
    /// </summary>
    private void OnOkClicked(Button button)
    {
        Cancel();
    }

    private void OnCancelClicked(Button button)
    {
        Cancel();
    }

    private void OnRetryClicked(Button button)
    {
        Retry();
    }

    #endregion
}
