/*
 * Shop page layout keyed by Id, which XmlShopCatalog.Page refers to, with its per-page article
 * count.
 */
using System.Xml.Serialization;
using ProtoBuf;

[ProtoContract]
public class XmlShopPage
{
	[ProtoMember(1)]
	[XmlAttribute]
	public string Id;

	[ProtoMember(2)]
	[XmlAttribute]
	public int ArticlesPerPage;
}
