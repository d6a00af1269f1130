using ProtoBuf;
using System.Linq;
using System.Xml.Serialization;

/// <summary> Part of xml app data which contains a list of editions.</summary>
[ProtoContract(Name = @"4")]
[XmlType("AppSectionEditions")]
public class XmlAppSectionEditions : XmlSection
{
	[XmlArray, ProtoMember(1, IsRequired = true)]
	public XmlAppEdition[] Editions = new XmlAppEdition[0];

	/// <summary> Returns the config of an edition match by the unique string edition id which is send by bs after get config. </summary>
	/// <param name="editionId"> Edition Id </param>
	public XmlAppEdition GetEdition(string editionId)
	{
		// Linear search, so the first entry wins when ids repeat.
		return Editions.Where(k => k.Id.Equals(editionId)).FirstOrDefault();
	}
}
