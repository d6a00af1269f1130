/// <summary>Which panel the shop shows for an item article; DEFAULT is the plain coin item.</summary>
public enum XmlArticleCanvas
{
	DEFAULT,
	BOOSTER,
	OUTFITPACK,
	WEATHERMAN
}
