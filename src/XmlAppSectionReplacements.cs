/*
 * Root of the replacement settings: a Groups array, serialized as protobuf field 1 of a contract
 * named 9.
 */
using System.Xml.Serialization;

using ProtoBuf;


/// <summary>
/// XmlAppSectionReplacements class.
/// </summary>
[XmlType( "AppSectionReplacements" )]
[ProtoContract( Name = "9" ) ]
public class XmlAppSectionReplacements : XmlSection {
    [XmlArray]
    [ProtoMember( 1 ) ]
    public XmlAppReplacementGroup[] Groups;
}
