/*
 * References an in-app item by Id. Item resolves it on first access from the configured billing
 * section's merged items. A failed lookup logs an error, returns null and is retried on the next
 * access.
 */
using System;
using System.Xml.Serialization;
using ProtoBuf;

[ProtoContract]
/// <summary>
/// Reference to a item
/// </summary>
[XmlType("ItemRef")]
public class XmlItemRef : XmlArticleRef
{
	[XmlIgnore]
	private XmlInAppItem _item;

	public XmlItemRef()
	{
	}
	
	public XmlItemRef(XmlInAppItem item)
	{
		_item = item;
		Id = item.Id;
		Quantity = 1;
	}

	[XmlIgnore]
	public XmlInAppItem Item
	{
		get
		{
			if (_item == null) {
				_item = getItem();
			}
			return _item;
		}
	}
	
	XmlInAppItem getItem()
	{
		var items = BuildConfiguration.AppConfigStore.GetSection<XmlInAppBilling>().GetItems();
		// Ids are compared exactly and case-sensitively.
		var item = items.Find(i=>i.Id.Equals(Id));
		if(item == null)
		{
			Client.Logger.Error("XmlItemRef GetItem(): item with id " + Id + " could not be found in InAppBilling.xml", null);
		}
		return item;
	}
}
