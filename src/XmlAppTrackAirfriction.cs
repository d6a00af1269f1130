using System.Xml.Serialization;

using ProtoBuf;

#pragma warning disable 1591 // disable documentation warnings for generated project data stuff



/// <summary>
/// XmlTrackAirfrictionElement redefined as a xml serializable class
/// </summary>
[ProtoContract]
[XmlType("Airfriction")]
public class XmlAppTrackAirfriction
{
    /// <summary>
    /// Stored as the element text, with Position as an attribute.
    /// </summary>
    [ProtoMember(1)]
    [XmlText]
    public double Friction;

    [ProtoMember(2)]
    [XmlAttribute]
    public int Position;
}
