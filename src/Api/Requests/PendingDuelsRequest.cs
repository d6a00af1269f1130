using System.Collections.Generic;
using Data.Models;

namespace Api.Requests
{
	/// <summary>
	/// The other use of SendDuelRequest: "getpendingduels", the duel slots a friend has open for
	/// the player. Every result is one duel entry record (as DuelEntry.TryParse reads it).
	/// </summary>
	public partial class SendDuelRequest
	{
		private readonly string opponent;

		public SendDuelRequest(State state, string opponent) : base(state, "getpendingduels")
		{
			this.opponent = opponent;
			this.AddParameter("opponent", opponent);
		}

		/// <summary>The friend the duels are with.</summary>
		public string atL
		{
			get { return this.opponent; }
		}

		/// <summary>The pending duels in the answer.</summary>
		public IEnumerable<DuelEntry> atk
		{
			get
			{
				List<DuelEntry> duels = new List<DuelEntry>();
				for (int index = 0; index < this.ResultCount(); index++)
				{
					string record;
					this.ReadResult(index, out record);
					DuelEntry duel = new DuelEntry();
					if (duel.TryParse(record))
					{
						duels.Add(duel);
					}
				}
				return duels;
			}
		}
	}
}
