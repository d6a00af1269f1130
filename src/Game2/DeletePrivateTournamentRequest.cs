/*
 * Sends a "deleteprivatetournament" request naming the tournament by "ptid"; the handler returns
 * the negation of e().
 */
using i;

namespace Game2
{
	public class DeletePrivateTournamentRequest : INetworkRequest
	{
		public DeletePrivateTournamentRequest(State guiState, int privateTournamentId) : base(guiState, "deleteprivatetournament")
		{
			base.A("ptid", privateTournamentId);
		}

		public override bool A()
		{
			return !this.e();
		}
	}
}
