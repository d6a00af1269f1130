using System.Xml.Serialization;

using ProtoBuf;

#pragma warning disable 1591 // disable documentation warnings for generated project data stuff


/// <summary>
/// ProjectOptionsGame redefined as a xml serializable class
/// </summary>
[XmlType("ProjectOptionsGame")]
public class XmlProjectOptionsGame : XmlSection
{
    /// <summary>
    /// Only XML-serializable; it carries no protobuf contract.
    /// </summary>
    [XmlAttribute]
    public string Edition;
}
