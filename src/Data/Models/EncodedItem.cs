/*
 * Holds the data models for items and duel players. EncodedItem parses a parenthesised,
 * comma-separated record into typed fields, using -1 for blank id, price and rank, and copies them
 * onto a RankingEntry. DuelPairData and DuelPlayerData carry two players' name, level, stats code
 * and token, serialized through protobuf and XML attributes. After those fields are set, Resolve
 * must be called to derive Badge and Model. GetFriendDuelRequest fills both players from the
 * server reply and then calls Resolve.
 */
using System;
using System.Collections.Generic;
using Client;
using Game2;
using i;

namespace Data.Models
{

	public class EncodedItem
	{
		public string Group;
		public int Quantity;
		public string Code;
		public int Rank;
		public float Price;
		public int Id;
		public string Description;
		public string Kind;

		public EncodedItem()
		{
		}

		public EncodedItem(string line)
		{
			this.Parse(line);
		}

		/// <summary>
		/// Needs at least eight fields. Blank id, price or rank become -1, and field 5 is Base64
		/// read as UTF-8. Example: "(7,c,g,2,k,,1.5,)" gives Id 7, Quantity 2, an empty
		/// Description, Price 1.5 and Rank -1.
		/// </summary>
		public bool Parse(string line)
		{
			if (line[0] == '(' && line.Length >= 2)
			{
				line = line.Substring(1, line.Length - 2);
			}
			string[] array = line.Split(new char[]
			{
				','
			});
			this.Id = -1;
			if (!string.IsNullOrEmpty(array[0]))
			{
				this.Id = Convert.ToInt32(array[0]);
			}
			this.Code = array[1];
			this.Group = array[2];
			this.Quantity = Convert.ToInt32(array[3]);
			this.Kind = array[4];
			byte[] bytes = Convert.FromBase64String(array[5]);
			this.Description = System.Text.Encoding.UTF8.GetString(bytes, 0, bytes.Length);
			this.Price = -1f;
			if (!string.IsNullOrEmpty(array[6]))
			{
				this.Price = (float)Convert.ToDouble(array[6]);
			}
			this.Rank = -1;
			if (!string.IsNullOrEmpty(array[7]))
			{
				this.Rank = Convert.ToInt32(array[7]);
			}
			return true;
		}

		/// <summary>
		/// Copies each field into the RankingEntry member assigned below. Price becomes timestamp
		/// and Kind becomes serverTimestamp.
		/// </summary>
		public TournamentInfoRequest.RankingEntry ToModel()
		{
			return new TournamentInfoRequest.RankingEntry
			{
				provider = this.Code,
				providerType = this.Quantity,
				nickname = this.Group,
				installationId = this.Id,
				timestamp = this.Price,
				serverTimestamp = this.Kind,
				comment = this.Description,
				deviceType = this.Rank
			};
		}

	}
	[ProtoBuf.ProtoContract]
	public class DuelPairData
	{
		[ProtoBuf.ProtoMember(1)]
		public DuelPlayerData Player1;

		[ProtoBuf.ProtoMember(2)]
		public DuelPlayerData Player2;

		public DuelPairData()
		{
		}

		/// <summary>
		/// These properties are aliases: atu and UpperLeft return Player1, atV returns Player2, and
		/// A and Initialize both run Resolve.
		/// </summary>
		public DuelPlayerData atu => this.Player1;
		public DuelPlayerData UpperLeft => this.Player1;
		public DuelPlayerData atV => this.Player2;
		public void A() => this.Resolve();
		public void Initialize() => this.Resolve();

		/// <summary>
		/// Resolves each player that is present. A null player is skipped.
		/// </summary>
		public void Resolve()
		{
			if (this.Player1 != null)
			{
				this.Player1.Resolve();
			}
			if (this.Player2 != null)
			{
				this.Player2.Resolve();
			}
		}
	}

