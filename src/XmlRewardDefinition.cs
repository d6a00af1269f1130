/*
 * Reward definition with points, an optional item or item-parameter reference, an id and a
 * replacement reference. XmlRewardDefRef finds it by Id and scales a copy when its Quantity
 * exceeds 1.
 */
using System.Xml.Serialization;
using ProtoBuf;

[ProtoContract]
[XmlType("RewardDef")]
public class XmlRewardDefinition
{
	[ProtoMember(1)]
	public int Points;
	
	[ProtoMember(2)]
	public XmlItemRef ItemRef;
	
	[ProtoMember(3)]
	public XmlItemParam ItemParam;
	
	[ProtoMember(4)]
	[XmlAttribute]
	public string Id;
	
	[ProtoMember(5)]
	public XmlRewardDefRef Replacement;
}
