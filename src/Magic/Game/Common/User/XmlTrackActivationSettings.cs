/*
 * Defines the user configuration that both XmlSerializer and protobuf-net store, together with the
 * track calendar and achievement config that the server sends in encoded form. Server data arrives
 * as comma-separated base64 blocks. The containers run each block through RsaVerifier, keep the
 * bytes after a zero byte, and join the results as UTF-8 text; for the calendar, that text is then
 * parsed into XmlTrackActivator. Decoded results are cached in private fields on first use, and
 * only the encoded string is serialized. An accepted update marks UserConfigManager dirty, and a
 * calendar update also dispatches RaceCalendarChangedEvent with the old and new calendars.
 */
#pragma warning disable 1591
using BuildConfiguration;
using Client;
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;

[ProtoContract]
public class XmlTrackActivatorEntry
{
	/// <summary>
	/// ProtoMember numbers are the protobuf wire tags, so renumbering them breaks reading data that
	/// was already stored or received.
	/// </summary>
	[ProtoMember(1)]
	public bool Enabled;
	[ProtoMember(2)]
	public long EndTime;
	[ProtoMember(3)]
	public int Id;
	[ProtoMember(4)]
	public bool IsQualifier;
	[ProtoMember(5)]
	public int QualificationThreshold;
	[ProtoMember(6)]
	public int RaceClass;
	[ProtoMember(7)]
	public long StartTime;
	[ProtoMember(8)]
	public int TrackId;
	[ProtoMember(9)]
	public int WeatherId;

	/// <summary>
	/// The epoch has an unspecified DateTimeKind, and ToLocalTime treats such a value as UTC, so
	/// the Local* properties shift it into the device time zone. The field is private, so neither
	/// serializer stores it.
	/// </summary>
	private DateTime _epochUtc = new DateTime (1970, 1, 1, 0, 0, 0, 0);

	public string Track => TrackName;

	public string TrackName {
		get { return State.Get<GameArgumentsBase> ().GetTrackNameById (this.TrackId); }
	}

	public bool IsEnabled {
		get { 
			// The dev-mode toggle forces every entry on, whatever the server sent.
			return Logger.DevMode(RuntimeFlags.FeatureToggles.DevModeEnableAllTracks) ? true : Enabled; 
		}
	}

	[XmlIgnore]
	public DateTime LocalEndDate {
		// Example: an EndTime of 86400000 gives one day after the epoch in UTC, which is then
		// converted to local time.
		get { return _epochUtc.AddMilliseconds (EndTime).ToLocalTime (); }
	}

	[XmlIgnore]
	public DateTime StartDateUtc {
		get { return _epochUtc.AddMilliseconds (StartTime); }
	}

	[XmlIgnore]
	public DateTime EndDateUtc {
		get { return _epochUtc.AddMilliseconds (EndTime); }
	}

	[XmlIgnore]
	public DateTime LocalStartDate {
		get { return _epochUtc.AddMilliseconds (StartTime).ToLocalTime (); }
	}
}

[ProtoContract]
public class XmlTrackActivator
{
	[ProtoMember(1), XmlArray]
	public XmlTrackActivatorEntry[] Tracks;
}
namespace Magic.Game.Common.User
{
	[ProtoContract]
	public class XmlTrackActivatorContainer
	{
		private XmlTrackActivator mXml;

		/// <summary>
		/// Key values passed to RsaVerifier in Decode, parsed from base-10 strings.
		/// </summary>
		private RsaKeyValue mExp = new RsaKeyValue ("65537",10);
		private RsaKeyValue mMod = new RsaKeyValue ("111451145325065176002167808619958113478270398562863291395920450393914062574861989214661207993183798943401465389840296442395537813159957979188572133245650050730762175485197631830982696584111579142997164026637509674865526477750495976447411698423184561415746996458839837414178223829626770687448218290967783866283", 10);

