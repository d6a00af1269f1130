using ProtoBuf;
using System.Xml.Serialization;

/// <summary>
/// Represents actual in-app purchasable items
/// </summary>
[XmlType("Product")]
[ProtoContract]
public class XmlInAppProduct : XmlInAppArticle {

	/// <summary>
	/// On adding new fields, please add them below with a unique simple increment value -> required for proper backward support
	/// </summary>

	#region XML child attributes:
	[XmlAttribute] [ProtoMember(1)]
	public string FbObjectId = string.Empty; 	// the object identifier in Facebook's object API.
	#endregion
	
	#region XML child elements:
	/// <summary>
	/// ProductRefs uses tag 2 inside the product's own protobuf space, so it does not clash with
	/// the base class tag 2.
	/// </summary>
	[ProtoMember(2), XmlArray]
	public XmlProductRef[] ProductRefs;
	#endregion

	/// <summary>
	/// Helper
	/// </summary>
	/// <returns></returns>
	public override bool IsBundle()
	{
		bool containsProducts = (ProductRefs != null && ProductRefs.Length>0);
		return base.IsBundle() || containsProducts;
	}
}
