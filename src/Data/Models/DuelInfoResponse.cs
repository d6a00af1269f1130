using System.Collections.Generic;
using Game2;
using i;

namespace Data.Models
{
	/// <summary>
	/// "duelinfo": asks the server for a public duel to race. Results: 0 = the duel's pool id,
	/// 1 = the bet key, 2 = the stake, 3 = the money to win, 4 = the track name, 5 = the track id,
	/// 6 = the game mode, 7 = the weather, 8 = the opponent's ranking record, 9 = the opponent's
	/// replay stream, 10 = the player's own ranking record, 11 = the credit the race is sent with,
	/// 12 = the seconds it stays valid, 13 = the opponent's level.
	/// </summary>
	public class DuelInfoResponse : INetworkRequest
	{
		public DuelInfo2 Duel;

		public DuelInfoResponse(State state) : base(state, "duelinfo")
		{
		}

		public override bool ReadResponse()
		{
			if (this.HasError())
			{
				return false;
			}
			DuelInfo2 duel = new DuelInfo2();
			string betKey;
			int stake;
			int money;
			this.ReadResult(0, out duel.pool);
			this.ReadResult(1, out betKey);
			this.ReadResult(2, out stake);
			this.ReadResult(3, out money);
			duel.CurrentDuel = new KeyValuePair<string, int>(betKey, stake);
			duel.m_Money = new KeyValuePair<string, int>(betKey, money);
			duel.m_ExpInfo.Money = money;
			this.ReadResult(4, out duel.m_Track);
			this.ReadResult(5, out duel.m_TrackId);
			this.ReadResult(6, out duel.m_Mode);
			duel.m_GameMode = duel.m_Mode;
			this.ReadResult(7, out duel.m_Weather);
			duel.m_Ranking = GhostRequest.ReadEntry(this, 8);
			this.ReadResult(9, out duel.ate);
			duel.aUC = duel.m_Ranking;
			duel.atf = duel.m_TrackId;
			duel.atE = duel.m_Mode;
			duel.atG = duel.m_Weather;
			duel.aUc = GhostRequest.ReadEntry(this, 10);
			this.ReadResult(11, out duel.credit);
			this.ReadResult(12, out duel.turnDeadline);
			duel.aUC.arV = GhostRequest.ReadLevel(this, 13);
			duel.SetPlayers(duel.aUc.arV, true);
			this.Duel = duel;
			return true;
		}
	}
}
