using Data.Models;
using Game2;
using i;

/// <summary>
/// "friendduel": accepts (accept) or declines a friend duel challenge. Results when accepted:
/// 0 = 1 if the duel starts, 1 and 2 = the duel's keys, 3 = the challenger's replay stream,
/// 4 = the duel's ghost id, 5 = the player's ranking record, 6 = the challenger's ranking record,
/// 7 = the challenger's time in milliseconds (empty if none), 8 = the credit the race is sent with,
/// 9 = the seconds the duel stays open, 10 = the challenger's level.
/// </summary>
public class DuelChallengeRequest : INetworkRequest
{
	public bool Started;

	public string DuelKey;

	public string DuelKey2;

	public string ReplayStream;

	public string GhostId;

	public TournamentInfoRequest.RankingEntry Player;

	public TournamentInfoRequest.RankingEntry Challenger;

	public int? ChallengerTime;

	public int Credit;

	public int Deadline;

	public DuelChallengeRequest(State state, int friendDuelId, bool accept) : base(state, "friendduel")
	{
		this.AddParameter("friendduelid", friendDuelId);
		this.AddParameter("accept", accept);
	}

	public bool aTY { get { return this.Started; } }

	public string aTy { get { return this.DuelKey; } }

	public string aTZ { get { return this.DuelKey2; } }

	public string atA { get { return this.ReplayStream; } }

	public string aTz { get { return this.GhostId; } }

	public TournamentInfoRequest.RankingEntry atB { get { return this.Player; } }

	public TournamentInfoRequest.RankingEntry atb { get { return this.Challenger; } }

	public int? ata { get { return this.ChallengerTime; } }

	public override bool ReadResponse()
	{
		if (this.HasError() || this.ResultCount() == 0)
		{
			return !this.HasError();
		}
		int started;
		this.ReadResult(0, out started);
		this.Started = started == 1;
		this.ReadResult(1, out this.DuelKey);
		this.ReadResult(2, out this.DuelKey2);
		this.ReadResult(3, out this.ReplayStream);
		this.ReadResult(4, out this.GhostId);
		this.Player = GhostRequest.ReadEntry(this, 5);
		this.Challenger = GhostRequest.ReadEntry(this, 6);
		string time;
		this.ReadResult(7, out time);
		int value;
		this.ChallengerTime = int.TryParse(time, out value) ? value : (int?)null;
		this.ReadResult(8, out this.Credit);
		this.ReadResult(9, out this.Deadline);
		if (this.Challenger != null)
		{
			this.Challenger.arV = GhostRequest.ReadLevel(this, 10);
		}
		return true;
	}

	/// <summary>
	/// A ranking record "(installationid,edition,nickname,location,servertime,base64text,time,rank)"
	/// as a ranking entry.
	/// </summary>
	public static TournamentInfoRequest.RankingEntry Decode(string record)
	{
		return new EncodedItem(record).ToModel();
	}
}
