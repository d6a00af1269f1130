/*
 * Adds in-app purchase to track selection entries. TrackPanelFactory builds TrackPanel pages, and
 * each TrackPanel builds a TrackBuyDialog for each of its tracks. While a track is purchasable and
 * locked, the dialog shows a coin price and a buy button in place of the play button. Pressing buy
 * looks up the in-app billing item whose Id equals the track name and opens the
 * StateGameBuyVirtualItem modal with it. BindControls must run before RefreshDisplay or
 * UpdateTournamentInfo2, because both read the controls it fetches.
 */
using System;
using System.Collections.Generic;
using BuildConfiguration;
using Client;
using Ghosts;
using Magic.Gui.Unity.Controls;

namespace App.Automation
{
  public class TrackBuyDialog : TrackMenuItem
  {
    private Button cPurchaseBtn;
    private Canvas cPurchaseCanvas;
    private Label cPurchasePrice;
    private Text cPurchaseHint;

    public TrackBuyDialog(
      State hostingState,
      Canvas hostCanvas, 
      XmlAppTrack trackData, 
      Action<TrackMenuItem> startButtonCallback)
      : base(hostingState, hostCanvas, 
        trackData, startButtonCallback) 
    {}

    /// <summary>
    /// With the billing debugging flag on, no track waits for unlock; otherwise a track waits
    /// exactly when it is not owned.
    /// </summary>
    public override bool IsAwaitingUnlock()
    {
      if(Logger.IsEnabled(RuntimeFlags.FeatureToggles.InAppBillingDebugging))
      {
        return false;
      }

      return !IsOwned();
    }

    public override bool RefreshDisplay()
    {
      // A false result from the base leaves the purchase controls untouched and passes false on.
      if(!base.RefreshDisplay())
      {
        return false;
      }

      bool isPurchasable = IsPurchasable();

      cPurchaseCanvas.Visible = isPurchasable && IsLocked();

      if(cPurchaseCanvas.Visible)
      {
        // The price is read by track name, then formatted by the GetItemPrice overload that takes
        // a coin amount, with false as its flag.
        int coinCount = Economy.GetItemPrice(TrackName()).Price;

        cPurchasePrice.SetText(Economy.GetItemPrice(coinCount, false));
      }

      // Play and the purchase canvas exclude each other: exactly one of them is visible.
      ButtonPlay.Visible = !cPurchaseCanvas.Visible;

      return true;
    }

    protected override bool UpdateTournamentInfo2()
    {
      if (!base.UpdateTournamentInfo2())
      {
        return false;
      }

      // The premium hint gets GetPremiumText only when its text id translates to a non-empty
      // string.
      string adjustedBase = cPurchaseHint.GetTextId().Tr(string.Empty);

      if (adjustedBase != null && !string.IsNullOrEmpty(adjustedBase))
      {
        cPurchaseHint.SetText(GetPremiumText());
      }

      bool alreadyOwned = IsOwned();
      bool isPurchasable = IsPurchasable();
      bool canBeBought = isPurchasable && IsLocked();

      // Set Button Visibility

      ButtonPlay.Visible = !canBeBought;

      // The hint shows for a purchasable premium track that is not owned, whether or not it is
      // locked; the lock only affects the play button.
      cPurchaseHint.Visible = isPurchasable && !alreadyOwned 
        && TrackSetting().IsPremium();

      return true;
    }

    public override void BindControls()
    {
      base.BindControls();

      cPurchaseCanvas = Canvas.GetControlById<Canvas>("CanvasBuy");

      cPurchaseBtn = Canvas.GetControlById<Button>("ButtonBuy");

      cPurchasePrice = Canvas.GetControlById<Label>("LabelCoinValue");

      cPurchaseHint = Canvas.GetControlById<Text>("TextPremium");
      
      cPurchaseBtn.OnButtonClick = PurchaseButtonClickHandler;
    }

    private void PurchaseShopItem()
    {
      // Only premium or early-access tracks can be bought; any other track returns without opening
      // a dialog.
      bool isPremium = TrackSetting().IsPremium() || TrackSetting().IsEarlyAccess();

      if (!isPremium)
      {
        return;
      }

      // Find takes the first billing item whose Id matches the track name; when none matches, the
      // click does nothing.
      var item = AppConfigStore.GetSection<XmlInAppBilling>().GetItems().Find(ByListItemId);

      if (item != null)
      {
        // The item is assigned to the purchase state before that state is shown as a modal.
        State.GetState<StateGameBuyVirtualItem>().Item = item;
        GameState.ShowModalState<StateGameBuyVirtualItem>();
      }
    }

    private void PurchaseButtonClickHandler(Button button)
    {
      PurchaseShopItem();
    }

    private bool ByListItemId(XmlInAppItem currItem)
    {
      return (currItem.Id == TrackName());
    }
  }

  public class TrackPanelFactory : TrackCatalog
  {
    public TrackPanelFactory(State hostingState, 
      Action<TrackMenuItem> startButtonCallback) 
      : base(hostingState, startButtonCallback)
    {}

    protected override TrackPage CreatePage(
      int pageIndex, 
      List<XmlAppTrack> tracks)
    {
      // Each page becomes a TrackPanel that shares the catalog's state, page canvas and selection
      // callback.
      return new TrackPanel(state, canvasPage, pageIndex, tracks, onTrackSelected);
    }
  }

  public class TrackPanel : TrackPage
  {
    public TrackPanel(
      State hostingState,
      Canvas hostCanvas,
      int pageIndex,
      List<XmlAppTrack> tracks,
      Action<TrackMenuItem> startButtonCallback)
      : base(hostingState, hostCanvas, pageIndex, tracks, startButtonCallback)
    {}

    protected override TrackMenuItem CreateTrack(
      Canvas hostCanvas,
      XmlAppTrack trackData, 
      Action<TrackMenuItem> startButtonCallback)
    {
      // Returning TrackBuyDialog here gives every track entry on these pages its buy controls.
      return new TrackBuyDialog(state, hostCanvas, trackData, startButtonCallback);
    }
  }
}
