/*
 * Game-specific quality settings built on XmlAppQuality. IsRequired makes protobuf-net write the
 * bools even when they are false, so a saved false is not replaced by the true initializer on
 * load.
 */
using System.Xml.Serialization;
using ProtoBuf;

[XmlType("GameQuality")]
[ProtoContract]
[XmlDynamicType]
public class XmlGameQuality : XmlAppQuality
{
	[XmlAttribute]
	[ProtoMember(1)]
	public int UseLowMaterial = -1;

	[ProtoMember(2, IsRequired = true)]
	[XmlAttribute]
	public bool EnableCrowd = true;

	[XmlAttribute]
	[ProtoMember(3, IsRequired = true)]
	public bool EnableSkierParticles = true;
}
