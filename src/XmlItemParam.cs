using System.Collections.Generic;
using System.Xml.Serialization;
using ProtoBuf;

[ProtoContract]
[XmlType("ItemParam")]
public class XmlItemParam {

	/// <summary>
	/// On adding new fields, please add them below with a unique simple increment value -> required for proper backward support
	/// </summary>
	
	#region XML child attributes: _______________________________________________
	[XmlAttribute][ProtoMember(1)]
	public string ParamId;
	
	/// <summary>
	/// Quantity is not used by the item lookup below.
	/// </summary>
	[XmlAttribute][ProtoMember(2)]
	public int Quantity;
	#endregion

	[XmlIgnore]
	List<XmlInAppItem> m_items;
	
	[XmlIgnore]
	public List<XmlInAppItem> Items {
		get {
			// The list is cached on first access and is never null; no match gives an empty list
			// after logging.
			if(m_items == null) {
				m_items = getItems();
			}
			return m_items;
		}
	}

	List<XmlInAppItem> getItems()
	{
		var items = BuildConfiguration.AppConfigStore.GetSection<XmlInAppBilling>().GetItems();
		// Matches every item that has ParamId as a key in its Params, whatever the value.
		var itemsWithParam = items.FindAll(i=>i.HasParameter(ParamId));
		if(itemsWithParam == null || itemsWithParam.Count == 0)
		{
			Client.Logger.Error("XmlItemParam GetItems(): items with parameter " + ParamId + " could not be found in InAppBilling.xml", null);
			return new List<XmlInAppItem>();
		}
		return itemsWithParam;
	}
}       
