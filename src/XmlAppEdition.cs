/*
 * Holds one edition entry that can be read from XML and from protobuf data: country, culture,
 * languages, locations, Facebook flags and a comma-separated list of track names. GetTracks builds
 * the edition's track list on first use and caches it. It resolves the track section for the
 * running edition and keeps the tracks named in Tracks, or, if Tracks is empty, the tracks that
 * have a TrackSpecifics entry. Matching settings from TrackSpecifics are attached to each chosen
 * track.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

using Magic.Game.Common.User;
using ProtoBuf;

using UnityEngine;

using Logger = Client.Logger;

#pragma warning disable 1591 // disable documentation warnings for generated project data stuff


/// <summary>
/// Edition entry redefined as a xml serializable class
/// </summary>
[XmlType("Edition")]
[ProtoContract]
public class XmlAppEdition
{
    /// <summary>
    /// Protobuf tags do not follow field order. Each number identifies its field in stored data and
    /// must stay unique within this class; the highest in use is 13.
    /// </summary>
    [ProtoMember(10)]
    [XmlArray]
    public XmlAppAdOverride[] AdOverrides;


    [ProtoMember(1)]
    [XmlAttribute]
    public int Country;


    [ProtoMember(2)]
    [XmlAttribute]
    public string Culture;

    [ProtoMember(3)]
    [XmlAttribute]
    public string Flag = string.Empty;


    [ProtoMember(9)]
    [XmlAttribute]
    public bool Facebook;

    [ProtoMember(11)]
    [XmlAttribute]
    public bool FacebookGame;


    [ProtoMember(4)]
    [XmlAttribute]
    public string Id;


    [ProtoMember(5)]
    [XmlArray]
    [XmlArrayItem(ElementName = "Language")]
    public string[] Languages;


    /// <summary>
    /// Defaults to an empty array, so GetLocationFlag can enumerate it on a freshly constructed
    /// instance.
    /// </summary>
    [ProtoMember(6)]
    public XmlAppLocation[] Locations = new XmlAppLocation[0];


    [ProtoMember(7)]
    public XmlTrackActivatorContainer TrackActivation;

    [ProtoMember(13)]
    public XmlAchievementConfig AchievementConfig;


    [ProtoMember(12)]
    public XmlTrackSpecifics TrackSpecifics;


    [ProtoMember(8)]
    [XmlAttribute]
    public string Tracks;

    #region public interface

    public string GetLocationFlag(int id)
    {
        // The loop returns on its first pass. It yields the Flag of the first location with a
        // matching Id, or an empty string when no location matches.
        foreach (var photoAppLocation in Locations.Where(k => id == k.Id))
        {
            return photoAppLocation.Flag;
        }

        return string.Empty;
    }

    public virtual XmlAppTrack GetTrack(string trackName)
    {
        return GetTracks().FirstOrDefault(k => k.Name.Equals(trackName));
    }

    public virtual List<XmlAppTrack> GetTracks()
    {
        if (cachedTracks != null)
        {
            return cachedTracks;
        }

        // ReadTracks creates the list before it can fail. After a failure cachedTracks therefore
        // holds an empty list, and later calls return it without reading again.
        if (!ReadTracks(Tracks, ref cachedTracks))
        {
            Logger.LogError("No tracks configured in Editions.xml");
        }

        return cachedTracks;
    }

    public bool IsFacebookEnabled()
    {
        // On the FACEBOOK platform the flag counts only inside the editor. On other platforms it
        // is returned as configured.
        if (Logger.Platform == MagicPlatform.FACEBOOK)
        {
            return Facebook && Logger.IsEditor;
        }

        return Facebook;
    }

    #endregion

    #region protected

    protected List<XmlAppTrack> cachedTracks;

    #endregion


    #region helper

    protected virtual bool ReadTracks(string tracks, ref List<XmlAppTrack> editionTracks)
    {
        if (editionTracks == null)
        {
            editionTracks = new List<XmlAppTrack>();
        }

        XmlAppSectionTracks sectionTracks = BuildConfiguration.AppConfigStore.GetSection<XmlAppSectionTracks>();

        // The edition id comes from GameArgumentsBase, not from this object's Id field.
        string editionId = State.Get<GameArgumentsBase>().Edition.Id;

        // The first entry whose Edition is empty or equals the id wins. An entry without an
        // edition that is listed earlier takes precedence over a later matching one.
        XmlAppTracksEdition editionTrack =
                sectionTracks.EditionTracks.Where(k => string.IsNullOrEmpty(k.Edition) || k.Edition == editionId)
                             .FirstOrDefault();

        if (editionTrack == null)
        {
            Logger.LogError(string.Format("XmlAppSectionEditions:ReadTracks no editionTracks found with id = {0}",
                                          editionId));
            return false;
        }

        // Result order follows the edition's configured track list, not the Tracks string. For
        // example, Tracks "C, A" with configured tracks A, B, C yields [A, C].
        foreach (XmlAppTrack track in editionTrack.Tracks)
        {
            if (!string.IsNullOrEmpty(tracks))
            {
                string[] splits = tracks.Split(new[] { ',' });
                // Each name is trimmed and compared exactly, and a name listed twice in the string
                // adds the same track twice.
                foreach (string strTrackName in splits)
                {
                    string trackName = strTrackName.Trim();

                    if (trackName == track.Name)
                    {
                        if (TrackSpecifics != null)
                        {
                            XmlTrackSetting trackSetting =
                                    TrackSpecifics.TrackSettings.Find(k => k.Name.Equals(track.Name));

                            if (trackSetting != null)
                            {
                                // The track object from the shared configuration section is
                                // changed in place, not copied.
                                track.Setting = trackSetting;
                            }
                        }

                        editionTracks.Add(track);
                    }
                }
            }
            else if (TrackSpecifics != null)
            {
                // With an empty Tracks string, only tracks that have an entry in TrackSpecifics
                // are added. If TrackSpecifics is null, nothing is added and the method still
                // returns true.
                XmlTrackSetting trackSetting =
                        TrackSpecifics.TrackSettings.Find(k => k.Name.Equals(track.Name));

                if (trackSetting != null)
                {
                    track.Setting = trackSetting;
                    editionTracks.Add(track);
                }
            }
        }

        return true;
    }

    #endregion
}
