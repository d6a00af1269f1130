using System.Xml.Serialization;
using ProtoBuf;

[XmlType("SaleDefinition")]
[ProtoContract]
public class XmlSaleDefinition
{
	#region XML child attributes:
	[XmlAttribute][ProtoMember(1)]
	public bool LinkItemVisibility = false; 	// If true, the visibiltiy of the associated link will be used.
	#endregion
	
	#region XML child elements:
	[XmlArray][ProtoMember(2)]
	public XmlInAppSale[] Sales;
	#endregion
}
