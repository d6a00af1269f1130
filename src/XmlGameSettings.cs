/*
 * Game settings section holding service identifiers as XML attributes and protobuf members 1 to 8,
 * added on top of XmlGameSettingsBase.
 */
using System.Xml.Serialization;

using ProtoBuf;

#pragma warning disable 1591 // disable documentation warnings for generated project data stuff


/// <summary>
/// ProjectSectionGame redefined as a xml serializable class
/// </summary>
[XmlType("GameSettings")]
[ProtoContract]
[XmlDynamicType]
public class XmlGameSettings : XmlGameSettingsBase
{
    [ProtoMember(1)]
    [XmlAttribute]
    public string AdMobId = string.Empty;

    [ProtoMember(2)]
    [XmlAttribute]
    public string FbAppId = string.Empty;

    [ProtoMember(3)]
    [XmlAttribute]
    public string FlurryId = string.Empty;

    /// <summary>
    /// HasOffersAdvertiserId, HasOffersKey and InAppBillingId have no initializer, so they stay
    /// null when the data lacks them, while the other strings default to empty.
    /// </summary>
    [ProtoMember(4)]
    [XmlAttribute]
    public string HasOffersAdvertiserId;

    [ProtoMember(5)]
    [XmlAttribute]
    public string HasOffersKey;

    [ProtoMember(6)]
    [XmlAttribute]
    public string InAppBillingId;

    [ProtoMember(7)]
    [XmlAttribute]
    public string PushMessageId = string.Empty;

    [ProtoMember(8)]
    [XmlAttribute]
    public string RestrictedCountries = string.Empty;
}
