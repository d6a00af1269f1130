
using Magic.Game.Common.User;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Controls.Events;
using Magic.Platform.State;
using Magic.Gui.Unity.Reader;

/// <summary>
/// Mobile exclusive hud controller for when the player just finished the game.
/// </summary>
public class StateGameMobileRaceFinished : StateGameRaceFinished
{
    public Button ButtonShop;

    protected override void InitializeFinished()
    {
        base.InitializeFinished();

        //show shop
        this.ButtonShop.OnAction = this.OpenShop;
        // The shop button is shown only when the edition enables in-app billing.
        this.ButtonShop.Visible = ((XmlGameEdition)State.ar<GameArgumentsBase>().Edition).InAppBilling;

        // Registers this screen with the economy manager so purchases made from here reach it.
        State.ar<EconomyManager>().RegisterState(this);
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
