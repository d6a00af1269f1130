/*
 * Shop entry that refers by id to an in-app item, an in-app product or both, each resolved lazily
 * from the XmlInAppBilling config section.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using BuildConfiguration;
using Magic.Game.Common.User;
using ProtoBuf;

[ProtoContract]
[XmlType("Article")]
public class XmlShopArticle
{
	[ProtoMember(1)]
	[XmlAttribute]
	public string ProductId = string.Empty;

	[ProtoMember(2)]
	[XmlAttribute]
	public string ItemId = string.Empty;

	[ProtoMember(3)]
	[XmlAttribute]
	public XmlArticleCanvas Canvas;

	private XmlInAppItem _item;

	private XmlInAppProduct _product;

	/// <summary>
	/// A failed lookup leaves _item null, so the section is searched again on each later access;
	/// Product behaves the same way.
	/// </summary>
	public XmlInAppItem Item
	{
		get
		{
			if (_item == null)
			{
				XmlInAppBilling obj = AppConfigStore.GetSection<XmlInAppBilling>();
				List<XmlInAppItem> list = obj.GetItems();
				_item = list.Find((XmlInAppItem p) => p.Id.Equals(ItemId));
			}
			return _item;
		}
	}

	public XmlInAppProduct Product
	{
		get
		{
			if (_product == null)
			{
				XmlInAppBilling obj = AppConfigStore.GetSection<XmlInAppBilling>();
				_product = obj.GetProducts().Find((XmlInAppProduct p) => p.Id.Equals(ProductId));
			}
			return _product;
		}
	}

	/// <summary>
	/// Prefers the item's Id over the product's and falls back to an empty string when neither
	/// resolves.
	/// </summary>
	public string Id
	{
		get
		{
			if (Item != null)
			{
				return Item.Id;
			}
			if (Product != null)
			{
				return Product.Id;
			}
			return string.Empty;
		}
	}
}
