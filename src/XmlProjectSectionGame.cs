/*
 * Project section with a startup edition string and an override toggle, each mapped to an XML
 * attribute and to protobuf members 1 and 2.
 */
using System.Xml.Serialization;

using ProtoBuf;

#pragma warning disable 1591 // disable documentation warnings for generated project data stuff


/// <summary>
/// ProjectSectionGame redefined as a xml serializable class
/// </summary>
[XmlType("ProjectSectionGame")]
[ProtoContract(Name = "c")]
public class XmlProjectSectionGame : XmlSection
{
    [XmlAttribute]
    [ProtoMember(1)]
    public string BsStartupEdition;

    [XmlAttribute]
    [ProtoMember(2)]
    public bool BsToggleOverrideEdition;
}
