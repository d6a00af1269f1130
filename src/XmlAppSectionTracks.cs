using System.Xml.Serialization;

using ProtoBuf;

#pragma warning disable 1591 // disable documentation warnings for generated project data stuff


/// <summary>
/// ProjectSectionTracks redefined as a xml serializable class
/// </summary>
[ProtoContract(Name = "2")]
[XmlType("AppSectionTracks")]
public class XmlAppSectionTracks : XmlSection
{
    /// <summary>
    /// One entry per edition; an entry with an empty Edition acts as a catch-all in ReadTracks.
    /// </summary>
    [ProtoMember(1)]
    [XmlArray]
    public XmlAppTracksEdition[] EditionTracks;
}
