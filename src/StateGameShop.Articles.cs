using System.Collections.Generic;
using BuildConfiguration;

/// <summary>More of StateGameShop: the articles of the billing config; its Back.</summary>
public partial class StateGameShop
{
	/// <summary>Every product and item of the in-app billing config.</summary>
	public List<XmlInAppArticle> GetInAppBilling()
	{
		return AppConfigStore.GetSection<XmlInAppBilling>().GetArticles();
	}

	/// <summary>Back sends a StateLinkA: the menu bar the shop is open in goes back as on the back key.</summary>
	public override void OnNotified(object message, ref bool handled)
	{
		base.OnNotified(message, ref handled);
		StateMenuBar bar = Parent as StateMenuBar;
		if (message is Api.Requests.StateLinkA && !IsDisabledByModalState && bar != null && bar.GetCurrentState() == this)
		{
			handled = bar.HandleBackKey();
		}
	}
}
