/*
 * Adds an edition-gated shop button to mode selection. The sale suggestion is shown on entry and,
 * through UpdateSaleSuggestion, again whenever this state is enabled and the suggestion is not
 * already showing.
 */
using Magic.Gui.Unity.Controls;

public class StateGameMobileMenuModeSelection : StateGameMenuModeSelection
{
  public Button                   ButtonShop;

  public override void OnEnter()
  {
    base.OnEnter();

    ButtonShop.OnButtonClick = this.EvtButtonClickShop;
    // edition comes from the base class; the shop button stays hidden when the edition has no
    // in-app billing.
    ButtonShop.Visible = edition.InAppBilling;

    State.GetState<EconomyManager>()
      .RegisterState(this);

    ShowModalState<StateGameSaleSuggestion>();
  }

  protected override void UpdateSaleSuggestion()
  {
    base.UpdateSaleSuggestion();

    if(IsEnabledOrEnabling() 
      && !State.GetState<StateGameSaleSuggestion>().IsEnabledOrEnabling())
    {
      ShowModalState<StateGameSaleSuggestion>();  
    }
  }

  private void EvtButtonClickShop(Button button)
  {
    // Any active sale suggestion closes before the shop is shown as a modal.
    State.GetState<StateGameSaleSuggestion>().CloseIfActive();

    ShowModalState(State.GetState<StateGameShop>());
  }
}
