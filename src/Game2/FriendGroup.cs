/*
 * Sends the "friendgroup" request for one group, passing the enum name ("PRIVATE" or "WEB") as the
 * "group" parameter. ReadResponse splits result 0 into records and turns each non-empty record
 * into a FriendEntry. Response is replaced on every read, so it holds only the entries from the
 * latest reply.
 */
using System.Collections.Generic;
using i;

namespace Game2
{
	/// <summary>
	/// "friendgroup": the members of one of the player's friend groups (the private list or the
	/// web friends). Result 0 = the member records "(nickname,facebookid)", read by RecordReader.
	/// </summary>
	public class FriendGroup : INetworkRequest
	{
		public enum GroupType
		{
			PRIVATE,
			WEB
		}

		private readonly GroupType type;

		public List<FriendEntry> Response = new List<FriendEntry>();

		public FriendGroup(State state, GroupType type) : base(state, "friendgroup")
		{
			this.type = type;
			this.AddParameter("group", type.ToString());
		}

		public List<FriendEntry> arW
		{
			get { return this.Response; }
		}

		public GroupType GetGroupType()
		{
			return this.type;
		}

		public GroupType a()
		{
			return this.GetGroupType();
		}

		public override bool ReadResponse()
		{
			// The list is reset before the error check, so a failed reply leaves Response empty
			// rather than holding stale entries.
			this.Response = new List<FriendEntry>();
			if (this.HasError())
			{
				return false;
			}
			string text;
			this.ReadResult(0, out text);
			RecordReader reader = new RecordReader(ref text);
			while (reader.MoveNext())
			{
				string record = reader.ReadString();
				// Empty records are skipped, so they never turn into entries with a blank
				// nickname.
				if (record.Length > 0)
				{
					this.Response.Add(FriendEntry.Parse(record));
				}
			}
			return true;
		}

		public class FriendEntry
		{
			public string nick;

			public string FacebookId;

			public string arx
			{
				get { return this.nick; }
			}

			public string PlayerNick
			{
				get { return this.nick; }
			}

			/// <summary>From "(nickname,facebookid)".</summary>
			public static FriendEntry Parse(string record)
			{
				// The parentheses are removed only when both are present; only the first two
				// comma-separated fields are used. For example "(bob,123)" gives nick "bob" and
				// FacebookId "123", and "bob" gives an empty FacebookId.
				if (record.StartsWith("(") && record.EndsWith(")"))
				{
					record = record.Substring(1, record.Length - 2);
				}
				string[] fields = record.Split(',');
				FriendEntry entry = new FriendEntry();
				entry.nick = fields[0];
				entry.FacebookId = fields.Length > 1 ? fields[1] : string.Empty;
				return entry;
			}
		}
	}
}
