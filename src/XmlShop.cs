/*
 * Shop configuration section in which Apps and Pages are serialized, while Catalogs, Articles and
 * the helper queries are derived at runtime. Catalogs merges the catalogs of the app with Id "*"
 * with those of the app matching the running package's product identifier. The merged list is
 * cached after the first successful build.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Magic.Game.Common.User;
using ProtoBuf;

[ProtoContract(Name = "p")]
[XmlType("Shop")]
public class XmlShop : XmlSection
{
	[XmlArray("Apps")]
	[XmlArrayItem("App")]
	[ProtoMember(1)]
	public List<XmlShopApp> Apps = new List<XmlShopApp>();

	[ProtoMember(2)]
	[XmlArrayItem("Page")]
	[XmlArray("Pages")]
	public List<XmlShopPage> Pages = new List<XmlShopPage>();

	private List<XmlShopCatalog> _catalogs;

	[XmlIgnore]
	public List<XmlShopCatalog> Catalogs
	{
		// When BuildCatalogs returns null, the empty list is not cached, so the next access tries
		// the build again.
		get
		{
			if (_catalogs == null)
			{
				_catalogs = BuildCatalogs();
				if (_catalogs == null)
				{
					return new List<XmlShopCatalog>();
				}
			}
			return _catalogs;
		}
	}

	/// <summary>
	/// Rebuilt on every access by flattening each catalog's Articles in catalog order.
	/// </summary>
	[XmlIgnore]
	public List<XmlShopArticle> Articles
	{
		get
		{
			List<XmlShopArticle> list = new List<XmlShopArticle>();
			foreach (XmlShopCatalog catalog in Catalogs)
			{
				list.AddRange(catalog.Articles);
			}
			return list;
		}
	}

	[XmlIgnore]
	public bool HasRealCurrencyArticles => Articles.FindAll((XmlShopArticle a) => a.Product != null).Count > 0;

	public bool HasArticleForThisApp(string id)
	{
		return Catalogs.Find((XmlShopCatalog c) => c.HasArticle(id)) != null;
	}

	/// <summary>
	/// Example: "*" has catalogs [A, B] and the product app has [B', C], where B' has the same
	/// category as B. B' takes B's slot and C is appended, giving [A, B', C]. Returns null if the
	/// product identifier cannot be read.
	/// </summary>
	private List<XmlShopCatalog> BuildCatalogs()
	{
		List<XmlShopCatalog> list = new List<XmlShopCatalog>();
		string productIdentifier;
		try
		{
			productIdentifier = State.Get<ApplicationArguments>().Package.ProductIdentifier;
		}
		catch (Exception)
		{
			return null;
		}
		XmlShopApp xmlShopApp = Apps.FirstOrDefault((XmlShopApp a) => a.Id.Equals("*"));
		if (xmlShopApp != null && xmlShopApp.Catalogs != null)
		{
			list.AddRange(xmlShopApp.Catalogs.ToList());
		}
		XmlShopApp xmlShopApp2 = Apps.FirstOrDefault((XmlShopApp a) => a.Id.Equals(productIdentifier));
		if (xmlShopApp2 != null && xmlShopApp2.Catalogs != null)
		{
			List<XmlShopCatalog> list2 = xmlShopApp2.Catalogs.ToList();
			using (List<XmlShopCatalog>.Enumerator enumerator = list2.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					XmlShopCatalog shopCatalog = enumerator.Current;
					int num = list.FindIndex((XmlShopCatalog c) => c.Category.Equals(shopCatalog.Category));
					XmlShopCatalog xmlShopCatalog = ((num >= 0) ? list[num] : null);
					if (xmlShopCatalog == null)
					{
						list.Add(shopCatalog);
						continue;
					}
					list.RemoveAt(num);
					list.Insert(num, shopCatalog);
				}
			}
		}
		return list;
	}
}
