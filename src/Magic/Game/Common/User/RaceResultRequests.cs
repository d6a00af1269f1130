using System.Collections.Generic;
using Api.Requests;
using Game2;
using i;

namespace Magic.Game.Common.User
{
	/// <summary>
	/// "sendresult": submits a finished race (credit, serialized race, final time). Results:
	/// 0 = a bonus code, 1 = the best-time message, 2 = the ids of the tournaments the race
	/// qualified for, 3 = their messages, 4 = the status list (2 to 4 are RecordReader lists).
	/// </summary>
	public class TournamentUserResultsData : INetworkRequest
	{
		public string BonusCode;

		public string BestTimeMessage;

		public List<int> QualifiedTournaments = new List<int>();

		public List<string> QualifiedMessages = new List<string>();

		public List<int> StatusList = new List<int>();

		public TournamentUserResultsData(global::State state, RaceResult result) : this(state, result, "sendresult")
		{
		}

		protected TournamentUserResultsData(global::State state, RaceResult result, string command) : base(state, command)
		{
			this.AddParameter("credit", result.Credit);
			this.AddParameter("race", result.Copy);
			this.AddParameter("time", result.AlpineBooster);
		}

		public override bool ReadResponse()
		{
			if (this.HasError())
			{
				return false;
			}
			this.ReadResult(0, out this.BonusCode);
			this.ReadResult(1, out this.BestTimeMessage);
			this.QualifiedTournaments = TournamentUserResultsData.ReadInts(this, 2);
			this.QualifiedMessages = TournamentUserResultsData.ReadStrings(this, 3);
			this.StatusList = TournamentUserResultsData.ReadInts(this, 4);
			return true;
		}

		private static List<string> ReadStrings(INetworkRequest request, int index)
		{
			List<string> list = new List<string>();
			string text;
			request.ReadResult(index, out text);
			RecordReader reader = new RecordReader(ref text);
			while (reader.MoveNext())
			{
				list.Add(reader.ReadString());
			}
			return list;
		}

		private static List<int> ReadInts(INetworkRequest request, int index)
		{
			List<int> list = new List<int>();
			string text;
			request.ReadResult(index, out text);
			RecordReader reader = new RecordReader(ref text);
			while (reader.MoveNext())
			{
				list.Add(reader.ReadInt());
			}
			return list;
		}

		/// <summary>What a finished race submits.</summary>
		public class RaceResult
		{
			public int Credit;

			/// <summary>The serialized race.</summary>
			public string Copy;

			/// <summary>The final time in milliseconds (plus any event bonus).</summary>
			public int AlpineBooster;
		}
	}

	/// <summary>"sendprivateresult": submits a private tournament race; answers as "sendresult".</summary>
	public class TournamentCheckOnlineData : TournamentUserResultsData
	{
		public TournamentCheckOnlineData(global::State state, TournamentUserResultsData.RaceResult result, int tournamentId) : base(state, result, "sendprivateresult")
		{
			this.AddParameter("tournamentid", tournamentId);
		}
	}

	/// <summary>
	/// "credits": the credit of the next race (result 0) and the booster (result 1) for a qualifying
	/// (track, weather, game mode) or a tournament.
	/// </summary>
	public class QualifyingCreditsData : INetworkRequest
	{
		public int Credit;

		public float AlpineBooster;

		public QualifyingCreditsData(global::State state, int trackId, int weather, GameMode gameMode) : base(state, "credits")
		{
			this.AddParameter("trackid", trackId);
			this.AddParameter("weather", weather);
			this.AddParameter("gamemode", (int)gameMode);
		}

		public QualifyingCreditsData(global::State state, int tournamentId, bool privateTournament) : base(state, "credits")
		{
			this.AddParameter("tournamentid", tournamentId);
			this.AddParameter("private", privateTournament);
		}

		public override bool ReadResponse()
		{
			if (this.HasError())
			{
				return false;
			}
			this.ReadResult(0, out this.Credit);
			string booster;
			this.ReadResult(1, out booster);
			float.TryParse(booster, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out this.AlpineBooster);
			return true;
		}
	}

	/// <summary>"ghostrange" for the race screen: GhostRangeRequest under the names the race screen reads.</summary>
	public class ReplayGroupData : Api.Requests.GhostRangeRequest
	{
		public ReplayGroupData(global::State state, int trackId, int weather, int high, int low, int count, GameMode gameMode) : base(state, trackId, weather, high, low, count, gameMode)
		{
		}

		public ReplayGroupData(global::State state, int tournamentId, bool privateTournament, int high, int low, int count) : base(state, tournamentId, privateTournament, high, low, count)
		{
		}

		public TournamentInfoRequest.RankingEntry CurrentPlayers
		{
			get { return this.mPlayerRanking; }
		}

		public List<GhostRequest.GhostData> Ghosts
		{
			get { return this.mReplayData; }
		}
	}

	/// <summary>"privateranking": the ranking of a private tournament (result 0, ranking records).</summary>
	public class RaceResultGroupData : INetworkRequest
	{
		public List<TournamentInfoRequest.RankingEntry> Ranking = new List<TournamentInfoRequest.RankingEntry>();

		public RaceResultGroupData(global::State state, int tournamentId, int count) : base(state, "privateranking")
		{
			this.AddParameter("tournamentid", tournamentId);
			this.AddParameter("count", count);
		}

		public override bool ReadResponse()
		{
			if (this.HasError())
			{
				return false;
			}
			this.Ranking = TournamentInfoRequest.ReadRanking(this, 0);
			return true;
		}
	}

	/// <summary>A message the server pushes to a multiplayer race.</summary>
	public class ServerMessage
	{
	}
}
