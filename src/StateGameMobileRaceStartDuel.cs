
/*
 * Sets up the duel start screen, then shows the shop button only when the edition has in-app
 * billing. It wires that button to the shop state and registers with the economy manager.
 */
using Magic.Game.Common.User;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Controls.Events;
using Magic.Platform.State;

using UnityEngine;

/// <summary>
/// Mobile exclusive, race start hud controller.
/// </summary>
public class StateGameMobileRaceStartDuel : StateGameRaceStartDuel
{
    public Button ButtonShop;

    protected override bool InitializeDuelScene()
    {
        bool res = base.InitializeDuelScene();

        //show shop
        this.ButtonShop.Visible = ((XmlGameEdition)State.ar<GameArgumentsBase>().Edition).InAppBilling;
        this.ButtonShop.OnAction = this.OpenShop;

        State.ar<EconomyManager>().RegisterState(this);

        // The base initialization result is returned unchanged.
        return res;
    }

    private void OpenShop(Button control)
    {
        this.OnChildStateClosed(State.ar<StateGameShop>());
    }
}
