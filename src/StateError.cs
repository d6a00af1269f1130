/*
 * Modal error state: on entry it loads the layout named by GetLayoutName, registers with the
 * MenuBarManager and wires the OK button to Dismiss; on exit it unregisters before the base
 * cleanup runs.
 */
using Magic.Gui.Unity;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;

public class StateError : State
{
    public Button ButtonOk;
    public Canvas CanvasMenuBar;

    public Text Text;

    public override void OnExit()
    {
        ar<MenuBarManager>().UnregisterState(this);
        base.OnExit();
    }

    public override void OnEnter()
    {
        IsModal = true;

        A(GuiReader.A(this, GetLayoutName()) as Client.GuiLayout);
        ar<MenuBarManager>().RegisterState(this);

        ButtonOk.OnAction = OnOkClicked;

        base.OnEnter();
    }

    public override void CanClose(ref bool canClose)
    {
        canClose = true;
    }

    protected virtual void Dismiss()
    {
        b();
    }

    /// <summary>
    /// An override changes which layout OnEnter loads, keeping the same entry logic.
    /// </summary>
    protected virtual string GetLayoutName()
    {
        return "StateError";
    }

    #region Button-functions

    private void OnOkClicked(Button button)
    {
        Dismiss();
    }

    #endregion
}
