using Game2;
using Ghosts;
using i;
using Magic.Game.Common.User;

namespace Api.Requests
{
	/// <summary>
	/// "scores": the player's standing before a race of a qualifying (track, weather, game mode) or
	/// a tournament. Results: 0 = the player's ranking record, 1 = the player's best race there
	/// (a RaceGameData stream; empty when there is none), 2 = the credit of the new game, 3 = the
	/// seconds it stays valid. The race state it hands on is the player's race in progress.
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
			// The new game's race state: the race the player is about to run (its skier is already
			// on the track and records into it); the best race the server keeps is not raced again.
			this.mScoreData = State.ar<ModeGameRace>().RaceWorld.GetPlayerSkier().GameData;
			int credit;
			string seconds;
			this.ReadResult(2, out credit);
			this.ReadResult(3, out seconds);
			State.ar<ModeGameRace>().SetCredit(credit, float.Parse(seconds, System.Globalization.CultureInfo.InvariantCulture));
			return true;
		}
	}
}
