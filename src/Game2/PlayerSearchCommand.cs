/*
 * Sends "searchplayers" with the given pattern and, on a reply without errors, reads every result
 * index as one nickname into Players, keeping server order.
 */
using System.Collections.Generic;
using i;

namespace Game2
{
	/// <summary>"searchplayers": the nicknames matching a pattern (every result is one).</summary>
	public class PlayerSearchCommand : INetworkRequest
	{
		public List<PlayerEntry> Players = new List<PlayerEntry>();

		public PlayerSearchCommand(State state, string pattern) : base(state, "searchplayers")
		{
			this.AddParameter("pattern", pattern);
		}

		public List<PlayerEntry> aRX
		{
			get { return this.Players; }
		}

		public override bool ReadResponse()
		{
			// Cleared before the error check, so a failed reply yields an empty list.
			this.Players = new List<PlayerEntry>();
			if (this.HasError())
			{
				return false;
			}
			for (int index = 0; index < this.ResultCount(); index++)
			{
				PlayerEntry entry = new PlayerEntry();
				// Result index i becomes the i-th entry, so the count of Players always equals
				// ResultCount() on success.
				this.ReadResult(index, out entry.Nickname);
				this.Players.Add(entry);
			}
			return true;
		}

		public class PlayerEntry
		{
			public string Nickname;

			public string aRY
			{
				get { return this.Nickname; }
			}

			public string ucp_nickname
			{
				get { return this.Nickname; }
			}
		}
	}
}
