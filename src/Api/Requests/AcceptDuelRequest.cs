/*
 * Sends the opponent and the serialized duel as parameters and, on a reply without error, stores
 * the duel read by DuelResponse.ReadDuel.
 */
using Data.Models;
using i;

namespace Api.Requests
{
	/// <summary>"acceptduel": takes on one of a friend's pending duels; answers as DuelResponse does.</summary>
	public class AcceptDuelRequest : INetworkRequest
	{
		public readonly string Opponent;

		public DuelInfo Duel;

		public AcceptDuelRequest(State state, string opponent, DuelEntry duel) : base(state, "acceptduel")
		{
			this.Opponent = opponent;
			this.AddParameter("opponent", opponent);
			this.AddParameter("duel", duel.Serialize());
		}

		public DuelInfo atN { get { return this.Duel; } }

		public string atn { get { return this.Opponent; } }

		public override bool ReadResponse()
		{
			// On error, Duel keeps its previous value and false is returned.
			if (this.HasError())
			{
				return false;
			}
			this.Duel = DuelResponse.ReadDuel(this);
			return true;
		}
	}
}
