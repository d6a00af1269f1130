/*
 * Serializable root listing every ad group, for both XML and protobuf.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using ProtoBuf;

[ProtoContract]
[XmlType("XmlAdScene")]
public class XmlAdScene
{
    [ProtoMember(1)]
    [XmlArray]
    public List<XmlAdGroup> Groups = new List<XmlAdGroup>();
}
