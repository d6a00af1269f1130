using System.Collections.Generic;
using BuildConfiguration;

/// <summary>More of StateGameShop: the articles of the billing config.</summary>
public partial class StateGameShop
{
	/// <summary>Every product and item of the in-app billing config.</summary>
	public List<XmlInAppArticle> GetInAppBilling()
	{
		return AppConfigStore.GetSection<XmlInAppBilling>().GetArticles();
	}
}
