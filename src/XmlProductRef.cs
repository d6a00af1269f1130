/*
 * References an in-app product by Id and resolves it lazily against the configured billing
 * section's merged products. A null result is not cached, so every access to Product searches and
 * logs again until a match exists.
 */
using System;
using System.Xml.Serialization;
using ProtoBuf;

[ProtoContract]
/// <summary>
/// Reference to a product
/// </summary>
[XmlType("ProductRef")]
public class XmlProductRef : XmlArticleRef
{
	[XmlIgnore]
	private XmlInAppProduct m_product;

	/// <summary>
	/// Used by XmlSerializer, after which Id and Quantity come from attributes.
	/// </summary>
	public XmlProductRef()
	{
	}
	
	public XmlProductRef(XmlInAppProduct product)
	{
		m_product = product;
		Id = product.Id;
		Quantity = 1;
	}

	[XmlIgnore]
	public XmlInAppProduct Product
	{
		get
		{
			if (m_product == null) {
				m_product = getItem();
			}
			return m_product;
		}
	}
	
	XmlInAppProduct getItem()
	{
		var items = BuildConfiguration.AppConfigStore.GetSection<XmlInAppBilling>().GetProducts();
		var item = items.Find(product=>product.Id.Equals(Id));
		if(item == null)
		{
			Client.Logger.Error("XmlItemRef GetItem(): item with id " + Id + " could not be found in InAppBilling.xml", null);
		}
		return item;
	}
}
