/*
 * XML configuration section listing consumable items by Id and Value.
 */
using System.Xml.Serialization;
using UnityEngine;

[XmlType("Voucher")]
public class XmlInAppVoucher : XmlSection
{
    [XmlArray]
    public XmlInAppConsumableItem[] ConsumableItems;

    public XmlInAppVoucher()
    {
    }
}
