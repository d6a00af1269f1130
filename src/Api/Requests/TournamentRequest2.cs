using Game2;
using Ghosts;
using i;
using Magic.Game.Common.User;

namespace Api.Requests
{
	/// <summary>
	/// "scores": the player's standing before a race of a qualifying (track, weather, game mode) or
	/// a tournament. Results: 0 = the player's ranking record, 1 = the player's best race there
	/// (a RaceGameData stream; empty when there is none).
	/// </summary>
	public class TournamentRequest2 : INetworkRequest
	{
		public RaceGameData mScoreData;

		public TournamentInfoRequest.RankingEntry mPreviousScoreData;

		public TournamentRequest2(State state, int trackId, int weather, GameMode gameMode) : base(state, "scores")
		{
			this.AddParameter("trackid", trackId);
			this.AddParameter("weather", weather);
			this.AddParameter("gamemode", (int)gameMode);
		}

		public TournamentRequest2(State state, int tournamentId, bool privateTournament) : base(state, "scores")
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
			this.mPreviousScoreData = GhostRequest.ReadEntry(this, 0);
			string race;
			this.ReadResult(1, out race);
			if (!string.IsNullOrEmpty(race))
			{
				RaceGameData.TryLoad(race, out this.mScoreData);
			}
			return true;
		}
	}
}
