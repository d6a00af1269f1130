using System;
using System.Collections.Generic;
using i;
using UnityEngine;

namespace Game2
{
	/// <summary>"getcountry": the player's country code (result 0).</summary>
	public class gq : INetworkRequest
	{
		public string Country;

		public gq(State state) : base(state, "getcountry")
		{
		}

		public string arF
		{
			get { return this.Country; }
		}

		public override bool ReadResponse()
		{
			if (this.HasError())
			{
				return false;
			}
			this.ReadResult(0, out this.Country);
			return true;
		}
	}

	/// <summary>"getplayersbyfbid": the nicknames of the players signed in with a Facebook id (every result).</summary>
	public class gy : INetworkRequest
	{
		public List<string> Nicks = new List<string>();

		public gy(State state, string facebookId) : base(state, "getplayersbyfbid")
		{
			this.AddParameter("fbid", facebookId);
		}

		public List<string> aSk
		{
			get { return this.Nicks; }
		}

		public override bool ReadResponse()
		{
			this.Nicks = new List<string>();
			if (this.HasError())
			{
				return false;
			}
			for (int index = 0; index < this.ResultCount(); index++)
			{
				string nick;
				this.ReadResult(index, out nick);
				this.Nicks.Add(nick);
			}
			return true;
		}
	}

	/// <summary>
	/// "getcompetitioncalendar": the server time (result 0, Unix milliseconds UTC) and the signed
	/// track calendar of an edition (result 1, blocks as XmlTrackActivationSettings reads them).
	/// </summary>
	public class CommandGetCompetitionCalendar : INetworkRequest
	{
		public DateTime ServerTime;

		/// <summary>The signed calendar, null if none came.</summary>
		public string Calendar;

		/// <summary>Time.realtimeSinceStartup when the answer came.</summary>
		public float ReceivedAt;

		public CommandGetCompetitionCalendar(State state, string edition) : base(state, "getcompetitioncalendar")
		{
			this.AddParameter("edition", edition);
		}

		public string arE
		{
			get { return this.Calendar; }
		}

		public float are
		{
			get { return this.ReceivedAt; }
		}

		public override bool ReadResponse()
		{
			if (this.HasError())
			{
				return false;
			}
			string millis;
			this.ReadResult(0, out millis);
			long value;
			if (long.TryParse(millis, out value))
			{
				this.ServerTime = DateTimeOffset.FromUnixTimeMilliseconds(value).LocalDateTime;
			}
			this.ReadResult(1, out this.Calendar);
			this.ReceivedAt = Time.realtimeSinceStartup;
			return true;
		}
	}

	/// <summary>"getachievementconfig": the achievement set-up text (result 0).</summary>
	public class CommandGetAchievementConfig : INetworkRequest
	{
		public string Config;

		public CommandGetAchievementConfig() : base(null, "getachievementconfig")
		{
		}

		public string aRZ
		{
			get { return this.Config; }
		}

		public override bool ReadResponse()
		{
			if (this.HasError())
			{
				return false;
			}
			this.ReadResult(0, out this.Config);
			return true;
		}
	}
}