		/// <summary>
		/// This is the serialized form. The decoded calendar is never stored and is only rebuilt
		/// from this string.
		/// </summary>
		[ProtoMember(1), XmlAttribute]
		public string Encoded;

		public class RaceCalendarChangedEvent
		{
			public XmlTrackActivator OldCalendar;
			public XmlTrackActivator NewCalendar;
		}

		/// <summary> Indicates if the container holds decoded xml data </summary>
		public bool HasXml
		{
			get {
				// True only after a decode has produced a calendar; a failed update leaves it
				// false.
				return (mXml != null);
			}
		}

		/// <summary> Decodes and returns the internal xml track calendar </summary>
		/// <returns> Returns the internal xml track calender/xml dictionary </returns>
		public XmlTrackActivator GetDecoded()
		{
			// Decoding is lazy. A null result is not cached, so each call retries until a decode
			// succeeds.
			if(mXml == null)
			{
				mXml = this.Decode();
			} 
			return mXml;
		}

		/// <summary> Updates the xml if the incoming xml is different from the persisted one </summary>
		public bool UpdateXml(string encodedNew)
		{
			// Empty input and an unchanged string are ignored, so the event fires once for each
			// distinct calendar string.
			if (!String.IsNullOrEmpty (encodedNew) && Encoded != encodedNew)
			{
				Logger.Log(LogCat.TRACK_ACTIVATION, "received new trackActivation from server, decoding");

				// Held for the event; it is null if no calendar was decoded before.
				XmlTrackActivator oldcalendar = mXml;
				// On failure mXml becomes null while Encoded keeps the old string, so a later
				// GetDecoded decodes that old string again.
				mXml = Decode (encodedNew);
				if (mXml != null)
				{
					Encoded = encodedNew;
					// Marks the config for saving so the new Encoded string persists.
					State.Get<UserConfigManager>().Dirty();

					ControlNode.DispatchEvent (new RaceCalendarChangedEvent () {
						OldCalendar = oldcalendar,
						NewCalendar = mXml
					});

					return true;
				}
					
			}
			return false;
		}

		private XmlTrackActivator Decode(string encoded = null)
		{
			// When the local-XML toggle is on, the bundled file is used instead of any encoded
			// input, even inside UpdateXml, which still stores the server string. If the file is
			// unreadable, decoding falls through to the encoded path.
			if (Logger.DevMode (RuntimeFlags.FeatureToggles.DevModeUseLocalTrackActivationXml)) {
				ResourcesContentSource source = new ResourcesContentSource ("Assets/Resources/activetracks.xml", true);
				var str = source.GetText ();
				if (!String.IsNullOrEmpty (str)) {
					Logger.Log (LogCat.TRACK_ACTIVATION, "using local activetracks");
					return (XmlTrackActivator)XmlTools.LoadXmlFromString (str, null, true);
				}
				Logger.Log (LogCat.TRACK_ACTIVATION, "could not read local activetracks");

			} else
				Logger.Log (LogCat.TRACK_ACTIVATION, "using encoded activetracks from server/profile");

			if (String.IsNullOrEmpty (encoded))
				encoded = Encoded;
			if (String.IsNullOrEmpty (encoded)) return new XmlTrackActivator { Tracks = new XmlTrackActivatorEntry[0] }; // no calendar stored yet: an empty one
			
			// Each block must be exactly Size() bytes, and its output goes into a buffer one byte
			// larger than OutSize().
			RsaVerifier encr = new RsaVerifier (mExp, mMod, false);
			var strOut = String.Empty;
			var xmlcodes = encoded.Split(',');
			foreach (var b64 in xmlcodes) {
				byte[] un64 = null;
				try {
					un64 = Convert.FromBase64String (b64);
				} catch (Exception) {
					Logger.Error ("decode error 1");
					return null;
				}

				if (un64 == null || un64.Length != encr.Size ()) {
					Logger.Error ("decode error 2");
					return null;
				}
				byte[] outbuf = new byte[(encr.OutSize () + 1)];
				encr.Decrypt (un64, 0, outbuf, 0);
				byte [] xml = null;
				var ind = 0;
				// The payload is everything after a zero byte: a zero at index i-1 allocates a
				// buffer for indexes i through Length-2. Example: with Length 129 and a zero at
				// index 10, the buffer gets 129-1-11 = 117 bytes, covering indexes 11 to 127. A
				// later zero allocates a new buffer without resetting ind, and the bound check
				// returns null once ind reaches the new length.
				for (int i = 0; i < (outbuf.Length - 1); i++) {
					if (i > 0 && outbuf [i - 1] == 0)
						xml = new byte[outbuf.Length - 1 - i];
					if (xml != null) {
						if (ind >= xml.Length || i >= outbuf.Length) {
							Logger.Error ("decode error 3");
							return null;
						}
						xml [ind++] = outbuf [i];
					}
				}
				// A block without the zero separator holds no payload: malformed as well.
				if (xml == null) {
					Logger.Error ("decode error 3");
					return null;
				}
				string outstr = System.Text.Encoding.UTF8.GetString (xml);

				// Blocks are joined in order before parsing, so one XML document may span several
				// blocks.
				strOut += outstr;
			}
			return (XmlTrackActivator)XmlTools.LoadXmlFromString (strOut, null, true);

          }
   }

