using System.Xml.Serialization;

using ProtoBuf;

#pragma warning disable 1591 // disable documentation warnings for generated project data stuff

/// <summary>
/// ProjectSectionTracksEdition redefined as a xml serializable class
/// </summary>
[ProtoContract]
[XmlType("EditionTrack")]
public class XmlAppTracksEdition
{
    /// <summary>
    /// Empty or missing means the track list applies to any edition.
    /// </summary>
    [ProtoMember(1)]
    [XmlAttribute]
    public string Edition;

    [ProtoMember(2)]
    [XmlArray]
    public XmlAppTrack[] Tracks;
}
