using ProtoBuf;
using System.Xml.Serialization;

/// <summary> Representing an ad override entry from the xml </summary>
[XmlType("AdOverride")]
[ProtoContract]
public class XmlAppAdOverride
{
	public XmlAppAdOverride()
	{
	}

	[ProtoMember(1), XmlAttribute]
	public string CountryFromIp;

	/// <summary>
	/// Holds -1 until the XML attribute sets another value.
	/// </summary>
	[ProtoMember(2), XmlAttribute]
	public int LocationId = -1;

	[ProtoMember(3), XmlAttribute]
	public string PathOriginal;

	[ProtoMember(4), XmlAttribute]
	public string PathOverride;
}