	[XmlType("SgPair")]
	[ProtoContract]
	public class SoundGroupPair
	{
		[ProtoMember(1), XmlAttribute]
		public string Id;
		[ProtoMember(2), XmlAttribute]
		public float Value;
	}

   [XmlType("UiHints"), ProtoContract]
	public class UiHintPair
	{
		[ProtoMember(1), XmlAttribute]
		public int Level = 0;
		[ProtoMember(2)]
		public List<string> SeenHints = new List<string>();
		[ProtoMember(3), XmlAttribute]
		public string State = null;    
	}

	[XmlType("TrackingEntry"), ProtoContract]
	public class TrackingEntry
	{
		[ProtoMember(1), XmlAttribute]
		public string Id = null;
		[ProtoMember(2), XmlAttribute]
		public int Value = 0;
	}

	[XmlType("ScheduledNotification"), ProtoContract]
	public class ScheduledNotification
	{
		[ProtoMember(1), XmlAttribute]
		public string Id;

		[ProtoMember(2), XmlAttribute]
		public int RequestCode;

		[ProtoMember(3), XmlAttribute]
		public string Translations;

		/// <summary>
		/// These caches are private, so neither serializer stores them. After deserialization, the
		/// first GetTranslations call rebuilds them from Translations.
		/// </summary>
		private bool mInitialized = false;
		private string mTicker;
		private string mTitle;
		private string mMessage;

		public ScheduledNotification()
		{
		}

		public ScheduledNotification(string id, int requestCode, string ticker, string title, string msg)
		{
			Id = id;
			RequestCode = requestCode;
			SetTranslations (ticker,title,msg);
		}

		/// <summary>
		/// Returns the cached three strings when they are set, and otherwise decodes Translations.
		/// A part that contains ';' splits into extra items: ('a;x','b','c') reads back as ticker
		/// 'a', title 'x' and message 'b', and the returned list has four items.
		/// </summary>
		public List<string> GetTranslations()
		{
			if (mInitialized)
				return new List<string>(){mTicker,mTitle,mMessage};


			byte[] null64 = Convert.FromBase64String (Translations);
			string outstr = System.Text.Encoding.UTF8.GetString (null64);
			var trans = outstr.Split (';');

			mTicker = trans [0];
			mTitle = trans [1];
			mMessage = trans [2];

			mInitialized = true;

			return trans.ToList();
		}

