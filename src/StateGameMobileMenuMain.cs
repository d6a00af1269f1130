/*
 * Extends the main menu with shop and news buttons, each shown according to the game edition's
 * flags. The sale suggestion modal is offered when the menu loads, when back is pressed and when
 * the economy reports refreshed sales. LoadMenu registers this state with the economy manager, and
 * HandleEvent reacts to that manager's SalesRefreshedEvent.
 */
using Magic.Gui.Unity.Controls;

public class StateGameMobileMenuMain : StateGameMenuMain
{
  public Button                   ButtonShop;
  public Button                   ButtonNews;
  protected XmlGameEdition        edition;

  public StateGameMobileMenuMain()
  {}

  public override void HandleEvent(
    object sender, 
    ref bool consumed)
  {
    base.HandleEvent(sender, ref consumed);

    if (sender is EconomyManager.SalesRefreshedEvent)
    {
      // The suggestion opens only while the menu bar is visible and the suggestion is not already
      // enabled or enabling. The sale bundle also opens when the prompt manager is active with its
      // sale dialog visible.
      if(CanvasMenuBar != null 
        && CanvasMenuBar.Visible 
        && !State.GetState<StateGameSaleSuggestion>().IsEnabledOrEnabling())
      {
        ShowModalState<StateGameSaleSuggestion>();  

        if (State.GetState<PromptManager>().IsEnabledOrEnabling()
          && State.GetState<PromptManager>().SaleDialog.IsVisible())
        {
          ShowModalState<StateGameSaleBundle>();  
        }
      }
    }
  }

  protected override bool LoadMenu()
  {
    if (!base.LoadMenu())
    {
      return false;
    }

    edition = State.GetState<GameArgumentsBase>()
      .Edition as XmlGameEdition;

    ButtonShop.OnButtonClick = this.EvtButtonClickShop;
    // Each button is hidden when the edition turns off its feature.
    ButtonShop.Visible = edition.InAppBilling;
    ButtonNews.OnButtonClick = this.EvtButtonClickNews;
    ButtonNews.Visible = edition.NewsFeed;

    State.GetState<EconomyManager>()
      .RegisterState(this);

    ShowModalState<StateGameSaleSuggestion>();

    return true;
  }

  protected override void OnBackPressed()
  {
    base.OnBackPressed();

    if(!State.GetState<StateGameSaleSuggestion>().IsEnabledOrEnabling())
    {
      ShowModalState<StateGameSaleSuggestion>();  
    }
  }

  private void EvtButtonClickShop(Button button)
  {
    // Any active sale suggestion is closed before the shop opens as a child state.
    State.GetState<StateGameSaleSuggestion>().CloseIfActive();

    OnChildStateOpened(State.GetState<StateGameShop>());
  }

  private void EvtButtonClickNews(Button button)
  {
    OnChildStateOpened(State.GetState<StateGameMobileMenuNews>());
  }
}
