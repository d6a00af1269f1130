/*
 * Describes the avatar items given for free: a default dress and shirt texture, a shirt list
 * pairing dress ids with texture ids, and per-category counts that stay 1 when not set.
 */
using System.Xml.Serialization;
using ProtoBuf;

[XmlType("FreeAvatarItems")]
[ProtoContract]
public class XmlGameFreeAvatarItems
{
	[ProtoMember(2)]
	[XmlAttribute()]
	public string DefaultShirtTextureId;

	[XmlArray()]
	[ProtoMember(3)]
	public XmlGameShirt[] Shirts;

	/// <summary>
	/// IsRequired makes protobuf-net write the value even when it is 0, so a stored 0 is not
	/// replaced by the -1 initializer on reading.
	/// </summary>
	[ProtoMember(1, IsRequired = true)]
	[XmlAttribute()]
	public int DefaultDressId = -1;

	[XmlAttribute()]
	[ProtoMember(4)]
	public int DressCount = 1;

	[ProtoMember(5)]
	[XmlAttribute()]
	public int HelmetCount = 1;

	[ProtoMember(6)]
	[XmlAttribute()]
	public int BootsCount = 1;

	[XmlAttribute()]
	[ProtoMember(7)]
	public int GlovesCount = 1;

	[XmlAttribute()]
	[ProtoMember(8)]
	public int SkisCount = 1;

	[ProtoMember(9)]
	[XmlAttribute()]
	public int BindingsCount = 1;

	[XmlAttribute()]
	[ProtoMember(10)]
	public int GenderCount = 1;

	[XmlAttribute()]
	[ProtoMember(11)]
	public int SkinToneCount = 1;

	[ProtoMember(12)]
	[XmlAttribute()]
	public int SkiSticksBindingsCount = 1;

	[ProtoMember(13)]
	[XmlAttribute()]
	public int GogglesCount = 1;
}

[ProtoContract]
[XmlType("Shirt")]
public class XmlGameShirt
{
	[ProtoMember(1)]
	[XmlAttribute()]
	public int DressId;

	[XmlAttribute()]
	[ProtoMember(2)]
	public string TextureId;
}
