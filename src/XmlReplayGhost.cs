/*
 * Small record naming a ghost with its type and a timestamp; it is used in
 * XmlGameUserConfig.MultiGhosts and serialized as XML attributes and protobuf fields.
 */
using System.Xml.Serialization;
using ProtoBuf;
using ProtoBuf.Meta;

[XmlType("ReplayGhost")]
[ProtoContract]
public class XmlReplayGhost
{
	[XmlAttribute]
	[ProtoMember(1)]
	public string Name;

	[XmlAttribute]
	[ProtoMember(2)]
	public ModeRace.GhostType GhostType;

	[XmlAttribute]
	[ProtoMember(3)]
	public long Timestamp;
}
