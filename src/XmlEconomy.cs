/*
 * Economy config section holding price and bonus lists, two finish-bonus values and an initial
 * inventory, serialized as XML and protobuf. Protobuf numbers do not follow declaration order
 * (Boni is member 5), so they must stay as they are.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using ProtoBuf;

[ProtoContract(Name="n")]
[XmlType("Economy")]
public class XmlEconomy : XmlSection
{
	[ProtoMember(1)]
	[XmlArray("Prices")]
	[XmlArrayItem("Price")]
	public List<XmlEconomyPrice> Prices = new List<XmlEconomyPrice>();
	
	[ProtoMember(5)]
	[XmlArray("Boni")]
	[XmlArrayItem("Bonus")]
	public List<XmlEconomyBonus> Boni = new List<XmlEconomyBonus>();
	
	[ProtoMember(2)]
	[XmlAttribute]
	public double FinishBonusDecay;
	
	[ProtoMember(3)]
	[XmlAttribute]
	public double FinishBonusKm0;
	
	[ProtoMember(4)]
	public XmlDictionary<int> InitialInventory;

	/// <summary>
	/// Copies every key and count into a new collection named "initialinventory". InitialInventory
	/// has no initializer, so it has to be set before this is called.
	/// </summary>
	public InAppInventoryItems GetInitialInventoryItems()
	{
		InAppInventoryItems itemColl = new InAppInventoryItems("initialinventory");
		
		foreach(string key in InitialInventory.Dictionary.Keys)
		{
			itemColl.Set(key, InitialInventory.Dictionary[key]);
		}
		
		return itemColl;
	}
}
