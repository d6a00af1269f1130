using System.Collections.Generic;
using i;

namespace Data.Models
{
	/// <summary>
	/// "worldleaders": the world's best players, the leader first and then the chasing pack. Every
	/// result is one nickname.
	/// </summary>
	public class WorldLeadersCommand : INetworkRequest
	{
		public class ChasingPackEntry
		{
			/// <summary>Empty in the placeholder entry kept when the answer has no leader.</summary>
			public string Nickname = string.Empty;

			public string asm { get { return this.Nickname; } }
		}

		public List<ChasingPackEntry> Entries = new List<ChasingPackEntry>();

		public WorldLeadersCommand() : base(null, "worldleaders")
		{
		}

		public List<ChasingPackEntry> asM
		{
			get { return this.Entries; }
		}

		public override bool ReadResponse()
		{
			this.Entries = new List<ChasingPackEntry>();
			if (this.HasError())
			{
				return false;
			}
			for (int index = 0; index < this.ResultCount(); index++)
			{
				ChasingPackEntry entry = new ChasingPackEntry();
				this.ReadResult(index, out entry.Nickname);
				this.Entries.Add(entry);
			}
			return true;
		}
	}
}
