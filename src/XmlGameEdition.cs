/*
 * Extends the app edition config with game-specific settings: free avatar items, feature switches,
 * game mode settings and game types, serialized as XML and protobuf. The methods read
 * GameModeSettings and the inherited track list from GetTracks. GameModeSettings must be set
 * before any mode query, and track queries need each track's Setting to be an XmlGameTrackSetting.
 */
using System;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using UnityEngine;

[XmlType("GameEdition")]
[ProtoContract]
[XmlDynamicType]
public class XmlGameEdition : XmlAppEdition
{
	[ProtoMember(1)]
	public XmlGameFreeAvatarItems FreeAvatarItems;

	[ProtoMember(2)]
	public bool DressCustomization;
		
	[ProtoMember(3)]
	public bool InAppBilling;
	
	[ProtoMember(4)]
	public bool NewsFeed;
	
	[ProtoMember(5)]
	public XmlGameModeSettings GameModeSettings;
	
	[ProtoMember(6)]
	[XmlArray(),XmlArrayItem("GameType")]
	public List<StateGameMenuModeSelection.GameType> GameTypes = new List<StateGameMenuModeSelection.GameType>();
	
	
	
	public List<Magic.Game.Common.User.GameMode> GetGameModes()
	{
		return GameModeSettings.GameModes;
	}
	
	/// <summary>
	/// Gives one PtMode per game mode in order, via ToPtMode with false, then appends PARALLEL if
	/// the edition supports it.
	/// </summary>
	public List<StateGamePt.PtMode> GetPtModes()
	{
		List<StateGamePt.PtMode> ptModes = new List<StateGamePt.PtMode>();
	
		foreach (Magic.Game.Common.User.GameMode g in GameModeSettings.GameModes)
		{
			ptModes.Add(StateGamePt.ToPtMode(g, false));
		}
	
		if (this.SupportsParallelMode() == true)
		{
			ptModes.Add(StateGamePt.PtMode.PARALLEL);
		}
		
		return ptModes;
	}
		
	
	/// <summary>
	/// Check if parallel mode is supported by launched edition
	/// </summary>
	/// <returns>
	/// <c>true</c> if launched edition supports parallel mode; otherwise, <c>false</c>.
	/// </returns>
	public bool SupportsParallelMode()
	{
		return this.GameModeSettings.ParallelMode;
	}
	
	/// <summary>
	/// filter tracks by game type
	/// </summary>
	public List<XmlAppTrack> GetTracksByGameType(StateGameMenuModeSelection.GameType type)
	{	
		List<XmlAppTrack> filteredTracks = null;
		
		List<XmlAppTrack> allTracks = GetTracks();
		
		// A track passes when its setting's comma-separated game types include type. The cast
		// throws for a setting of another type.
		filteredTracks = allTracks.Where(current =>
         	((XmlGameTrackSetting)current.Setting).GameTypes.Any(x => x.Equals(type)))
                               .ToList();

		Client.Logger.Log(LogCat.MENU, "get tracks by game type: " + type + " returning " + filteredTracks.Count + " tracks");

		return filteredTracks;
	}
	
	/// <summary>
	/// Lazy: the projection runs each time the result is enumerated.
	/// </summary>
	public IEnumerable<XmlTrackSetting> GetAllTracks() => GetTracks().Select(track => track.Setting);

	public bool IsParallelTrack(string trackName)
	{
		List<XmlAppTrack> tmpTracks = GetTracks();
		// Uses an exact, case-sensitive name match; an unknown name gives false.
		XmlAppTrack foundTrack = tmpTracks.Find(k => k.Name.Equals(trackName));

		if (foundTrack != null)
		{
			return ((XmlGameTrackSetting)foundTrack.Setting).Type == TrackType.PARALLEL;
		}
		
		return false;
	}
}
