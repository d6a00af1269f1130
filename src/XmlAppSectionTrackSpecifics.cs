using ProtoBuf;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
/// <summary> Representing the section about track specifics from the xml </summary>
[XmlType("TrackSpecifics")]
[ProtoContract]
public class XmlTrackSpecifics
{
    [ProtoMember(2), XmlAttribute]
    public string ExcludeInGroupRace = string.Empty;

    [ProtoMember(1)]
    public List<XmlTrackSetting> TrackSettings;

    [XmlIgnore]
    private List<string> mExcludeInGroupList = null;

    /// <summary>
    /// Check if a trackname is found in the excludelist
    /// </summary>
    /// <param name="trackName"> TrackName, i.e. the xml trackName which is used to load track assets </param>
    /// <returns> Is TrackName excluded in the excludelist </returns>
    public bool IsExcludedInGroupRace(string trackName)
    {
        // Parsed only once. Later changes to ExcludeInGroupRace are not seen by this instance.
        if (mExcludeInGroupList == null)
        {
            mExcludeInGroupList = new List<string>();
            if (!string.IsNullOrEmpty(ExcludeInGroupRace))
            {
                var tlist = ExcludeInGroupRace.Split(',');
                foreach (var s in tlist)
                {
                    if (!string.IsNullOrEmpty(s))
                    {
                        mExcludeInGroupList.Add(s);
                    }
                }
            }
        }
        return mExcludeInGroupList.Contains(trackName);
    }

}

/// <summary> This is a representation of a track with its unlock status </summary>
[XmlType("TrackSetting")]
[ProtoContract]
public class XmlTrackSetting
{
    /// <summary> Enum holding all possibilities for track unlock status. </summary>
    public enum TrackUnlock
    {
        FREE,
        EARLY_ACCESS,
        PREMIUM
    }
    /// <summary> Track name, i.e. xml trackName used for loading track assets </summary>
    [ProtoMember(1), XmlAttribute]
    public string Name = string.Empty;

    /// <summary> The trackflag, whether this track is FREE, EARLY_ACCESS or PREMIUM </summary>
    [ProtoMember(2), XmlAttribute]
    public TrackUnlock Unlock;

    [XmlIgnore]
    private List<TrackUnlock> mUnlockFlagsCache;



    /// <summary>
    /// Always a one-item list holding Unlock, built on first access. Changing Unlock afterwards is
    /// not reflected.
    /// </summary>
    [XmlIgnore]
    public List<TrackUnlock> UnlockFlags
    {
        get
        {
            if (mUnlockFlagsCache == null)
            {
                mUnlockFlagsCache = new List<TrackUnlock>();
                mUnlockFlagsCache.Add(Unlock);
            }
            return mUnlockFlagsCache;
        }
    }

    /// <summary>
    /// A track is extra content if it is neither a daily Track nor Tournament track
    /// </summary>
    /// <returns>True for extra content</returns>
    public bool IsExtraTrack()
    {
        return (!this.IsUnlockedOverTime() && !this.HasTournament());
    }

    /// <summary> This track's entries (qualifiers included) in the server track activation calendar </summary>
    [XmlIgnore]
    public List<XmlTrackActivatorEntry> TrackActivatorEntries => State.Get<UserConfigManager>().Config.TrackActivation.GetDecoded().Tracks.Where(tt => tt.TrackId == State.Get<GameArgumentsBase>().GetTrackIdByName(this.Name)).ToList();

    /// <summary> A track has a tournament if it is in the server tracklist </summary>
    /// <returns> Returns if this track is in the server tracklist </returns>
    public bool HasTournament()
    {
        return GetTournament() != null;
    }

    /// <summary> Returns the tournament track (XmlTrackActivatorEntry) defined in the server track activation calendar </summary>
    /// <returns> Tournament track if exists </returns>
    public XmlTrackActivatorEntry GetTournament()
    {
        // Needs a decoded calendar with a non-null Tracks array.
        var raceTracks = State.Get<UserConfigManager>().Config.TrackActivation.GetDecoded().Tracks.ToList();
        int serverTrackId = State.Get<GameArgumentsBase>().GetTrackIdByName(this.Name);
        // A negative id means the name has no server track, so there is no tournament.
        if (serverTrackId > -1)
        {
            // Qualifier entries for the same track are ignored. The first remaining match is
            // returned.
            XmlTrackActivatorEntry trackCalendarEntry = raceTracks.Find(tt => tt.TrackId == serverTrackId && !tt.IsQualifier);
            return trackCalendarEntry;
        }
        return null;
    }

    /// <summary> Returns if a track is unlocked over times </summary>
    /// <returns> Returns IsDefault() || IsEarlyAccess(); </returns>
    public bool IsUnlockedOverTime()
    {
        return this.IsDefault() || this.IsEarlyAccess();
    }

    /// <summary>
    /// Tells if this track is default unlocked
    /// </summary>
    /// <returns>True if is unlocked</returns>
    public bool IsDefault()
    {
        var list = this.UnlockFlags;
        return list.Any((k) => k == TrackUnlock.FREE);
    }

    /// <summary>
    /// Tells if this track is early access unlocked
    /// </summary>
    /// <returns>True if is early access</returns>
    public bool IsEarlyAccess()
    {
        var list = this.UnlockFlags;
        return list.Any((k) => k == TrackUnlock.EARLY_ACCESS);
    }

    /// <summary>
    /// Tells if this track is premium unlocked
    /// </summary>
    /// <returns>True if is premium</returns>
    public bool IsPremium()
    {
        var list = this.UnlockFlags;
        return list.Any((k) => k == TrackUnlock.PREMIUM);
    }
}
