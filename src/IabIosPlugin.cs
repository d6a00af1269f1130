/*
 * Starts in-app billing on iOS by sending the init command with the package's product identifier,
 * the configured product list and the value from listener.am().
 */
using System;
using System.Collections.Generic;
using BuildConfiguration;
using Client;
using Testing;

public class IabIosPlugin : IabPlugin
{
	/// <summary>
	/// Uses the same encoding as the Android plugin: Id;Type for each product, with products
	/// separated by ';'.
	/// </summary>
	protected override string BuildProductList()
	{
		List<XmlInAppProduct> products = AppConfigStore.GetSection<XmlInAppBilling>().GetProducts();
		string text = string.Empty;
		foreach (XmlInAppProduct xmlInAppProduct in products)
		{
			if (text.Length > 0)
			{
				text += ";";
			}
			text = text + xmlInAppProduct.Id + ";";
			text += (int)xmlInAppProduct.Type;
		}
		return text;
	}

	public override void Initialize(IBillingListener listener)
	{
		base.BfF = listener;
		string productIdentifier = State.ar<ApplicationArguments>().Package.ProductIdentifier;
		string text = this.BuildProductList();
		Logger.A(LogCat.PLUGINS, "initializing with items: " + text);
		this.Execute(IabPlugin.METHOD_INIT, new string[]
		{
			productIdentifier,
			text,
			listener.am()
		});
	}
}
