namespace Magic.Game.Common.User
{
	/// <summary>The race class of a track: the normal race or one of the mini modes (same order as StateGamePt.PtMode without PARALLEL).</summary>
	public enum GameMode
	{
		DEFAULT = 0,
		MINIMODE_ROWDY = 1,
		MINIMODE_EXTREMEICE = 2,
		MINIMODE_TIMEATTACK = 3,
		MINIMODE_LASTDOWNSWING = 4,
		MINIMODE_ARCADE = 5,
		MINIMODE_EXTREME = 6
	}

	/// <summary>The kind of race, stored as an int in the user config (training 0, qualifying 2, tournament 3, public duel 9, friend duel 10).</summary>
	public enum RaceType
	{
		TRAINING = 0,
		QUALIFYING = 2,
		TOURNAMENT = 3,
		TOURNAMENT_CLOSED = 4,
		FRIENDMATCH = 5,
		CASH = 6,
		PRIVATETOURNAMENT = 7,
		DUEL_PUBLIC = 9,
		DUEL_FRIEND = 10
	}

	/// <summary>The weather of a track, stored as an int (the track menu's buttons: ice 2, sun 3, snow 4).</summary>
	public enum Weather
	{
		DEFAULT = 0,
		ICE = 2,
		SUN = 3,
		SNOW = 4
	}
}
