/*
 * Adds an optional share button and an optional price label to the duel display; the label shows
 * the "bfp" bonus amount formatted as a price.
 */
using System.Collections.Generic;
using Magic.Gui.Unity.Controls;

public class StateGameMobileRaceDuelDisplay : StateGameRaceDuelDisplay
{
  [OptionalField]
  public Button                           ButtonShare;
  [OptionalField]
  public Label                            LabelPrice;

  private int KnightPriceShare;

  protected override List<string> GetLayoutKeys()
  {
    List<string> list = base.GetLayoutKeys();

    // Building the layout keys also records the "bfp" bonus in KnightPriceShare; the keys
    // themselves are returned unchanged.
    KnightPriceShare = State.GetState<EconomyManager>().GetBonusCoinsForItem(
      "bfp");

    return list;
  }

  public override void Initialize()
  {
    base.Initialize();

    // The label is optional, so the price is set only when the layout provides it.
    if (LabelPrice != null)
    {
      int price = State.GetState<EconomyManager>().GetBonusCoinsForItem(
        "bfp");

      LabelPrice.SetText(State.GetState<EconomyManager>()
        .GetItemPrice(price, true));
    }
  }
}
