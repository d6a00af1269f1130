using System.Collections.Generic;
using System.Xml.Serialization;
using ProtoBuf;

/// <summary>
/// AdGroup contains a number for AdSlots and a list of mutually exclusive textures
/// that is applied to spaces (AdSlots).
/// </summary>
[ProtoContract]
[XmlType("XmlAdGroup")]
public class XmlAdGroup
{
    /// <summary>
    /// The defaults 0 to 1 cover the whole texture.
    /// </summary>
    [ProtoMember(1)]
    [XmlAttribute]
    public float AdrectU0;
    [ProtoMember(2)]
    [XmlAttribute]
    public float AdrectU1 = 1;
    [ProtoMember(3)]
    [XmlAttribute]
    public float AdrectV0;
    [ProtoMember(4)]
    [XmlAttribute]
    public float AdrectV1 = 1;
    /// <summary>
    /// List of editions where AdGroup is alive.
    /// </summary>
    [ProtoMember(5)]
    [XmlArray]
    public List<string> Editions;
    [ProtoMember(6)]
    [XmlAttribute]
    public int Id = -1;
    /// <summary>
    /// For debugging and internal tracking
    /// </summary>
    [ProtoMember(7)]
    [XmlAttribute]
    public string Name;
    [ProtoMember(8)]
    [XmlAttribute]
    public bool Removeable;
    [ProtoMember(9)]
    [XmlArray]
    public List<XmlAdSlot> Slots = new List<XmlAdSlot>();
    /// <summary>
    /// No default is set, so this is null when absent from the data.
    /// </summary>
    [ProtoMember(10)]
    [XmlArray]
    public List<string> Textures;
}
