/*
 * Pairs an Id with a NewId, both stored as XML attributes and as protobuf fields 1 and 2.
 */
using System.Xml.Serialization;

using ProtoBuf;

[XmlType("Material")]
[ProtoContract]
public class XmlAppReplacementMaterial : XmlSection {
    [XmlAttribute]
    [ProtoMember( 1 )]
    public string Id;

    [ProtoMember( 2 ) ]
    [XmlAttribute]
    public string NewId;
}
