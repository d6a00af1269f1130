using System.Xml.Serialization;
using ProtoBuf;

[ProtoContract, ProtoInclude(1001, typeof(XmlProductRef)), ProtoInclude(1002, typeof(XmlItemRef))]
public class XmlArticleRef {
    /// <summary>
    /// On adding new fields, please add them below with a unique simple increment value -> required for proper backward support
    /// </summary>

    #region XML child attributes: _______________________________________________
    [XmlAttribute][ProtoMember(1)]
    public string Id;

    /// <summary>
    /// Defaults to 1 when the attribute is absent.
    /// </summary>
    [XmlAttribute][ProtoMember(2)]
    public int Quantity = 1; 
	#endregion

}
