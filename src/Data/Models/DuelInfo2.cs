using System.Collections.Generic;
using Game2;

namespace Data.Models
{
	/// <summary>
	/// A public duel offered by the server: the bet (CurrentDuel: key and stake), track, mode,
	/// weather, the money to win and the opponent's ranking.
	/// </summary>
	public class DuelInfo2 : DuelInfo
	{
		public class ExpInfo
		{
			public int Money;
		}

		public KeyValuePair<string, int> CurrentDuel;
		public KeyValuePair<string, int> m_Money;
		public ExpInfo m_ExpInfo = new ExpInfo();
		public string m_Track;
		public int m_TrackId;
		public int m_GameMode;
		public int m_Mode;
		public int m_Weather;
		public TournamentInfoRequest.RankingEntry m_Ranking;
	}
}
