using System.Collections.Generic;
using System.Xml.Serialization;
using ProtoBuf;

/// <summary>
/// List of four vec2's stating corners of the Mesh (TopLeft, TopRight, BottomLeft, BottomRight).
/// </summary>
[ProtoContract]
[XmlType("XmlAdSlot")]
public class XmlAdSlot
{
    /// <summary>
    /// Flat list of floats; at two floats per corner, the four corners of one rectangle take eight
    /// values.
    /// </summary>
    [ProtoMember(1, IsRequired = true)]
    [XmlArray]
    public List<float> AdRects = new List<float>();
    [ProtoMember(2)]
    [XmlAttribute]
    public bool DebugDrawAdRects = false;
    [ProtoMember(3)]
    [XmlAttribute]
    public int Id = -1;
    [ProtoMember(4)]
    [XmlAttribute]
    public string ObjectName = null;
}
