using System;
using System.Collections.Generic;
using System.IO;
using Data.Models;

namespace i
{
	/// <summary>
	/// "competitionranks": the player's rank in each competition. Named results: the competition id
	/// gives the rank, Base64 of its protobuf form.
	/// </summary>
	public class CompetitionRanksCommand : INetworkRequest
	{
		public Dictionary<int, CompetitionRank> Ranks = new Dictionary<int, CompetitionRank>();

		public CompetitionRanksCommand(State state) : base(state, "competitionranks")
		{
		}

		public Dictionary<int, CompetitionRank> aSV
		{
			get { return this.Ranks; }
		}

		public override bool ReadResponse()
		{
			this.Ranks = new Dictionary<int, CompetitionRank>();
			if (this.HasError())
			{
				return false;
			}
			foreach (KeyValuePair<string, string> pair in this.GetNamedResults())
			{
				int id;
				if (int.TryParse(pair.Key, out id))
				{
					using (MemoryStream stream = new MemoryStream(Convert.FromBase64String(pair.Value)))
					{
						this.Ranks[id] = ProtoBuf.Serializer.Deserialize<CompetitionRank>(stream);
					}
				}
			}
			return true;
		}
	}
}
