/// <summary>The shop page a catalog belongs to.</summary>
public enum XmlShopCategory
{
	NONE,
	COINS,
	BOOSTER,
	ITEMS,
	BUNDLES
}
