/*
 * Serialized as an XML Group element and as a protobuf message, it names an edition and lists its
 * material and texture replacements in fields 1 to 3.
 */
using System.Xml.Serialization;

using ProtoBuf;

[XmlType( "Group" )]
[ProtoContract]
public class XmlAppReplacementGroup : XmlSection
{
    [XmlAttribute]
    [ProtoMember(1)]
    public string Edition;

    [XmlArray]
    [ProtoMember(2)]
    public XmlAppReplacementMaterial[] Materials;

    [XmlArray]
    [ProtoMember(3)]
    public XmlAppReplacementTexture[] Textures;
}
