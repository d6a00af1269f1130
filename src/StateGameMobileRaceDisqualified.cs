
using Magic.Game.Common.User;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Controls.Events;
using Magic.Platform.State;

using UnityEngine;

/// <summary>
/// Mobile exclusive controller for the state of a disqualified player.
/// </summary>
public class StateGameMobileRaceDisqualified : StateGameRaceDisqualified
{
    public Button ButtonShop;

    public override void InitializeScreen()
    {
        // Set before the base setup runs so the base screen uses it.
        this.UO = 2f;
        base.InitializeScreen();

        //show shop
        this.ButtonShop.OnAction = this.OpenShop;
        // The shop button is shown only when the edition enables in-app billing.
        this.ButtonShop.Visible = ((XmlGameEdition)State.ar<GameArgumentsBase>().Edition).InAppBilling;

        // Registers this screen with the economy manager so purchases made from here reach it.
        State.ar<EconomyManager>().RegisterState(this);        
    }

    public override void MarkDisqualified(ref bool r)
    {
        // Always reports the player as disqualified before calling H.
        r = true;
        this.H();
    }

    /// <summary>
    /// Open the shop.
    /// </summary>
    /// <param name="control"></param>
    private void OpenShop(Button control)
    {
        this.A(State.ar<StateGameShop>());
    }
}
