using ProtoBuf;
using System.Xml.Serialization;

/// <summary>
/// App node
/// </summary>
[XmlType ("App")]
[ProtoContract]
public class XmlIabApp {
	/// <summary>
	/// On adding new fields, please add them below with a unique simple increment value -> required for proper backward support
	/// </summary>

	/// <summary>
	/// Identifier for the inApp item within the app.
	/// </summary>
	[ProtoMember (1), XmlAttribute]
	public string Id;

	/// <summary>
	/// The list of products inside of the app.
	/// </summary>
	[ProtoMember (2), XmlArray]
	public XmlInAppProduct[] Products;

	/// <summary>
	/// The list of in app items inside of the app.
	/// </summary>
	[ProtoMember (3), XmlArray]
	public XmlInAppItem[] Items;

	/// <summary>
	/// Overrides the global FB.Url
	/// </summary>
	[ProtoMember (4), XmlAttribute]
	public string  FbUrl;

}
