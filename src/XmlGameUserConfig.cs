/*
 * Holds the game's per-user settings, serialized with protobuf-net, plus nested records for rating
 * and sale prompts. Sale data lives as a Base64 string in SaleString, which is what gets
 * persisted. The Sales property decodes that string lazily through ConfigSales and writes it back
 * on every assignment. SelectedTrack reads the SelectedTracks dictionary, using the current
 * GameType name as the key.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Xml.Serialization;
using Client;
using Game2;
using Magic.Game.Common.User;
using ProtoBuf;

[ProtoContract(Name = "d")]
[XmlType("GameUserConfig")]
public class XmlGameUserConfig : XmlUserConfig
{
	[ProtoContract]
	public class ConfigSaleData
	{
		[ProtoMember(1)]
		public string ArticleId;

		[ProtoMember(2)]
		public long Start;
	}

	[ProtoContract]
	public class ConfigSales
	{
		[ProtoMember(1)]
		public List<ConfigSaleData> Data = new List<ConfigSaleData>();

		/// <summary>
		/// Shared by Serialize and Deserialize; both must use the same cipher, or stored strings
		/// stop decoding.
		/// </summary>
		private static readonly ByteCipher Key = new ByteCipher(new byte[24]);

		/// <summary>
		/// Reverses Serialize: Base64 decode, then Key.Decrypt, then protobuf-net. Null or empty
		/// input gives an empty ConfigSales; any failure is logged and yields null, so callers must
		/// handle null.
		/// </summary>
		public static ConfigSales Deserialize(string base64Encoded)
		{
			if (string.IsNullOrEmpty(base64Encoded))
			{
				return new ConfigSales();
			}
			try
			{
				byte[] buffer = Convert.FromBase64String(base64Encoded);
				byte[] buffer2 = Key.Decrypt(buffer, 0);
				MemoryStream memoryStream = new MemoryStream(buffer2);
				return Serializer.Deserialize<ConfigSales>(memoryStream);
			}
			catch (Exception ex)
			{
				Logger.Error(string.Format("ConfigSales.Deserialize<{0}>: deserialization failed:", typeof(ConfigSales).Name), ex, null);
				if (ex.InnerException != null)
				{
					Logger.Error("InnerException:\n" + ex.InnerException.Message, null);
				}
				return null;
			}
		}

		/// <summary>
		/// Writes protobuf bytes, passes them through Key.Encrypt and Base64-encodes the result,
		/// giving text that can be stored in SaleString.
		/// </summary>
		public string Serialize()
		{
			using (MemoryStream memoryStream = new MemoryStream())
			{
				Serializer.Serialize(memoryStream, this);
				byte[] buffer = memoryStream.ToArray();
				byte[] buffer2 = Key.Encrypt(buffer, 0);
				return Convert.ToBase64String(buffer2);
			}
		}
	}

	[ProtoContract]
	public class RatingDialog
	{
		[ProtoMember(1)]
		public int AppStarts;

		[ProtoMember(2)]
		public int BestTimes;

		[ProtoMember(3)]
		public bool Enabled = true;

		[ProtoMember(4)]
		public int Later;

		[ProtoMember(5)]
		public long TimestampTicks;
	}

	[ProtoContract]
	public class PromptSaleApp
	{
		[ProtoMember(1)]
		public int AppStarts;

		[ProtoMember(2)]
		public int Later;
	}

	[ProtoMember(1)]
	public bool AcceptedLicense;
	[ProtoMember(2)]
	public string Edition;
	[ProtoMember(3)]
	public bool FirstPerson;
	[ProtoMember(20)]
	public string FriendDuelNick;
	[ProtoMember(31)]
	public StateGameMenuModeSelection.GameType GameType;
	[ProtoMember(4)]
	public string GhostMode;
	[ProtoMember(5)]
	public string GhostParam;
	[ProtoMember(30)]
	public bool GraphicsFx;
	[ProtoMember(7)]
	public string LastLoadingHint;
	[ProtoMember(8)]
	public bool LocationChosen;
	[ProtoMember(9)]
	public int MainMenuVisits;
	[ProtoMember(16)]
	public bool MultiGhost;
	[ProtoMember(17)]
	public bool MultiModeManual;
	[ProtoMember(23)]
	public StateGamePt.PtMode PtCreateSelectedMode;
	[ProtoMember(21)]
	public DateTime PtCreateStartTime;
	[ProtoMember(32)]
	public bool RacingLinesVisible;
	[ProtoMember(33)]
	public string SaleString;
	[ProtoMember(11)]
	public bool ShowControlHint;
	[ProtoMember(12)]
	public bool ShowGhost;
	[ProtoMember(18)]
	public string TrainingGhostNick;
	[ProtoMember(15)]
	public bool Vibration;
	[ProtoMember(28)]
	public bool CamJitter = true;
	private ConfigSales _sales;
	[ProtoMember(19)]
	public List<XmlReplayGhost> MultiGhosts = new List<XmlReplayGhost>();
	[ProtoMember(22)]
	public int PtCreateSelectedTrackId = -1;
	[ProtoMember(27)]
	public Weather PtCreateSelectedWeather = Magic.Game.Common.User.Weather.SUN;
	[ProtoMember(24)]
	public CreatePrivateTournamentRequest.Duration PtCreateSeletedDuration = CreatePrivateTournamentRequest.Duration.Minutes15;
	[ProtoMember(13)]
	public RatingDialog RateDialog = new RatingDialog();
	[ProtoMember(37)]
	public PromptSaleApp PromptSale = new PromptSaleApp();
	[ProtoMember(35)]
	public XmlDictionary<int> TrackWeather = new XmlDictionary<int>();
	[ProtoMember(36)]
	public XmlDictionary<string> SelectedTracks = new XmlDictionary<string>();
	[ProtoMember(6)]
	public List<string> LastActivatedTracks = new List<string>();
	[ProtoMember(10)]
	public List<string> SeenLoadingHints = new List<string>();
	[ProtoMember(14)]
	public List<XmlGameOfflineProfile.GhostDataPair> TrainerGhosts = new List<XmlGameOfflineProfile.GhostDataPair>();

	/// <summary>
	/// The key is GameType's enum member name as ToString returns it; returns an empty string when
	/// no entry exists for that type.
	/// </summary>
	public string SelectedTrack
	{
		get
		{
			if (SelectedTracks.TryGetValue(GameType.ToString(), out var val))
			{
				return val;
			}
			return string.Empty;
		}
	}

	/// <summary>
	/// Not serialized itself. The getter deserializes SaleString once and caches the result. If
	/// decoding fails, the cache stays null, so every later get retries and returns null again. The
	/// setter needs a non-null value and rewrites SaleString immediately.
	/// </summary>
	[XmlIgnore]
	public ConfigSales Sales
	{
		get
		{
			if (_sales == null)
			{
				_sales = ConfigSales.Deserialize(SaleString);
			}
			return _sales;
		}
		set
		{
			_sales = value;
			SaleString = _sales.Serialize();
		}
	}
}
