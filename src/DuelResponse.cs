using Data.Models;
using Game2;
using i;

/// <summary>
/// "duel": challenges a friend to a duel on the given duel slot. Results: 0 = the friend duel id,
/// 1 = the opponent's ranking record, 2 = the opponent's replay stream, 3 = the duel's ghost id,
/// 4 = the duel slot "track,mode,weather", 5 = the credit the race is sent with, 6 = the seconds the duel stays open,
/// 7 = the opponent's level.
/// </summary>
public class DuelResponse : INetworkRequest
{
	public readonly string Opponent;

	public DuelInfo Duel;

	public DuelResponse(State state, string opponent, int duelId) : base(state, "duel")
	{
		this.Opponent = opponent;
		this.AddParameter("opponent", opponent);
		this.AddParameter("duelid", duelId);
	}

	public DuelInfo atJ { get { return this.Duel; } }

	public string atj { get { return this.Opponent; } }

	public override bool ReadResponse()
	{
		if (this.HasError())
		{
			return false;
		}
		this.Duel = DuelResponse.ReadDuel(this);
		return true;
	}

	/// <summary>The duel the results 0 to 7 describe.</summary>
	public static DuelInfo ReadDuel(INetworkRequest request)
	{
		DuelInfo duel = new DuelInfo();
		request.ReadResult(0, out duel.friendDuelId);
		duel.aUC = GhostRequest.ReadEntry(request, 1);
		request.ReadResult(2, out duel.ate);
		request.ReadResult(3, out duel.atc);
		string slot;
		request.ReadResult(4, out slot);
		duel.SetSlot(slot);
		request.ReadResult(5, out duel.credit);
		request.ReadResult(6, out duel.turnDeadline);
		if (duel.aUC != null)
		{
			duel.aUC.arV = GhostRequest.ReadLevel(request, 7);
		}
		return duel;
	}
}
