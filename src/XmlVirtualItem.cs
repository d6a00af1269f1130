/// <summary>A virtual (coin-priced) shop item's price as the shop pages show it.</summary>
public class XmlVirtualItem
{
	/// <summary>Price in coins.</summary>
	public int Coins;

	/// <summary>Coins taken off by a running sale.</summary>
	public int Discount;

	public int ca
	{
		get { return Coins; }
	}

	public static implicit operator XmlVirtualItem(EconomyManager.PriceQuote quote)
	{
		return quote == null ? null : new XmlVirtualItem { Coins = quote.Coins, Discount = quote.DiscountAmount };
	}
}
