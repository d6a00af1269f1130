/*
 * Groups shop catalogs under one app Id; XmlShop applies the Id "*" to every app and matches the
 * other Ids against the package's product identifier.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using ProtoBuf;

[XmlType("App")]
[ProtoContract]
public class XmlShopApp
{
	[ProtoMember(1)]
	[XmlAttribute]
	public string Id;

	[XmlArray("Catalogs")]
	[XmlArrayItem("Catalog")]
	[ProtoMember(2)]
	public List<XmlShopCatalog> Catalogs = new List<XmlShopCatalog>();
}
