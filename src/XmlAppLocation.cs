using ProtoBuf;
using System.Xml.Serialization;

/// <summary> Representing the locations of the xml </summary>
[XmlType("Location")]
[ProtoContract]
public class XmlAppLocation
{
	[ProtoMember(1), XmlAttribute]
	public string Flag;

	[ProtoMember(2), XmlAttribute]
	public int Id;
}