		public void SetTranslations(string ticker, string title, string msg)
		{
			mTicker = ticker;
			mTitle = title;
			mMessage = msg;
			mInitialized = true;

			// Example: ('t','h','m') is stored as the base64 of the UTF-8 bytes of 't;h;m'.
			var transIn = mTicker+";"+mTitle+";"+mMessage;
			Translations = Convert.ToBase64String (System.Text.Encoding.UTF8.GetBytes (transIn));
		}
	}

    [XmlType("UserConfig"), ProtoContract]
	public class XmlUserConfig : XmlSection
	{
		/// <summary>
		/// The tags are not in field order. They are wire identifiers, so each must stay unique and
		/// unchanged.
		/// </summary>
		[ProtoMember(1), XmlAttribute]
		public bool Fullscreen;

		[ProtoMember(2), XmlAttribute]
		public GameMode GameMode = GameMode.DEFAULT;

		[ProtoMember(3), XmlAttribute]
		public string Language;

		[ProtoMember(4)]
		public List<string> ProfileStats = new List<string>();

		[ProtoMember(16), XmlAttribute]
		public bool PushMessageTokenValid = false;

		[ProtoMember(5), XmlAttribute]
		public int RaceType;

		[ProtoMember(6), XmlAttribute]
		public int ResX;

		[ProtoMember(7), XmlAttribute]
		public int ResY;

		/// <summary>
		/// Stays null until it is read through TrackActivation, which falls back to the edition's
		/// container.
		/// </summary>
		[ProtoMember(8)]
	   public XmlTrackActivatorContainer ServerTrackActivation = null;

		[ProtoMember(19)]
		public XmlAchievementConfig ServerAchConfig = null;

		[ProtoMember(14), XmlAttribute]
		public bool InstallationDeviceRegistered = false;

		[ProtoMember(9), XmlAttribute]
		public bool ShowSocialLogin;

		[ProtoMember(10), XmlAttribute]
		public int TournamentId;

		[ProtoMember(11), XmlAttribute]
		public string TrackName;

		[ProtoMember(13), XmlAttribute]
		public int Weather;

		[ProtoMember(15), XmlAttribute]
		public bool PushMessagesEnabled = true;

		[ProtoMember(17), XmlAttribute]
		public string PushMessageToken = string.Empty;

		/// <summary>
		/// This field has no ProtoMember, so protobuf-net leaves it out and only the XML form
		/// carries it.
		/// </summary>
		public List<SoundGroupPair> SoundVolumes = new List<SoundGroupPair>();

		[ProtoMember(18)]
		public List<TrackingEntry> Tracking = new List<TrackingEntry>();

		[ProtoMember(12)]
		public List<UiHintPair> UiHints = new List<UiHintPair>();

		/// <summary>
		/// This property has no ProtoMember either, so protobuf-net does not store the scheduled
		/// notifications.
		/// </summary>
		public List<ScheduledNotification> ScheduledNotifications { get { return mScheduledNotifications; } }

		private List<ScheduledNotification> mScheduledNotifications = new List<ScheduledNotification>();

		public XmlTrackActivatorContainer TrackActivation
		{
			get
			{
				if (ServerTrackActivation == null)
				{
					// Stores the edition's container in the field, so from then on that container
					// is serialized with the user config and updated through UpdateXml.
					ServerTrackActivation = State.Get<GameArgumentsBase>().Edition.TrackActivation;
				}
				return ServerTrackActivation;
			}
		}
		public XmlAchievementConfig AchievementConfig
		{
			get
			{
				if (ServerAchConfig == null)
				{
					ServerAchConfig = State.Get<GameArgumentsBase>().Edition.AchievementConfig;
				}
				return ServerAchConfig;
			}
		}

		/// <summary>
		/// Returns true only the first time a key is recorded, adding an entry with Value 1. Later
		/// calls return false and leave the list unchanged. Ids are compared with string Equals,
		/// which is ordinal.
		/// </summary>
		public bool TrackEventOnce(String eventKey)
		{
            TrackingEntry tEntry = Tracking.Find(p => p.Id.Equals(eventKey));
            if(tEntry != null)
                return false; 

            tEntry = new TrackingEntry();
            tEntry.Id = eventKey;
            tEntry.Value = 1;
            Tracking.Add(tEntry);
            return true;
		}

