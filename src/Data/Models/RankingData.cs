using System.Collections.Generic;
using System.Linq;
using Game2;
using i;

namespace Data.Models
{
	/// <summary>
	/// "duelranking": the public duel ranking, count rows, grouped by kind. Results: 0 = the ranking
	/// records, 1 = the international ranking records (as TournamentInfoRequest reads them; a record's
	/// time field carries the player's duel points).
	/// </summary>
	public class RankingData : INetworkRequest
	{
		public enum RankingKind
		{
			ONLINE,
			Location,
			ItemKind
		}

		public List<TournamentInfoRequest.RankingEntry> Ranking = new List<TournamentInfoRequest.RankingEntry>();

		public List<TournamentInfoRequest.RankingEntry> RankingInt = new List<TournamentInfoRequest.RankingEntry>();

		public RankingData(State state, int count, RankingKind kind) : base(state, "duelranking")
		{
			this.AddParameter("count", count);
			this.AddParameter("kind", (int)kind);
		}

		public List<TournamentInfoRequest.RankingEntry> Rankings
		{
			get { return this.RankingInt; }
		}

		public override bool ReadResponse()
		{
			if (this.HasError())
			{
				return false;
			}
			this.Ranking = TournamentInfoRequest.ReadRanking(this, 0);
			this.RankingInt = TournamentInfoRequest.ReadRanking(this, 1);
			foreach (TournamentInfoRequest.RankingEntry entry in this.Ranking.Concat(this.RankingInt))
			{
				entry.Value = entry.Time;
			}
			return true;
		}
	}
}
