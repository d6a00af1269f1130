/*
 * Describes one track: friction points, checkpoints, country, id, name, radar flag, spline start
 * position, start speed and a Unity track reference, mapped to XML and to protobuf members 1 to 9.
 * It is the element type of XmlAppTracksEdition.Tracks.
 */
using System.Xml.Serialization;

using ProtoBuf;

#pragma warning disable 1591 // disable documentation warnings for generated project data stuff



/// <summary>
/// XmlTrack redefined as a xml serializable class
/// </summary>
[XmlType("Track")]
[ProtoContract]
public class XmlAppTrack
{
    [ProtoMember(1)]
    [XmlArray]
    public XmlAppTrackAirfriction[] Airfrictions;


    [ProtoMember(2)]
    [XmlArray]
    [XmlArrayItem(ElementName = "Checkpoint")]
    public int[] Checkpoints;

    [ProtoMember(3)]
    [XmlAttribute]
    public string Country;


    [ProtoMember(4)]
    [XmlAttribute]
    public int Id;


    [ProtoMember(5)]
    [XmlAttribute]
    public string Name;

    [ProtoMember(6)]
    [XmlAttribute]
    public bool QuadraticRadar;

    [ProtoMember(7)]
    [XmlAttribute]
    public double SplineStartPos;


    [ProtoMember(8)]
    [XmlAttribute]
    public double StartSpeed;

    [ProtoMember(9)]
    [XmlAttribute]
    public string UnityTrack = string.Empty;

    /// <summary>
    /// Has neither an XML nor a protobuf mapping, so neither serializer stores it. It starts as a
    /// new default setting, and XmlAppEdition.ReadTracks replaces it from TrackSpecifics.
    /// </summary>
    [XmlIgnore]
    public XmlTrackSetting Setting = new XmlTrackSetting();
}
