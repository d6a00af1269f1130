using System.Xml.Serialization;
using ProtoBuf;


/// <summary>
/// An xml unlock shop article.
/// </summary>
[XmlType("ShopArticle")]
[ProtoContract]
public class XmlUnlockArticle : XmlUnlock
{
    #region Fields

    /// <summary>
    /// Lookups ignore case, but merging app entries compares exactly.
    /// </summary>
    [ProtoMember(1)]
    [XmlAttribute]
    public string Id;

    #endregion
}
