/*
 * Asks the server for "tournamentdata" and, once answered, fills TournamentData with one default
 * TournamentEntry per result.
 */
using System.Collections.Generic;
using Client;
using i;

namespace Magic.Game.Common
{
	/// <summary>"tournamentdata": the tournament calendar, one tournament a result.</summary>
	public class TournamentDataRequest : INetworkRequest
	{
		public List<TournamentEntry> TournamentData = new List<TournamentEntry>();

		public TournamentDataRequest(global::State state) : base(state, "tournamentdata")
		{
		}

		/// <summary>
		/// Starts a fresh list on every call, so an error leaves it empty and three results give
		/// three new entries.
		/// </summary>
		public override bool ReadResponse()
		{
			this.TournamentData = new List<TournamentEntry>();
			if (this.HasError())
			{
				return false;
			}
			for (int index = 0; index < this.ResultCount(); index++)
			{
				this.TournamentData.Add(new TournamentEntry());
			}
			return true;
		}
	}
}
