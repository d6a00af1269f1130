/// <summary>Article types under the names the shop and level-up code compare with.</summary>
public static class XmlItemType
{
	/// <summary>XP boosters are consumable articles (used up when activated).</summary>
	public const XmlInAppArticle.InAppType XP_BOOST = XmlInAppArticle.InAppType.CONSUMABLE;
}

public static class InAppItemType
{
	public const XmlInAppArticle.InAppType NonConsumable = XmlInAppArticle.InAppType.NON_CONSUMABLE;
}
