using System.Xml.Serialization;
using ProtoBuf;

/// <summary>
/// XML contract for one Iga xml defined gameobject.
/// </summary>
[ProtoContract]
[XmlType("IgaItem")]
public class XmlIgaItem
{

    [ProtoMember(1)]
    [XmlAttribute]
    public string Id;

    [ProtoMember(2)]
    [XmlAttribute]
    public int LocationId;
}
