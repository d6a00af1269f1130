using System.Xml.Serialization;
using ProtoBuf;


/// <summary>
/// An xml unlock game type.
/// </summary>
[XmlType("GameType")]
[ProtoContract]
public class XmlUnlockGameType : XmlUnlock
{
    #region Fields

    /// <summary>
    /// Lookups take the first entry with this value, and a per-app entry replaces a matching
    /// default.
    /// </summary>
    [ProtoMember(1)]
    [XmlAttribute]
    public StateGameMenuModeSelection.GameType Id;

    #endregion
}
