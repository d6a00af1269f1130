using i;
using Magic.Game.Common.User;

namespace Data.Models
{
	/// <summary>
	/// "setcheckedgame" (validation server): the verdict on one race of a tournament, or of a
	/// qualifying (track, weather, game mode): the player, the rank to give (-1 disqualifies), a
	/// comment and the race's game id. No results.
	/// </summary>
	public class SetCheckedGameCommand : INetworkRequest
	{
		public SetCheckedGameCommand(State state, int tournamentId, string nickname, int rank, string comment, int gameId) : base(state, "setcheckedgame")
		{
			this.AddParameter("tournamentid", tournamentId);
			this.AddCommon(nickname, rank, comment, gameId);
		}

		public SetCheckedGameCommand(State state, int trackId, int weather, string nickname, int rank, string comment, int gameId, GameMode gameMode) : base(state, "setcheckedgame")
		{
			this.AddParameter("trackid", trackId);
			this.AddParameter("weather", weather);
			this.AddParameter("gamemode", (int)gameMode);
			this.AddCommon(nickname, rank, comment, gameId);
		}

		private void AddCommon(string nickname, int rank, string comment, int gameId)
		{
			this.AddParameter("nickname", nickname);
			this.AddParameter("rank", rank);
			this.AddParameter("comment", comment);
			this.AddParameter("gameid", gameId);
		}
	}
}
