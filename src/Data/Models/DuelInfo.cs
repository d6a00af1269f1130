using Game2;
using Ghosts;

namespace Data.Models
{
	/// <summary>
	/// One duel as the client keeps it: who plays (aUc the local player, aUC the opponent), on
	/// what (track atf, mode atE, weather atG), the opponent's ghost (ate), the score so far, and
	/// how it went. Friend duels fill it from the duel lists, public duels as DuelInfo2.
	/// </summary>
	public class DuelInfo
	{
		public class PlayerInfo
		{
			public string displayName;
			public int level;
			public int winsCount;
		}

		public class Competition
		{
			public int CompetitionTimeMs;
			public string UserName;
		}

		public int friendDuelId;
		public int pool;
		public int role;
		public int state;
		public int turnDeadline;
		public int credit;
		public bool isFriend;
		public int myWins;
		public int aUB;
		public TournamentInfoRequest.RankingEntry aUc;
		public TournamentInfoRequest.RankingEntry aUC;
		public TournamentInfoRequest.RankingEntry Player2Profile;
		public string atD;
		public string atd;
		public string atc;
		public string ate;
		public int atE;
		public int atf;
		public int atG;
		public bool atg;
		public bool ath;
		public bool atH;
		public bool Launched;
		public bool IsChallenge;
		public bool IsWon;
		public bool shouldShowDuelResult;
		public bool amIPlayerOne;
		public PlayerInfo m_playerOne = new PlayerInfo();
		public PlayerInfo m_playerTwo = new PlayerInfo();
		public Competition CompetitionData = new Competition();

		public int atF { get { return friendDuelId; } set { friendDuelId = value; } }
		public int aUb { get { return myWins; } set { myWins = value; } }
		public int Won => myWins;
		public int Lost => aUB;
		public bool atI => isFriend;
		public bool IsReplay => atH;
		public bool amIWinner => IsWon;
		public int p1WinsCount => m_playerOne.winsCount;
		public int p2WinsCount => m_playerTwo.winsCount;
		public TournamentInfoRequest.RankingEntry Opponent => aUC;
		public TournamentInfoRequest.RankingEntry Ranking => aUC;

		/// <summary>The id the result is sent under: the pool of a public duel, else the friend duel.</summary>
		public int UserNickname => this is DuelInfo2 ? pool : friendDuelId;

		/// <summary>
		/// The sides the duel screens show: player one the challenger, player two the challenged player.
		/// The local player's side (aUc, at the given level, with the wins aUb) is the one amIPlayerOne
		/// names, the other the opponent's (aUC, its level, the wins aUB); the opponent's time is the one to beat.
		/// </summary>
		public void SetPlayers(int level, bool challenger)
		{
			PlayerInfo me = challenger ? m_playerOne : m_playerTwo;
			PlayerInfo other = challenger ? m_playerTwo : m_playerOne;
			me.displayName = aUc.arr;
			me.level = level;
			me.winsCount = myWins;
			other.displayName = aUC.arr;
			other.level = aUC.arV;
			other.winsCount = aUB;
			Player2Profile = aUC;
			CompetitionData.UserName = aUC.arr;
			CompetitionData.CompetitionTimeMs = aUC.art;
			amIPlayerOne = challenger;
		}

		/// <summary>Track, mode and weather from a duel slot "track,mode,weather"; unchanged when it is not one.</summary>
		public void SetSlot(string slot)
		{
			DuelEntry entry = new DuelEntry();
			if (entry.TryParse(slot))
			{
				atf = entry.TrackId;
				atE = (int)entry.Mode;
				atG = (int)entry.Weather;
			}
		}

		/// <summary>The opponent's race, read from the ghost string (null when there is none).</summary>
		public RaceGameData RaceData
		{
			get
			{
				RaceGameData data = null;
				if (!string.IsNullOrEmpty(ate))
				{
					RaceGameData.TryLoad(ate, out data);
				}
				return data;
			}
		}
	}
}
