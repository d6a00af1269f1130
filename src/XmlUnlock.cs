/*
 * Describes something that becomes available at a player level, with a check against the current
 * level or a given level.
 */
using System.Xml.Serialization;
using ProtoBuf;


/// <summary>
/// An unlock description.
/// </summary>
[ProtoContract, ProtoInclude(1001, typeof(XmlUnlockArticle)), ProtoInclude(1002, typeof(XmlUnlockGameType))]
public class XmlUnlock
{
    #region Fields

    [XmlAttribute]
    [ProtoMember(1)]
    public int Level;

    #endregion

    public bool IsLocked()
    {
        if (Client.Logger.IsDisabled(RuntimeFlags.FeatureToggles.UnlockLevels))
            return false;

        var level = State.Get<XpManager>().CurrentLevel();
        return IsLocked(level);
    }

    /// <summary>
    /// Locked while Level exceeds level: Level 5 is locked at 4 and unlocked from 5.
    /// </summary>
    public bool IsLocked(int level)
    {
        return this.Level > level;
    }
}
