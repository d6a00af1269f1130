using System.Collections.Generic;
using i;
using Magic.Game.Common.User;

namespace Game2
{
	/// <summary>
	/// "ghost": one ghost to race against, chosen by mode (by name, rank, time, the next better,
	/// the best, the player's own) and its parameter, for a qualifying (track, weather, game mode) or
	/// a tournament. Results: 0 = the player's ranking record, 1 = the ghost's ranking record,
	/// 2 = the ghost's replay stream.
	/// </summary>
	public class GhostRequest : INetworkRequest
	{
		public enum GhostModes
		{
			NEXT,
			BEST,
			NAME,
			OWN,
			RANK,
			TIME
		}

		public TournamentInfoRequest.RankingEntry CurrentPlayer;

		public GhostData Ghost;

		public GhostRequest(State state, GhostModes mode, string parameter, int trackId, int weather, GameMode gameMode) : base(state, "ghost")
		{
			this.AddParameter("mode", mode.ToString());
			this.AddParameter("param", parameter);
			this.AddParameter("trackid", trackId);
			this.AddParameter("weather", weather);
			this.AddParameter("gamemode", (int)gameMode);
		}

		public GhostRequest(State state, GhostModes mode, string parameter, int tournamentId, bool privateTournament) : base(state, "ghost")
		{
			this.AddParameter("mode", mode.ToString());
			this.AddParameter("param", parameter);
			this.AddParameter("tournamentid", tournamentId);
			this.AddParameter("private", privateTournament);
		}

		public TournamentInfoRequest.RankingEntry mPlayerRanking
		{
			get { return this.CurrentPlayer; }
		}

		public GhostData mReplayData
		{
			get { return this.Ghost; }
		}

		public override bool ReadResponse()
		{
			if (this.HasError())
			{
				return false;
			}
			this.CurrentPlayer = GhostRequest.ReadEntry(this, 0);
			// Without a ghost on the server the answer is a ghost without a race, which is not kept.
			this.Ghost = GhostRequest.ReadGhost(this, 1) ?? new GhostData();
			return true;
		}

		public static TournamentInfoRequest.RankingEntry ReadEntry(INetworkRequest request, int index)
		{
			string record;
			request.ReadResult(index, out record);
			return string.IsNullOrEmpty(record) ? null : DuelChallengeRequest.Decode(record);
		}

		/// <summary>The player level a duel answer carries at index (0 when it has none).</summary>
		public static int ReadLevel(INetworkRequest request, int index)
		{
			int level;
			request.ReadResult(index, out level);
			return level;
		}

		/// <summary>A ghost from two results: its ranking record at index, its replay stream after it.</summary>
		public static GhostData ReadGhost(INetworkRequest request, int index)
		{
			TournamentInfoRequest.RankingEntry entry = GhostRequest.ReadEntry(request, index);
			if (entry == null)
			{
				return null;
			}
			GhostData ghost = new GhostData();
			ghost.arj = entry;
			string replay;
			request.ReadResult(index + 1, out replay);
			ghost.RaceData = replay;
			return ghost;
		}

		/// <summary>A ghost: who raced (ranking entry) and the recorded race (replay stream).</summary>
		public class GhostData
		{
			/// <summary>The recorded race, serialized.</summary>
			public string RaceData;

			public TournamentInfoRequest.RankingEntry Ranking;

			/// <summary>Taken from the player's own training run, not from the server.</summary>
			public bool Fallback;

			/// <summary>The duel this ghost belongs to.</summary>
			public string arI;

			// What a public duel race is set up with.
			public string m_Track;

			public int m_GameMode;

			public bool Multiplayer;

			public Data.Models.DuelInfo2.ExpInfo Experience;

			// Other names the code uses for the fields above.
			public string Data { get { return this.RaceData; } set { this.RaceData = value; } }
			public string SerializedRace { get { return this.RaceData; } set { this.RaceData = value; } }
			public string arJ { get { return this.RaceData; } set { this.RaceData = value; } }
			public TournamentInfoRequest.RankingEntry arj { get { return this.Ranking; } set { this.Ranking = value; } }
			public bool ari { get { return this.Fallback; } set { this.Fallback = value; } }
		}
	}
}
