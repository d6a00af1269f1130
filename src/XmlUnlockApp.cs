/*
 * Groups the game-type and shop-article unlocks listed for one app Id, serializable as both XML
 * and protobuf.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using ProtoBuf;


/// <summary>
/// An xml unlock application.
/// </summary>
[ProtoContract]
[XmlType("App")]
public class XmlUnlockApp
{
    [XmlAttribute]
    [ProtoMember(1)]
    public string Id;

    [ProtoMember(2)]
    [XmlArray]
    public List<XmlUnlockGameType> GameTypes = new List<XmlUnlockGameType>();

    [ProtoMember(3)]
    [XmlArray]
    public List<XmlUnlockArticle> ShopArticles = new List<XmlUnlockArticle>();
}