		public bool HasTrackedEvent(String eventKey)
		{
			var tEntry = Tracking.Find (p => p.Id.Equals (eventKey));
			return (tEntry != null);
		}
	}

	[ProtoContract]
	public class XmlAchievementConfig
	{
		/// <summary>
		/// Decoded text cache; it stays null until GetDecoded or a successful UpdateData fills it.
		/// </summary>
		private string mConfig;

		[ProtoMember(1), XmlAttribute]
		public string Encoded;

		private RsaKeyValue mExp = new RsaKeyValue ("65537", 10);
		private RsaKeyValue mMod = new RsaKeyValue ("111451145325065176002167808619958113478270398562863291395920450393914062574861989214661207993183798943401465389840296442395537813159957979188572133245650050730762175485197631830982696584111579142997164026637509674865526477750495976447411698423184561415746996458839837414178223829626770687448218290967783866283", 10);

		public bool HasData {
			// False until a decode has run, even if Encoded already holds data.
			get { return !string.IsNullOrEmpty(mConfig); }
		}

		/// <summary> Decodes and returns the internal achievement config </summary>
		/// <returns> Returns the internal achievement config </returns>
		public string GetDecoded()
		{
			// Decoding is lazy, and a null result is not cached, so each call retries.
			if(mConfig == null)
			{
				mConfig = this.Decode();
			}
			return mConfig;
		}

		/// <summary> Updates the data if the incoming data is different from the persisted one </summary>
		public bool UpdateData(string encodedNew)
		{
			if (!String.IsNullOrEmpty (encodedNew) && Encoded != encodedNew)
			{
				Logger.Log(LogCat.TRACK_ACTIVATION, "received new trackActivation from server, decoding");
				// The cache takes the result first, so a failed decode clears it while Encoded
				// stays unchanged. No event is raised here.
				mConfig = Decode (encodedNew);
				if (mConfig != null)
				{
					Encoded = encodedNew;
					State.Get<UserConfigManager>().Dirty();
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Uses the same block scheme as the track calendar decoder, but with no local-file toggle
		/// and no XML parsing: the joined UTF-8 text is returned as it is.
		/// </summary>
		private string Decode(string encoded = null)
		{
			if (String.IsNullOrEmpty (encoded))
				encoded = Encoded;
			if (String.IsNullOrEmpty (encoded)) return String.Empty; // no config stored yet: an empty one
			
			RsaVerifier encr = new RsaVerifier (mExp, mMod, false);
			var strOut = String.Empty;
			var xmlcodes = encoded.Split(',');
			foreach (var b64 in xmlcodes) {
				byte[] un64 = null;
				try {
					un64 = Convert.FromBase64String (b64);
				} catch (Exception) {
					Logger.Error ("decode error 1");
					return null;
				}

				if (un64 == null || un64.Length != encr.Size ()) {
					Logger.Error ("decode error 2");
					return null;
				}
				byte[] outbuf = new byte[(encr.OutSize () + 1)];
				encr.Decrypt (un64, 0, outbuf, 0);
				byte [] xml = null;
				var ind = 0;
				for (int i = 0; i < (outbuf.Length - 1); i++) {
					if (i > 0 && outbuf [i - 1] == 0)
						xml = new byte[outbuf.Length - 1 - i];
					if (xml != null) {
						if (ind >= xml.Length || i >= outbuf.Length) {
							Logger.Error ("decode error 3");
							return null;
						}
						xml [ind++] = outbuf [i];
					}
				}
				string outstr = System.Text.Encoding.UTF8.GetString (xml);

				strOut += outstr;
			}
			return strOut;
		}
	}
}
#pragma warning restore 1591
