/*
 * Presents a modal sign-up menu whose Back button sets Cancelled before leaving, while optional
 * Register and Login buttons lead on to StateMenuAgb or StateMenuLogin.
 */
using System.Collections.Generic;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using UnityEngine;

public class StateMenuSignup : State
{
    public bool Cancelled;
    [OptionalField(new MagicPlatform[] { })]
    public Button ButtonLogin;
    public Button ButtonBack;
    [OptionalField(new MagicPlatform[] { })]
    public Button ButtonRegister;

    public override void Deactivate()
    {
        ar<MenuBarManager>().UnregisterState(this);
        base.A();
    }

    public override void Activate()
    {
        base.a();

        IsModal = true;
        // Reset on every activation so Cancelled reflects only the latest visit.
        Cancelled = false;

        ar<MenuBarManager>().RegisterState(this);

        A(GuiReader.A(this, "StateMenuSignup", GetReaderArguments()));
        ButtonBack.OnAction = OnBackClicked;

        // Both optional buttons must be present, otherwise neither gets a handler.
        if (ButtonLogin != null && ButtonRegister != null)
        {
            ButtonRegister.OnAction = OnRegisterClicked;
            ButtonLogin.OnAction = OnLoginClicked;
        }
    }

    /// <summary>
    /// Extra arguments for the layout reader; empty unless overridden.
    /// </summary>
    protected virtual List<string> GetReaderArguments()
    {
        return new List<string>();
    }

    private void OnBackClicked(Button o)
    {
        Cancelled = true;
        b();
    }

    private void OnRegisterClicked(Button o)
    {
        ar<StateMenuAgb>().AgbChanged = false;

        aL<StateMenuAgb>();
    }

    private void OnLoginClicked(Button o)
    {
        aL<StateMenuLogin>();
    }
}
