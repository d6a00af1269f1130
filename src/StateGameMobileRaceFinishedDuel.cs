/// <summary>
/// After the finished-duel layout is built, shows the shop button only when the edition has in-app
/// billing, opens the shop as a screen when the button is clicked, and registers this state with
/// the economy manager.
/// </summary>
public class StateGameMobileRaceFinishedDuel : StateGameRaceFinishedDuel
{
  public Magic.Gui.Unity.Controls.Button        ButtonShop;

  protected override void BuildLayout()
  {
    base.BuildLayout();

    ButtonShop.Visible = (State.GetState<GameArgumentsBase>().Edition 
      as XmlGameEdition).InAppBilling;
    
    ButtonShop.OnButtonClick = this.EvtButtonClickShop;

    State.GetState<EconomyManager>().RegisterState(this);
  }

  private void EvtButtonClickShop(Magic.Gui.Unity.Controls.Button button)
  {
    ShowStateScreen(State.GetState<StateGameShop>());
  }
}
