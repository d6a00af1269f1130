/*
 * Config section holding the Iga items that StateIga turns into its location id map.
 */
using System.Xml.Serialization;
using ProtoBuf;
using System.Linq;

[ProtoContract(Name = "z")]
[XmlType("XmlAppSectionIgaAds")]
public class XmlAppSectionIgaAds : XmlSection
{
    [ProtoMember(1)]
    [XmlArray]
    public XmlIgaItem[] IgaItems;
    
    /// <summary>
    /// Returns the first item matching both id and location id; returns null when none match or the
    /// array is null.
    /// </summary>
    public XmlIgaItem GetIgaItem(string id, int locationId)
    {
        if (IgaItems != null)
        {
            return IgaItems.FirstOrDefault(item => item.Id.Equals(id) && item.LocationId == locationId);
        }
        return null;
    }
}
