using System.Collections.Generic;
using Game2;
using i;
using Magic.Game.Common.User;

namespace Api.Requests
{
	/// <summary>
	/// "ghostrange": up to count ghosts ranked between high and low, for a qualifying (track,
	/// weather, game mode) or a tournament. Results: 0 = the player's ranking record, then each ghost
	/// as two results (its ranking record, its replay stream).
	/// </summary>
	public class GhostRangeRequest : INetworkRequest
	{
		public TournamentInfoRequest.RankingEntry mPlayerRanking;

		public List<GhostRequest.GhostData> mReplayData = new List<GhostRequest.GhostData>();

		public GhostRangeRequest(State state, int trackId, int weather, int high, int low, int count, GameMode gameMode) : base(state, "ghostrange")
		{
			this.AddParameter("trackid", trackId);
			this.AddParameter("weather", weather);
			this.AddParameter("high", high);
			this.AddParameter("low", low);
			this.AddParameter("count", count);
			this.AddParameter("gamemode", (int)gameMode);
		}

		public GhostRangeRequest(State state, int tournamentId, bool privateTournament, int high, int low, int count) : base(state, "ghostrange")
		{
			this.AddParameter("tournamentid", tournamentId);
			this.AddParameter("private", privateTournament);
			this.AddParameter("high", high);
			this.AddParameter("low", low);
			this.AddParameter("count", count);
		}

		public override bool ReadResponse()
		{
			this.mReplayData = GhostRangeRequest.ReadGhosts(this, out this.mPlayerRanking);
			return !this.HasError();
		}

		/// <summary>The player's entry (result 0) and the ghosts after it.</summary>
		public static List<GhostRequest.GhostData> ReadGhosts(INetworkRequest request, out TournamentInfoRequest.RankingEntry player)
		{
			List<GhostRequest.GhostData> ghosts = new List<GhostRequest.GhostData>();
			player = null;
			if (request.HasError())
			{
				return ghosts;
			}
			player = GhostRequest.ReadEntry(request, 0);
			for (int index = 1; index < request.ResultCount(); index += 2)
			{
				GhostRequest.GhostData ghost = GhostRequest.ReadGhost(request, index);
				if (ghost != null)
				{
					ghosts.Add(ghost);
				}
			}
			return ghosts;
		}
	}
}
