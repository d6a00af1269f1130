/*
 * Track selection for mobile editions: it uses TrackPanelFactory so track entries carry buy
 * controls, and adds an edition-gated shop button. After a successful virtual item purchase it
 * refreshes the entry whose track name equals the bought item's id, so that entry can swap its
 * price for the play button. Entering, and pressing back while enabled, show the sale suggestion;
 * late enable shows the notification scheduling modal.
 */
using App.Automation;
using Ghosts;
using Magic.Gui.Unity.Controls;

public class StateGameMobileMenuTrackSelection : StateGameMenuTrackSelection
{
  public Button                         ButtonShop;

  private XmlGameEdition                MobileGameEdition;

  protected override TrackCatalog CreatePager()
  {
    return new TrackPanelFactory(this, this.SelectTrack);
  }

  public override void OnChildResult(ControlNode sender)
  {
    base.OnChildResult(sender);

    if (sender is StateGameBuyVirtualItem)
    {
      var buyItem = sender as StateGameBuyVirtualItem;

      if (buyItem.Success)
      {
        // Only the first matching entry is refreshed; when nothing matches, nothing changes.
        var control = Pager.GetAllTracks().Find(
          (c) => c.TrackName() == buyItem.Item.Id);

        if (control != null)
        {
          control.RefreshDisplay();
        }
      }
    }
  }

  public override void OnEnter()
  {
    // The edition is read before base.OnEnter and used after it for the shop button.
    MobileGameEdition = State.GetState<GameArgumentsBase>().Edition 
      as XmlGameEdition;

    base.OnEnter();

    ButtonShop.OnButtonClick = this.EvtButtonClickShop;
    ButtonShop.Visible = MobileGameEdition.InAppBilling;

    State.GetState<EconomyManager>()
      .RegisterState(this);

    ShowModalState<StateGameSaleSuggestion>();
  }

  protected override void OnLateEnable()
  {
    base.OnLateEnable();

    ShowModalState<StateScheduleNotifications>();
  }

  protected override void OnBackPressed()
  {
    base.OnBackPressed();

    if(IsEnabledOrEnabling() 
      && !State.GetState<StateGameSaleSuggestion>().IsEnabledOrEnabling())
    {
      ShowModalState<StateGameSaleSuggestion>();  
    }
  }

  private void EvtButtonClickShop(Button button)
  {
    // Any active sale suggestion closes before the shop is entered.
    State.GetState<StateGameSaleSuggestion>().CloseIfActive();
    
    OnChildStateEntered(State.GetState<StateGameShop>());
  }
}
