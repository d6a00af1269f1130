/*
 * Setting entry with an id and a coin multiplier; only Id is an XML attribute.
 */
using ProtoBuf;
using System.Xml.Serialization;

[ProtoContract]
[XmlType("AppSetting")]
public class XmlRewardAppSetting
{
	[ProtoMember(1)]
	[XmlAttribute]
	public string Id;
	
	[ProtoMember(2)]
	public float CoinMultiplier;
}
