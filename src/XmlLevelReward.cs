/*
 * Pairs a level number with an array of reward definition references, serialized as XML and
 * protobuf.
 */
using System.Xml.Serialization;
using ProtoBuf;

[ProtoContract]
[XmlType("LevelReward")]
public class XmlLevelReward
{
	[ProtoMember(1)]
	[XmlAttribute]
	public int Level;
	
	[ProtoMember(2)]
	[XmlArray]
	public XmlRewardDefRef[] DefRefs;
}
