/*
 * One shop category with its articles and the id of the page layout it uses. ArticleList copies
 * Articles on first access and is reused afterward. Later edits to Articles therefore do not reach
 * ItemList, ProductList or HasArticle.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using BuildConfiguration;
using ProtoBuf;
using ProtoBuf.Meta;

[ProtoContract]
public class XmlShopCatalog
{
	[ProtoMember(1)]
	[XmlAttribute]
	public XmlShopCategory Category;

	[ProtoMember(2)]
	[XmlArray]
	public List<XmlShopArticle> Articles = new List<XmlShopArticle>();

	[XmlAttribute]
	[ProtoMember(3)]
	public string Page;

	private List<XmlShopArticle> _articleList;

	private XmlShopPage _shopPage;

	[XmlIgnore]
	public List<XmlShopArticle> ArticleList
	{
		get
		{
			if (_articleList == null)
			{
				_articleList = Articles.ToList();
			}
			return _articleList;
		}
	}

	[XmlIgnore]
	public List<XmlShopArticle> ItemList => ArticleList.FindAll((XmlShopArticle a) => a.Item != null);

	[XmlIgnore]
	public List<XmlShopArticle> ProductList => ArticleList.FindAll((XmlShopArticle a) => a.Product != null);

	/// <summary>
	/// Found by matching each page's Id in the XmlShop section's Pages against Page; the page is
	/// cached only once a match is found.
	/// </summary>
	public XmlShopPage ShopPage
	{
		get
		{
			if (_shopPage == null)
			{
				_shopPage = AppConfigStore.GetSection<XmlShop>().Pages.Find((XmlShopPage p) => p.Id.Equals(Page));
			}
			return _shopPage;
		}
	}

	/// <summary>
	/// True when id matches the Id of a resolved product or of a resolved item among the catalog's
	/// articles.
	/// </summary>
	public bool HasArticle(string id)
	{
		bool flag = ProductList.Find((XmlShopArticle p) => p.Product.Id.Equals(id)) != null;
		bool flag2 = ItemList.Find((XmlShopArticle p) => p.Item.Id.Equals(id)) != null;
		return flag || flag2;
	}
}
