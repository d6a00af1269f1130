/*
 * Holds the in-app billing configuration as app entries and merges them into product and item
 * lists for the running package. The entry with Id "*" supplies defaults. The entry whose Id
 * equals the package's ProductIdentifier replaces defaults with the same Id in place and appends
 * new ones. GetProducts and GetItems cache the merged lists, and the other lookups read through
 * them.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using ProtoBuf;
using System;
using UnityEngine;

[ProtoContract(Name="1"), XmlType("InAppBilling")]
public class XmlInAppBilling : XmlSection
{
	#region XML child elements: _________________________________________________


	[XmlArray]
	[ProtoMember(1)]
	public XmlIabApp[] Apps;

	#endregion

	public List<XmlInAppProduct> GetProducts() {
		// Only a non-empty cache is reused, so an empty merge result is rebuilt on every call.
		if (m_products != null && m_products.Count > 0) {
			return m_products;
		}

		m_products = GetProductsInternal();
		return m_products;
	}

	public List<XmlInAppItem> GetItems() {
		if (m_items != null && m_items.Count > 0) {
			return m_items;
		}

		m_items = GetItemsInternal();
		return m_items;
	}
	
	private List<XmlInAppItem> m_items;

	public List<XmlInAppArticle> GetArticles()
	{
		var products = GetProducts();
		var items = GetItems();
		
		// Products come first, then items. The list is new on each call, so changing it leaves the
		// caches intact.
		var articles = products.Cast<XmlInAppArticle>().ToList();
		articles.AddRange(items.Cast<XmlInAppArticle>());
		
		return articles;
	}
	
	public List<XmlItemRef> GetItemRefsForProductBundle(string productId)
	{
		// Only a bundle product matches, and an unknown id or a non-bundle gives an empty list
		// rather than null.
		var product = GetProducts().Find(p => p.IsBundle() && p.Id.Equals(productId));
		if (product != null && product.ItemRefs != null) {
			return product.ItemRefs.ToList();
		}
		return new List<XmlItemRef>();
	}
	
	public List<XmlProductRef> GetProductRefsForProductBundle(string productId)
	{
		var product = GetProducts().Find(p => p.IsBundle() && p.Id.Equals(productId));
		List<XmlProductRef> productRefs = new List<XmlProductRef>();
		if (product != null && product.ProductRefs != null) {
			productRefs = product.ProductRefs.ToList();
		}
		// Nested bundles are dropped. Example: a bundle referencing A and B, where B is a bundle,
		// returns only A and logs once.
		if (productRefs.RemoveAll(p => p.Product.IsBundle()) > 0) {
			// error
			Client.Logger.b("XmlInAppBilling: bundle " + productId + " containing bundles currently not supported", null);
		}
		return productRefs;
	}

	List<XmlInAppItem> GetItemsInternal()
	{
		var combinedList = new List<XmlInAppItem>();

		string pid;

		try
		{
			// Any exception while reading the package identifier yields an empty list, which
			// GetItems then does not cache.
			pid = State.ar<ApplicationArguments>().Package.ProductIdentifier;
		}
		catch (Exception)
		{
			return combinedList;
		}

		var defaultApp = Apps.FirstOrDefault(a => a.Id.Equals("*"));

		if (defaultApp != null && defaultApp.Items != null)
		{
			combinedList.AddRange(defaultApp.Items.ToList());
		}

		var appSpecificApp = Apps.FirstOrDefault(a => a.Id.Equals(pid));

		if (appSpecificApp != null && appSpecificApp.Items != null)
		{
			var appSpecificItems = appSpecificApp.Items.ToList();

			foreach (var item in appSpecificItems)
			{
                // Example: defaults [A, B] and app-specific [B', C] give [A, B', C], where B'
                // takes B's slot and C is appended.
                int itemExists = combinedList.FindIndex(i => i.Id == item.Id);
                var existingItem = itemExists >= 0 ? combinedList[itemExists] : null;

				if (existingItem == null)
				{
					combinedList.Add(item);
				}
				else
				{
					// Removing and inserting at the same index replaces the default item while
					// keeping its position.
					combinedList.RemoveAt(itemExists);
					combinedList.Insert(itemExists, item);
				}
			}
		}

		return combinedList;
	}
	
	private List<XmlInAppProduct> m_products;

	/// <summary>
	/// Same merge as GetItemsInternal, applied to the Products arrays.
	/// </summary>
	List<XmlInAppProduct> GetProductsInternal()
	{
		var combinedList = new List<XmlInAppProduct>();

		string pid;

		try
		{
			pid = State.ar<ApplicationArguments>().Package.ProductIdentifier;
		}
		catch (Exception)
		{
			return combinedList;
		}

		var defaultApp = Apps.FirstOrDefault(app => app.Id.Equals("*"));

		if (defaultApp != null && defaultApp.Products != null)
		{
			combinedList.AddRange(defaultApp.Products.ToList());
		}

		var appSpecificApp = Apps.FirstOrDefault(app => app.Id.Equals(pid));

		if (appSpecificApp != null && appSpecificApp.Products != null)
		{
			var appSpecificItems = appSpecificApp.Products.ToList();

			foreach (var item in appSpecificItems)
			{
                int itemExists = combinedList.FindIndex(i => i.Id == item.Id);
                var existingItem = itemExists >= 0 ? combinedList[itemExists] : null;

				if (existingItem == null)
				{
					combinedList.Add(item);
				}
				else
				{
					combinedList.RemoveAt(itemExists);
					combinedList.Insert(itemExists, item);
				}
			}
		}

		return combinedList;
	}
	
	// Returns all items from the 'requires' string
	public List<XmlInAppItem> GetRequiredItems(XmlInAppItem item)
	{
		var res = new List<XmlInAppItem>();
		// Requires is split on commas with no trimming, so "A, B" looks up " B". Ids are matched
		// case-insensitively and resolved recursively.
		if (string.IsNullOrEmpty(item.Requires)) return res;
		string[] requires = item.Requires.Split(',');
		if (requires == null || requires.Length == 0) return res;
        // Items come from the configuration store's section rather than from this instance.
        List<XmlInAppItem> articles = BuildConfiguration.AppConfigStore.GetSection<XmlInAppBilling>().GetItems ();

		foreach (string itemName in requires) {
			if (string.IsNullOrEmpty(itemName)) continue;
			XmlInAppItem requiredItem = articles.FirstOrDefault (i => i.Id.Equals (itemName, StringComparison.CurrentCultureIgnoreCase));
			res.AddRange(GetRequiredItems(requiredItem));
			// Each requirement is added after its own requirements, so the result is in dependency
			// order. A requirement shared by two entries appears twice.
			res.Add (requiredItem);
		}
		return res;
	}

	/// <summary>
	/// ProtoBuf compatibility
	/// </summary>
	public XmlInAppBilling()
	{
	}
}
