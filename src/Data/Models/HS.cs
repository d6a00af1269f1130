using System.Collections.Generic;
using Game2;
using i;
using Magic.Game.Common.User;

namespace Data.Models
{
	/// <summary>
	/// "fbranking": the ranking among Facebook friends (socialids, comma separated, the player's own
	/// first) for a qualifying (track, weather, game mode) or a tournament. Result 0 = the ranking
	/// records (as TournamentInfoRequest reads them).
	/// </summary>
	public class HS : INetworkRequest
	{
		public List<TournamentInfoRequest.RankingEntry> rankingList = new List<TournamentInfoRequest.RankingEntry>();

		public HS(int trackId, int weather, GameMode gameMode, List<string> socialIds) : base(null, "fbranking")
		{
			this.AddParameter("trackid", trackId);
			this.AddParameter("weather", weather);
			this.AddParameter("gamemode", (int)gameMode);
			this.AddParameter("socialids", string.Join(",", socialIds));
		}

		public HS(int tournamentId, List<string> socialIds) : base(null, "fbranking")
		{
			this.AddParameter("tournamentid", tournamentId);
			this.AddParameter("socialids", string.Join(",", socialIds));
		}

		public bool Error()
		{
			return this.HasError();
		}

		public override bool ReadResponse()
		{
			if (this.HasError())
			{
				return false;
			}
			this.rankingList = TournamentInfoRequest.ReadRanking(this, 0);
			return true;
		}
	}
}
