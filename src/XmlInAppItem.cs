using ProtoBuf;
using System;
using System.Xml.Serialization;

/// <summary>
/// Represents actual virtual items to be used as inventory.
/// </summary>
[XmlType("Item")]
[ProtoContract]
public class XmlInAppItem : XmlInAppArticle {
	/// <summary>
	/// On adding new fields, please add them below with a unique simple increment value -> required for proper backward support
	/// </summary>

	#region XML child attributes:
	[XmlAttribute] [ProtoMember(1)]
	public string Requires = string.Empty; 	// item name this item is requiring for buying
	#endregion

	/// <summary>
	/// False for a non-bundle. Any consumable in the bundle makes it never fully owned, since
	/// consumables cannot be held permanently. An unresolved ref has a null Item and throws.
	/// </summary>
	public bool IsBundleFullyOwned(Func<XmlInAppItem, bool> inventoryContains)
	{
		if (!IsBundle()) return false;
		
		foreach (var itemRef in ItemRefs) {
			if(itemRef.Item.Type==XmlInAppArticle.InAppType.CONSUMABLE) return false;
			if (!inventoryContains(itemRef.Item)) return false;
		}
		
		return true;
	}

	/// <summary>
	/// True as soon as one non-consumable member is owned; consumables are ignored.
	/// </summary>
	public bool IsBundlePartiallyOwned(Func<XmlInAppItem, bool> inventoryContains)
	{
		if (!IsBundle()) return false;
		
		foreach (var itemRef in ItemRefs) {
			if(itemRef.Item.Type==XmlInAppArticle.InAppType.NON_CONSUMABLE && inventoryContains(itemRef.Item)) return true;
		}
		
		return false;
	}
}