	/// <summary>
	/// Only the four members marked ProtoMember are serialized. Badge and Model are marked
	/// XmlIgnore and have no ProtoMember, so after loading they exist only once Resolve has rebuilt
	/// them.
	/// </summary>
	[ProtoBuf.ProtoContract]
	public class DuelPlayerData
	{
		[ProtoBuf.ProtoMember(1)]
		[System.Xml.Serialization.XmlAttribute]
		public string Name;

		[ProtoBuf.ProtoMember(2)]
		[System.Xml.Serialization.XmlAttribute]
		public string Level;

		[ProtoBuf.ProtoMember(3)]
		[System.Xml.Serialization.XmlAttribute]
		public string StatsCode;

		[ProtoBuf.ProtoMember(4)]
		[System.Xml.Serialization.XmlAttribute]
		public string Token;

		[System.Xml.Serialization.XmlIgnore]
		public KeyValuePair<string, int> Badge;

		[System.Xml.Serialization.XmlIgnore]
		public TournamentInfoRequest.RankingEntry Model;

		/// <summary>
		/// Set once Token has been parsed, so later Resolve calls return at once and keep the first
		/// Badge and Model.
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		private bool postDeserializeProcessed;

		public TournamentInfoRequest.RankingEntry atY => this.Model;
		public TournamentInfoRequest.RankingEntry Vip => this.Model;
		public string atW => this.Name;
		public string atv => this.Level;
		public KeyValuePair<string, int> Score => this.Badge;

		public DuelPlayerData()
		{
			// At construction Token and StatsCode are still empty, so this call changes nothing,
			// and Resolve has to run again once the fields are filled.
			this.Resolve();
		}

		public void Resolve()
		{
			if (this.postDeserializeProcessed)
			{
				return;
			}
			if (!string.IsNullOrEmpty(this.Token))
			{
				// Token is read as a string key followed by an int, which become Badge. The flag
				// is set only here, so with an empty Token later calls still recompute.
				RecordReader recordReader = new RecordReader(ref this.Token);
				string key = recordReader.ReadString();
				int value = recordReader.ReadInt();
				this.Badge = new KeyValuePair<string, int>(key, value);
				this.postDeserializeProcessed = true;
			}
			if (!string.IsNullOrEmpty(this.StatsCode))
			{
				// Model's pool takes Badge.Value, which is 0 when Token was empty, so Token must
				// be set before this runs.
				this.Model = DuelChallengeRequest.Decode(this.StatsCode);
				this.Model.pool = this.Badge.Value;
			}
		}
	}
	public class GetFriendDuelRequest : INetworkRequest
	{
		public int FriendDuelId;

		public DuelPairData Result;

		public GetFriendDuelRequest(State state, int frID) : base(state, "getfriendduel")
		{
			this.FriendDuelId = frID;
			this.AddParameter("friendduelid", this.FriendDuelId);
		}

		public override bool ReadResponse()
		{
			if (this.HasError())
			{
				return false;
			}
			// Results 0 to 2 are player 1's name, level and token, 3 to 5 are player 2's, and 6
			// and 7 are the two stats codes. Resolve runs last because Model depends on Badge from
			// the token.
			this.Result = new DuelPairData();
			this.Result.Player1 = new DuelPlayerData();
			this.Result.Player2 = new DuelPlayerData();
			this.ReadResult("0", out this.Result.Player1.Name);
			this.ReadResult("1", out this.Result.Player1.Level);
			this.ReadResult("2", out this.Result.Player1.Token);
			this.ReadResult("3", out this.Result.Player2.Name);
			this.ReadResult("4", out this.Result.Player2.Level);
			this.ReadResult("5", out this.Result.Player2.Token);
			this.ReadResult("6", out this.Result.Player1.StatsCode);
			this.ReadResult("7", out this.Result.Player2.StatsCode);
			this.Result.Resolve();
			return true;
		}
	}
}
