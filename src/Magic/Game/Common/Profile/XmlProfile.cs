using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using UnityEngine;

namespace Magic.Game.Common.Profile
{
	/// <summary>
	/// One player profile as ProfileManager keeps it in XmlProfiles: the player's account data, the
	/// avatar settings and controls (server properties APPEARANCE and CONTROLS), the duel track list
	/// (TRACKLIST), the progress counters (PROGRESS) and the in-app inventory. The default profile
	/// is the one used while nobody is logged in.
	/// </summary>
	[XmlType("Profile")]
	public class XmlProfile
	{
		/// <summary>Starts a player has in one private tournament.</summary>
		public const int PtStartsPerTournament = 3;

		[XmlAttribute("Default")]
		public bool IsDefault;

		public XmlPlayer Player = new XmlPlayer();

		public XmlDictionary<string> Settings = new XmlDictionary<string>();

		public XmlDictionary<string> Controls = new XmlDictionary<string>();

		public XmlTrackList TrackList = new XmlTrackList();

		public XmlProgress Progress = new XmlProgress();

		public string Inventory;

		/// <summary>Starts used per private tournament id.</summary>
		public XmlDictionary<int> PtStarts = new XmlDictionary<int>();

		[XmlIgnore]
		public bool IsDefaultProfile
		{
			get { return IsDefault; }
		}

		/// <summary>Merge policies of a progress dictionary; keys not listed are summed.</summary>
		public virtual Dictionary<string, XmlDictServerSync.MergePolicy> GetPolicies(string id)
		{
			return new Dictionary<string, XmlDictServerSync.MergePolicy>();
		}

		public int StartsLeft(int tournamentId)
		{
			int used;
			PtStarts.TryGetValue(tournamentId.ToString(CultureInfo.InvariantCulture), out used);
			return Math.Max(0, PtStartsPerTournament - used);
		}

		/// <summary>Counts one start in the private tournament.</summary>
		public void UpdatePtRestrictions(int tournamentId)
		{
			string key = tournamentId.ToString(CultureInfo.InvariantCulture);
			int used;
			PtStarts.TryGetValue(key, out used);
			PtStarts[key] = used + 1;
		}

		/// <summary>A colour written as six hex digits RRGGBB (throws FormatException on bad text).</summary>
		public static Color ColorFromString(string text)
		{
			int rgb = int.Parse(text, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
			return new Color(((rgb >> 16) & 0xFF) / 255f, ((rgb >> 8) & 0xFF) / 255f, (rgb & 0xFF) / 255f, 1f);
		}
	}

	/// <summary>The account data of a profile.</summary>
	[XmlType("Player")]
	public class XmlPlayer
	{
		[XmlAttribute]
		public string Nickname = string.Empty;

		/// <summary>The encoded password the login sends.</summary>
		[XmlAttribute]
		public string Password = string.Empty;

		[XmlAttribute]
		public int Location;

		/// <summary>False while the location still has to be sent to the server.</summary>
		[XmlAttribute]
		public bool OnlineSaved;

		[XmlAttribute]
		public string SocialId = string.Empty;

		[XmlAttribute]
		public string SocialName = string.Empty;

		/// <summary>-1 none, 2 Facebook (SocialNetworkType).</summary>
		[XmlAttribute]
		public int SocialNetworkType = -1;

		/// <summary>The player still has to accept changed terms.</summary>
		[XmlAttribute]
		public bool ShowAgb;

		/// <summary>The account on the server the profile was bound to at a login.</summary>
		[XmlAttribute]
		public string UserId = string.Empty;

		[XmlAttribute]
		public string ServerId = string.Empty;
	}

	/// <summary>The ids of the tracks the player offers for duels; sent as "id,id,...".</summary>
	[XmlType("TrackList")]
	public class XmlTrackList
	{
		[XmlAttribute]
		public bool OnlineSaved;

		[XmlElement("Track")]
		public List<int> Tracks = new List<int>();

		/// <summary>True when the track was not in the list; the list then needs a sync.</summary>
		public bool AddTrack(int id)
		{
			if (Tracks.Contains(id))
			{
				return false;
			}
			Tracks.Add(id);
			OnlineSaved = false;
			return true;
		}

		public bool RemoveTrack(int id)
		{
			if (!Tracks.Remove(id))
			{
				return false;
			}
			OnlineSaved = false;
			return true;
		}

		/// <summary>Puts the list in track order before it is stored and sent.</summary>
		public void Save()
		{
			Tracks.Sort();
		}

		public override string ToString()
		{
			return string.Join(",", Tracks.Select(id => id.ToString(CultureInfo.InvariantCulture)).ToArray());
		}
	}

	/// <summary>
	/// The profile's progress dictionaries (game, stats, achievements, ...), each keeping unsent
	/// local changes apart from the server state. On the server they are one string
	/// "id=merged;id=merged", each merged dictionary encrypted with the nickname.
	/// </summary>
	public class XmlProgress : IXmlSerializable
	{
		public List<XmlDictServerSync> Entries = new List<XmlDictServerSync>();

		public XmlSchema GetSchema()
		{
			return null;
		}

		/// <summary>One "Entry" element per dictionary (XmlDictServerSync writes only attributes).</summary>
		public void ReadXml(XmlReader reader)
		{
			bool empty = reader.IsEmptyElement;
			reader.ReadStartElement();
			if (empty)
			{
				return;
			}
			while (reader.MoveToContent() == XmlNodeType.Element)
			{
				XmlDictServerSync entry = new XmlDictServerSync();
				entry.ReadXml(reader);
				Entries.Add(entry);
			}
			reader.ReadEndElement();
		}

		public void WriteXml(XmlWriter writer)
		{
			foreach (XmlDictServerSync entry in Entries)
			{
				writer.WriteStartElement("Entry");
				entry.WriteXml(writer);
				writer.WriteEndElement();
			}
		}

		public XmlDictServerSync Get(string id)
		{
			return Entries.FirstOrDefault(e => e.Id == id);
		}

		public XmlDictServerSync Add(string id, string nickname, Dictionary<string, XmlDictServerSync.MergePolicy> policies)
		{
			XmlDictServerSync entry = new XmlDictServerSync(id, nickname, policies);
			Entries.Add(entry);
			return entry;
		}

		public bool HasLocalChanges()
		{
			return Entries.Any(e => e.HasLocalChanges);
		}

		public string ToServerString()
		{
			return string.Join(";", Entries.Where(e => !e.IsEmpty).Select(e => e.Id + "=" + e.GetMerged().ToString()).ToArray());
		}

		public void OnSendSuccess()
		{
			foreach (XmlDictServerSync entry in Entries)
			{
				entry.OnSendSuccess();
			}
		}

		public void OnRenamed(string nickname)
		{
			foreach (XmlDictServerSync entry in Entries)
			{
				entry.OnRenamed(nickname);
			}
		}

		/// <summary>Takes the server's values as the synced state of each dictionary it names.</summary>
		public void FromServerString(string text, string nickname)
		{
			foreach (string part in (text ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
			{
				int split = part.IndexOf('=');
				if (split <= 0)
				{
					continue;
				}
				string id = part.Substring(0, split);
				XmlDictServerSync entry = Get(id) ?? Add(id, nickname, null);
				entry.SetFromServer(XmlDictionary<int>.Deserialize(part.Substring(split + 1), nickname) ?? new XmlDictionary<int>(nickname));
			}
		}
	}
}
