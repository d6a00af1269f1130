using System;
using System.Linq;
using System.Xml.Serialization;
using ProtoBuf;
using BuildConfiguration;

[ProtoContract]
[XmlType("RewardDefRef")]
public class XmlRewardDefRef
{
	public XmlRewardDefRef ()
	{}
	public XmlRewardDefRef (string id)
	{
		Id = id;
	}
	
	[ProtoMember(1)]
	[XmlAttribute]
	public string Id;
	
	[ProtoMember(2)]
	[XmlAttribute]
	public float Rarity;
	
	[ProtoMember(3)]
	[XmlAttribute]
	public int Quantity = 1;
	
	private XmlRewardDefinition mDefinition = null;
	
	/// <summary>
	/// Resolved on first access and cached. A null result is not cached, so the lookup runs again
	/// next time.
	/// </summary>
	public XmlRewardDefinition Definition
	{
		get
		{
			if (mDefinition == null)
			{
				mDefinition = GetDefinien();
			}
			return mDefinition;
		}
	}
	
	private XmlRewardDefinition GetDefinien()
	{
		var definitions = AppConfigStore.GetSection<XmlRewards>().Definitions;
		
		if(definitions == null || definitions.Count == 0)
			return null;
		
		// Takes the first definition with the same Id.
		var definition = definitions.FirstOrDefault(x => x.Id.Equals(Id));
		
		// Item quantities are multiplied by this Quantity. For example, Quantity 3 on an item
		// quantity of 2 gives 6.
		if (definition != null && Quantity > 1)
		{
			// The config's definition is shared by every reference to it, so the scaled one is a copy.
			definition = Client.Logger.Clone<XmlRewardDefinition>(definition);
			// handle item solo quantity
			var itemRef = definition.ItemRef;
			if (itemRef != null) {
				XmlItemRef newItem = new XmlItemRef();
				newItem.Id = itemRef.Id;
				// multiply current quantity with assigned reward quantity
				newItem.Quantity = itemRef.Quantity * Quantity;
				definition.ItemRef = newItem;
			}
			
			// handle item param quantity
			var itemParam = definition.ItemParam;
			if (itemParam != null) 
			{
				XmlItemParam newItem = new XmlItemParam();
				newItem.ParamId = itemParam.ParamId;
				// multiply current quantity with assigned reward quantity
				newItem.Quantity = itemParam.Quantity * Quantity;
				definition.ItemParam = newItem;
			}
		}
		
		return definition;
	}

}
