using System;
using System.Globalization;
using i;
using Magic.Game.Common.User;

namespace Data.Models
{
	/// <summary>
	/// "tournament": the tournament running on a track in a game mode, asked for before a tournament
	/// start. Named results: id, status (0 running, 1 not started yet), daypassed (1/0), startdate
	/// (UTC milliseconds since 1970), weather, track (the track id), message (shown when not empty).
	/// </summary>
	public class TournamentRequest : INetworkRequest
	{
		/// <summary>The config race type that is a plain race (training), which has no tournament.</summary>
		public enum RaceType
		{
			RACE = 0
		}

		/// <summary>Where a track's tournament is in its time window.</summary>
		public enum TournamentState
		{
			ISRUNNING,
			NOTSTARTED,
			ISOVER,
			UNKNOWN
		}

		public class TournamentInfo
		{
			public int Id;
			public int Status;
			public bool DayPassed;
			public DateTime StartDate;
			public int Weather;
			public int SourceTrack;
			public string Message;

			/// <summary>Nickname of the profile that asked for it (set by ModeMenu).</summary>
			public string CreatorName;
		}

		public TournamentInfo XmlTourData;

		public TournamentRequest(State state, int trackId, GameMode mode) : base(state, "tournament")
		{
			this.AddParameter("trackid", trackId);
			this.AddParameter("gamemode", (int)mode);
		}

		public override bool ReadResponse()
		{
			this.XmlTourData = null;
			if (this.HasError())
			{
				return false;
			}
			TournamentInfo info = new TournamentInfo();
			string text;
			int dayPassed;
			long startMs;
			this.ReadResult("id", out info.Id);
			this.ReadResult("status", out info.Status);
			this.ReadResult("daypassed", out dayPassed);
			info.DayPassed = dayPassed != 0;
			this.ReadResult("startdate", out text);
			long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out startMs);
			info.StartDate = DateTimeOffset.FromUnixTimeMilliseconds(startMs).LocalDateTime;
			this.ReadResult("weather", out info.Weather);
			this.ReadResult("track", out info.SourceTrack);
			this.ReadResult("message", out info.Message);
			this.XmlTourData = info;
			return true;
		}
	}
}
