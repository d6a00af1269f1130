/*
 * Bonus entry pairing an id with a coin amount, stored as XML attributes.
 */
using ProtoBuf;
using System.Xml.Serialization;

[ProtoContract]
public class XmlEconomyBonus
{
	[ProtoMember(1)]
	[XmlAttribute]
	public string Id;
	
	[ProtoMember(2)]
	[XmlAttribute]
	public int Coins;
}
