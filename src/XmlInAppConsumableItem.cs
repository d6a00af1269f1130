/*
 * Id and Value pair read from XML as attributes of an Item element.
 */
using System.Xml.Serialization;
using UnityEngine;

[XmlType("Item")]
public class XmlInAppConsumableItem
{
    #region XML child attributes: _______________________________________________
    [XmlAttribute]
    public string Id;

    [XmlAttribute]
    public string Value;
    #endregion

    public XmlInAppConsumableItem()
    {
    }
}
