/*
 * Shows the signup and login screen in a coin-gift variant when the edition has in-app billing and
 * the "bo" item grants bonus coins. The variant name is passed to the layout reader through
 * GetReaderArguments. Activate caches the edition before calling base.Activate, since
 * GetReaderArguments reads it.
 */
using System.Collections.Generic;

public class StateGameMobileMenuSignup : StateMenuSignup
{
  [OptionalField]
  public Magic.Gui.Unity.Controls.Label   LabelPriceLogin;
  [OptionalField]
  public Magic.Gui.Unity.Controls.Label   LabelPriceRegister;

  public Magic.Gui.Unity.Controls.Text    TextHint;
  public Magic.Gui.Unity.Controls.Canvas  CanvasRegister;
  public Magic.Gui.Unity.Controls.Canvas  CanvasLogin;

  private XmlGameEdition GameEdition;

  protected override List<string> GetReaderArguments()
  {
    // The reader always gets exactly one argument: "coingift" when the gift is positive, otherwise
    // "default".
    string applicationTypeString = "default";

    if (GameEdition.InAppBilling
      && State.GetState<EconomyManager>().GetBonusCoinsForItem("bo") > 0)
    {
      applicationTypeString = "coingift";
    }

    return new List<string>() { applicationTypeString };
  }

  public override void Activate()
  {
    GameEdition = State.GetState<GameArgumentsBase>().Edition 
      as XmlGameEdition;

    base.Activate();

    CanvasLogin.Visible = true;
    CanvasRegister.Visible = true;

    if (GameEdition.InAppBilling)
    {
      // With a positive gift, both button captions are cleared and both optional price labels show
      // the gift, formatted with GetItemPrice's true flag.
      int giftCoins = State.GetState<EconomyManager>().GetBonusCoinsForItem("bo");
      if (giftCoins > 0)
      {
        ButtonLogin.SetText(string.Empty);
        ButtonRegister.SetText(string.Empty);

        LabelPriceRegister.SetText(
          State.GetState<EconomyManager>().GetItemPrice(giftCoins, true));
        LabelPriceLogin.SetText(
          State.GetState<EconomyManager>().GetItemPrice(giftCoins, true));
      }
    }
  }
}
