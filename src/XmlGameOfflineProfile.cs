/*
 * Stores per-profile ghost recordings, duel data and pending entries, serialized both as XML and
 * with protobuf-net, and chooses which ghost a race should show. Ghosts are keyed by the triple of
 * track, weather and game mode. The instance methods find, replace or remove one entry in
 * TrainingGhosts. The static lookup goes from the profile named in the user config, to the current
 * profile, to the config's trainer ghosts. It reads shared state from the user config and offline
 * profile managers, and it can clear TrainingGhostNick as a side effect.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Linq;
using Caching;
using Client;
using Magic.Game.Common.Profile;
using Magic.Game.Common.User;
using ProtoBuf;

[ProtoContract(Name = "l")]
[XmlType("GameOfflineProfile")]
[XmlDynamicType]
public class XmlGameOfflineProfile : XmlOfflineProfile
{
	/// <summary>
	/// Protobuf tags fix the wire layout, so renumbering them breaks data that was already saved.
	/// </summary>
	[ProtoContract]
	public class PendingPt
	{
		[ProtoMember(1)]
		[XmlAttribute]
		public string GroupName;

		[XmlAttribute]
		[ProtoMember(2)]
		public long StartTimestamp;

		[XmlAttribute]
		[ProtoMember(3)]
		public int Id;

		[ProtoMember(4)]
		[XmlAttribute]
		public int Duration;

		[ProtoMember(5)]
		[XmlAttribute]
		public bool Seen;

		[XmlAttribute]
		[ProtoMember(6)]
		public bool Notified;
	}

	[ProtoContract]
	public class GhostDataPair
	{
		[ProtoMember(1)]
		[XmlAttribute]
		public string Data;

		[ProtoMember(2)]
		[XmlAttribute]
		public GameMode GameMode;

		/// <summary>
		/// Tag 5 sits between tags 2 and 3 here; protobuf-net goes by the tag, not by the field
		/// order in the class.
		/// </summary>
		[ProtoMember(5)]
		[XmlAttribute]
		public int Time;

		[ProtoMember(3)]
		[XmlAttribute]
		public string Track;

		[ProtoMember(4)]
		[XmlAttribute]
		public Weather Weather;
	}

	[XmlArray]
	[ProtoMember(1)]
	public List<GhostDataPair> TrainingGhosts = new List<GhostDataPair>();
	[ProtoMember(2)]
	[XmlArray]
	public List<DuelReplay> DuelReplays = new List<DuelReplay>();
	[ProtoMember(3)]
	[XmlArray]
	public List<string> DuelNicks = new List<string>();
	[ProtoMember(4)]
	[XmlArray]
	public List<int> IgnoredFriendDuels = new List<int>();
	[ProtoMember(5)]
	[XmlArray]
	public List<string> IgnoredOpenFriends = new List<string>();
	[ProtoMember(6)]
	[XmlArray]
	public List<PendingPt> PendingPts = new List<PendingPt>();
	[ProtoMember(7)]
	public PendingDuels PendingDuelSelection = new PendingDuels();

	/// <summary>
	/// Returns the first ghost whose track, weather and game mode all match, or null when none
	/// does; the string == comparison means a null track matches only a null Track.
	/// </summary>
	public GhostDataPair GetTrainingGhost(string track, Weather weather, GameMode gameMode)
	{
		return TrainingGhosts.FirstOrDefault((GhostDataPair t) => t.Track == track && t.Weather == weather && t.GameMode == gameMode);
	}

	/// <summary>
	/// Search order: the ghost of the profile named by TrainingGhostNick (or of the current profile
	/// when the nick is empty), then the current profile's own ghost, then the config's trainer
	/// ghost. isTrainer becomes true as soon as the trainer list is reached, even if that list has
	/// no match and null is returned.
	/// </summary>
	public static GhostDataPair GetTrainingGhostForRacing(string track, Weather weather, GameMode gameMode, out bool isTrainer)
	{
		isTrainer = false;
		XmlGameUserConfig xmlGameUserConfig = (XmlGameUserConfig)State.Get<UserConfigManager>().Config;
		var xmlGameOfflineProfile = State.Get<OfflineProfileManager>().CurrentProfile;
		string ghostNick = xmlGameUserConfig.TrainingGhostNick;
		if (string.IsNullOrEmpty(ghostNick))
		{
			ghostNick = xmlGameOfflineProfile.Nickname;
		}
		var xmlGameOfflineProfile2 = State.Get<OfflineProfileManager>().Config.ProfilList.FirstOrDefault((Magic.Game.Common.Profile.XmlOfflineProfile u) => u.Nickname.Equals(ghostNick));
		// A missing named profile, or a default profile requested while the current profile is not
		// a default one, is replaced by the current profile, and the stored nick is cleared so
		// later races skip it.
		if (xmlGameOfflineProfile2 == null || (xmlGameOfflineProfile2.IsDefaultProfile && !xmlGameOfflineProfile.IsDefaultProfile))
		{
			Logger.Debug(LogCat.GAMEPLAY, "online user wants to load ghost from defaultProfile, use current profile instead");
			xmlGameOfflineProfile2 = xmlGameOfflineProfile;
			xmlGameUserConfig.TrainingGhostNick = string.Empty;
		}
		GhostDataPair trainingGhost = GetTrainingGhost(xmlGameOfflineProfile2, track, weather, gameMode);
		// Runs only when the chosen profile is a different object from the current one. Example:
		// the nick names profile B, which has no ghost for this track, so the nick is cleared and
		// current profile A is searched instead.
		if (trainingGhost == null && xmlGameOfflineProfile != xmlGameOfflineProfile2)
		{
			xmlGameUserConfig.TrainingGhostNick = string.Empty;
			trainingGhost = GetTrainingGhost(xmlGameOfflineProfile, track, weather, gameMode);
		}
		if (trainingGhost != null)
		{
			Logger.Debug(LogCat.GAMEPLAY, "returning a training ghost");
			return trainingGhost;
		}
		Logger.Debug(LogCat.GAMEPLAY, "no ghost found, returning a trainer ghost");
		GhostDataPair result = xmlGameUserConfig.TrainerGhosts.FirstOrDefault((GhostDataPair t) => t.Track == track && t.Weather == weather && t.GameMode == gameMode);
		isTrainer = true;
		return result;
	}

	/// <summary>
	/// Yields null for a null profile or for one that is not an XmlGameOfflineProfile, since only
	/// that subclass carries TrainingGhosts.
	/// </summary>
	private static GhostDataPair GetTrainingGhost(XmlOfflineProfile profile, string track, Weather weather, GameMode gameMode)
	{
		if (profile != null)
		{
			Logger.Debug(LogCat.GAMEPLAY, "try get training ghost in offline profile of user " + profile.Nickname);
			var xmlGameOfflineProfile = profile as XmlGameOfflineProfile;
			if (xmlGameOfflineProfile != null)
			{
				Logger.Debug(LogCat.GAMEPLAY, "ghost profile " + xmlGameOfflineProfile.Nickname + " is valid");
				GhostDataPair trainingGhost = xmlGameOfflineProfile.GetTrainingGhost(track, weather, gameMode);
				if (trainingGhost != null)
				{
					Logger.Debug(LogCat.GAMEPLAY, "returning a training ghost");
					return trainingGhost;
				}
			}
		}
		return null;
	}

	public void RemoveTrainingGhost(string track, Weather weather, GameMode gameMode)
	{
		GhostDataPair ghostDataPair = TrainingGhosts.FirstOrDefault((GhostDataPair t) => t.Track == track && t.Weather == weather && t.GameMode == gameMode);
		if (ghostDataPair != null)
		{
			TrainingGhosts.Remove(ghostDataPair);
		}
	}

	/// <summary>
	/// Upsert by track, weather and game mode: an existing entry keeps its instance and takes only
	/// Data and Time from the pair; otherwise the given pair object itself is added to the list.
	/// </summary>
	public void SetTrainingGhost(GhostDataPair pair)
	{
		GhostDataPair ghostDataPair = TrainingGhosts.FirstOrDefault((GhostDataPair t) => t.Track == pair.Track && t.Weather == pair.Weather && t.GameMode == pair.GameMode);
		if (ghostDataPair != null)
		{
			ghostDataPair.Data = pair.Data;
			ghostDataPair.Time = pair.Time;
		}
		else
		{
			TrainingGhosts.Add(pair);
		}
	}
}
