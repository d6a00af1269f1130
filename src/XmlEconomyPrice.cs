/*
 * Price entry pairing an id with a coin cost, stored as XML attributes.
 */
using System.Xml.Serialization;
using ProtoBuf;

[ProtoContract]
public class XmlEconomyPrice
{
	[ProtoMember(1)]
	[XmlAttribute]
	public string Id;
	
	[ProtoMember(2)]
	[XmlAttribute]
	public int Coins;
}
