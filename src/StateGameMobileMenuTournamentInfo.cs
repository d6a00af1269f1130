/*
 * Adds a paid weather reveal to the tournament info screen. OnEnter prices the track's weather
 * item and wires the reveal button to open the purchase modal. A successful purchase calls
 * ShowWeather, while a purchase that needs coins closes this screen. ShowWeather sets three flags,
 * which UpdateOrdered reads every frame to choose between the reveal canvas and the weather label
 * and to poll for weather text.
 */
using BuildConfiguration;
using Magic.Gui.Unity.Controls;

public class StateGameMobileMenuTournamentInfo : StateGameMenuTournamentInfo
{
  public Button                           ButtonRevealWeather;
  public Canvas                           CanvasReveal;
  public Label                            LabelCoins;

  private EconomyManager                  EconomyManager;
  private bool                            WaitForWeather;
  private bool                            WaitForWeatherButton;
  private bool                            WasClickedTimeout;

  public override void OnControlNode(ControlNode sender)
  {
    base.OnControlNode(sender);

    if (sender is StateGameBuyVirtualItem)
    {
      StateGameBuyVirtualItem stateBuyItem = sender as StateGameBuyVirtualItem;

      if (stateBuyItem.NeedCoins)
      {
        Close();
      }
      else if (stateBuyItem.Success)
      {
        ShowWeather(false);
      }
    }
  }

  public override void OnEnter()
  {
    EconomyManager = State.GetState<EconomyManager>();
    // The flags are reset before base.OnEnter, so each entry starts with none of them set.
    WaitForWeather = false;
    WasClickedTimeout = false;
    WaitForWeatherButton = false;

    base.OnEnter();

    var weatherItem = EconomyManager.Weatherman.GetItem(
      Entry.TrackName) as XmlInAppItem;

    // Tracks without a weather item leave the reveal canvas and button as they are.
    if (weatherItem == null)
    {
      return;
    }

    var shopItem = AppConfigStore.GetSection<XmlShop>().HasArticleForThisApp(
      weatherItem.Id);

    // The canvas shows only when the shop has an article for the item; UpdateOrdered later
    // overwrites its visibility from WaitForWeatherButton every frame.
    CanvasReveal.Visible = shopItem;

    if(CanvasReveal.Visible)
    {
      // The price is looked up by item id, then formatted with the false flag.
      var price = EconomyManager.GetItemPrice(
        EconomyManager.GetItemPrice(weatherItem.Id).Price, false);

      LabelCoins.SetText(price);

      ButtonRevealWeather.OnButtonClick = (sender) => 
        { 
          State.GetState<StateGameBuyVirtualItem>().Item = weatherItem; 
          ShowModalState<StateGameBuyVirtualItem>();
        };
    }
  }

  protected override void ShowWeather(bool updateTimeout)
  {
    WasClickedTimeout = updateTimeout;

    // A timeout-triggered call passes its argument through unchanged. Otherwise the flags come
    // from the weatherman: known weather sets only WasClickedTimeout; unknown but purchased sets
    // WaitForWeatherButton; unknown and not purchased sets WaitForWeather.
    if (!updateTimeout)
    {
      var hasWeatherMan = EconomyManager.Weatherman.GetItem(
        Entry.TrackName) != null;

      if (hasWeatherMan)
      {
        bool hasWeather = EconomyManager.Weatherman.HasWeather(
          Entry.TrackName);

        WasClickedTimeout = hasWeather;

        WaitForWeatherButton = !hasWeather 
          && EconomyManager.Weatherman.IsPurchased(
          Entry.TrackName);

        WaitForWeather = !hasWeather && !WaitForWeatherButton;
      }
      else
      {
        WaitForWeatherButton = false;
        WaitForWeather = false;
      }
    }

    // When updateTimeout was false, the base receives the derived value rather than the argument.
    base.ShowWeather(WasClickedTimeout);
  }

  public override void UpdateOrdered()
  {
    base.UpdateOrdered();

    CanvasReveal.Visible = WaitForWeatherButton;
    // The reveal canvas and the weather label are never visible together.
    LabelWeatherValue.Visible = !CanvasReveal.Visible;

    if (WaitForWeather)
    {
      var weatherResult = EconomyManager.Weatherman.GetWeatherString(
        Entry.TrackName);

      LabelWeatherValue.SetText(weatherResult);

      // Polling continues while the returned string is non-empty and stops at the first null or
      // empty result.
      WaitForWeather = !string.IsNullOrEmpty(weatherResult);
    }
  }
}
