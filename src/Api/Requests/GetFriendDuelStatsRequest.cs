/*
 * Builds the client's requests to the game server for friend duels, invitations, inventory,
 * purchases, special offers and device registration, all on INetworkRequest. Each constructor
 * names the endpoint and adds its parameters. ReadResponse runs once the reply is in: it checks
 * HasError, then copies numbered result fields into public fields. List replies arrive as one
 * record string in result 0, which RecordReader walks, and a nested class parses each
 * comma-separated record. NicknameCodec builds a cipher key from a device identifier plus the
 * player id, and InventorySerializer uses that same cipher to turn protobuf objects into Base64
 * text and back.
 */
using System;
using System.Collections.Generic;
using Data.Models;
using Game2;
using Client;
using i;

namespace Api.Requests
{
	public class GetFriendDuelStatsRequest : INetworkRequest
	{
		public string PlayerId;

		public GetFriendDuelStatsRequest.DuelStats Stats;

		/// <summary>
		/// The id is sent as the "player2" parameter and kept in PlayerId so the caller can match
		/// the reply to the friend it asked about.
		/// </summary>
		public GetFriendDuelStatsRequest(State state, string id) : base(state, "getfriendduelstats")
		{
			this.PlayerId = id;
			this.AddParameter("player2", id);
		}

		public override bool ReadResponse()
		{
			// Stats is replaced before the error check, so after a failed reply callers see a
			// fresh object with zero counts and null profiles, not stale values.
			this.Stats = new GetFriendDuelStatsRequest.DuelStats();
			if (this.HasError())
			{
				return false;
			}
			this.ReadResult("0", out this.Stats.Won);
			this.ReadResult("1", out this.Stats.Lost);
			// One local is reused for both serialized profiles: result 2 belongs to Player1Profile
			// and result 3 to Player2Profile.
			string serialized;
			this.ReadResult("2", out serialized);
			this.Stats.Player1Profile = DuelChallengeRequest.Decode(serialized);
			this.ReadResult("3", out serialized);
			this.Stats.Player2Profile = DuelChallengeRequest.Decode(serialized);
			return true;
		}

		/// <summary>
		/// Holds the won/lost counts from results 0 and 1 and the two profiles decoded from results
		/// 2 and 3.
		/// </summary>
		public class DuelStats
		{
			public int Won;

			public int Lost;

			public TournamentInfoRequest.RankingEntry Player1Profile;

			public TournamentInfoRequest.RankingEntry Player2Profile;
		}
	}

	public class GetFriendDuelsRequest : INetworkRequest
	{
		public List<FriendDuelEntry> Duels;

		public GetFriendDuelsRequest(State state) : base(state, "getfriendduels")
		{
		}

		public override bool ReadResponse()
		{
			// A new list is made even when the reply has an error, so Duels is never null after
			// ReadResponse and is empty on error.
			this.Duels = new List<FriendDuelEntry>();
			if (!this.HasError())
			{
				int num = this.ResultCount();
				// A reply with no results means the player has no friend duels and still counts as
				// success.
				if (num > 0)
				{
					this.Duels.Clear();
					string line;
					this.ReadResult(0, out line);
					RecordReader recordReader = new RecordReader(ref line);
					while (recordReader.MoveNext())
					{
						string line2 = recordReader.ReadString();
						FriendDuelEntry item = new FriendDuelEntry();
						// One entry that fails to parse makes the whole read fail, but entries
						// added before it stay in Duels.
						bool flag = item.Parse(line2);
						if (!flag)
						{
							return false;
						}
						this.Duels.Add(item);
					}
				}
				return true;
			}
			return false;
		}

		public class FriendDuelEntry : DuelInfo
		{
			public string Opponent;

			public string OpponentName;

			public string Status;

			/// <summary>
			/// Score is the pool value and Points is myWins, both filled by Parse from fields 8 and
			/// 9.
			/// </summary>
			public int Score()
			{
				return base.pool;
			}

			public int Points()
			{
				return this.myWins;
			}

			/// <summary>
			/// Expects at least ten comma-separated fields in a fixed order: id, opponent, opponent
			/// name, turn deadline, role, state, friend flag, status, pool, wins, then an optional
			/// three-field slot.
			/// </summary>
			public bool Parse(string line)
			{
				// Strips one pair of outer parentheses, so "(5,x,Ann,...)" becomes "5,x,Ann,...".
				if (line[0] == '(' && line.Length >= 2)
				{
					line = line.Substring(1, line.Length - 2);
				}
				// A plain comma split means no field may contain a comma, and a record with fewer
				// than ten fields throws on the array index.
				string[] array = line.Split(new char[]
				{
					','
				});
				this.friendDuelId = Convert.ToInt32(array[0]);
				this.Opponent = array[1];
				this.OpponentName = array[2];
				this.turnDeadline = Convert.ToInt32(array[3]);
				this.role = Convert.ToInt32(array[4]);
				this.state = Convert.ToInt32(array[5]);
				this.isFriend = (Convert.ToInt32(array[6]) == 1);
				this.Status = array[7];
				this.pool = Convert.ToInt32(array[8]);
				this.myWins = Convert.ToInt32(array[9]);
				// Launched and atH are derived only from state: state 2 sets Launched, state 3
				// sets atH, and any other value clears both.
				this.Launched = this.state == 2;
				this.atH = this.state == 3;
				// Fields 10 to 12 are joined back into one comma-separated string, for example
				// "a,b,c", for SetSlot; with fewer than 13 fields the slot is left as it was.
				if (array.Length >= 13)
				{
					this.SetSlot(string.Join(",", array, 10, 3));
				}
				return true;
			}
		}
	}
	public class GetInvitationCountRequest : INetworkRequest
	{
		public int InvitationCount;

		public GetInvitationCountRequest(State state) : base(state, "getnuminvitations")
		{
		}

		public override bool ReadResponse()
		{
			if (this.HasError())
			{
				return false;
			}
			// On error InvitationCount is not touched, so it keeps whatever value it had before.
			this.ReadResult("0", out this.InvitationCount);
			return true;
		}
	}

	public partial class SendDuelRequest : INetworkRequest
	{
		public bool Accepted;

		public SendDuelRequest(State state, int planetID, int credit, string gameStreamEncrypted, string result) : base(state, "sendduel")
		{
			// The planet id travels as the "poolid" parameter.
			this.AddParameter("poolid", planetID);
			this.AddParameter("credit", credit);
			this.AddParameter("gamestream", gameStreamEncrypted);
			this.AddParameter("result", result);
		}

		public override bool ReadResponse()
		{
			if (this.HasError())
			{
				return false;
			}
			int num;
			this.ReadResult("0", out num);
			// Accepted is true only when result 0 is exactly 1.
			this.Accepted = (num == 1);
			return true;
		}
	}

	public class SendFriendDuelRequest : INetworkRequest
	{
		public FriendDuelResult Result;

		public SendFriendDuelRequest(State state, int friendduelid, int credit, string gameStreamEncrypted, string result, bool surrender) : base(state, "sendfriendduel")
		{
			this.AddParameter("friendduelid", friendduelid);
			this.AddParameter("credit", credit);
			this.AddParameter("gamestream", gameStreamEncrypted);
			this.AddParameter("result", result);
			// The surrender flag is sent as the text "1" or "0".
			this.AddParameter("surrender", surrender ? "1" : "0");
		}

		public override bool ReadResponse()
		{
			// Result is cleared first, so an error or a short reply leaves it null.
			this.Result = null;
			if (this.HasError())
			{
				return false;
			}
			int num = this.ResultCount();
			// Fewer than two results still counts as success but leaves Result null, so callers
			// must check for null. Otherwise results 0 to 3 give credits, game stream, score and
			// the won flag (1 means won).
			if (num > 1)
			{
				this.Result = new SendFriendDuelRequest.FriendDuelResult();
				this.ReadResult("0", out this.Result.Credits);
				this.ReadResult("1", out this.Result.GameStream);
				this.ReadResult("2", out this.Result.Score);
				int value;
				this.ReadResult("3", out value);
				this.Result.Won = (value == 1);
			}
			return true;
		}

		public class FriendDuelResult
		{
			public int Credits;

			public string GameStream;

			public int Score;

			public bool Won;
		}
	}
	public class GetInventoryRequest : INetworkRequest
	{
		public string Inventory;

		public string Edition;

		public GetInventoryRequest(State state, string clientEdition) : base(state, "getinventory")
		{
			// The nickname is sent only for a non-default profile. Device hash and installation id
			// are always sent.
			Magic.Game.Common.Profile.XmlProfile currentProfile = State.Get<ProfileManager>().CurrentProfile;
			if (!currentProfile.IsDefaultProfile)
			{
				this.AddParameter("nick", currentProfile.Player.Nickname);
			}
			this.AddParameter("edition", clientEdition);
			this.AddParameter("devicehash", Logger.GetDevice().GetHash());
			this.AddParameter("installationid", Logger.GetInstallationId());
		}

		public override bool ReadResponse()
		{
			if (this.HasError())
			{
				return false;
			}
			int num = this.ResultCount();
			// A reply with fewer than two results counts as failure even without a server error,
			// because both inventory and edition are needed.
			if (num < 2)
			{
				return false;
			}
			this.ReadResult(0, out this.Inventory);
			this.ReadResult(1, out this.Edition);
			return true;
		}
	}

	public class GetSpecialOffersRequest : INetworkRequest
	{
		/// <summary>
		/// Offers is created once with the object and ReadResponse never clears it, so reading a
		/// reply twice adds the offers twice.
		/// </summary>
		public List<SpecialOffer> Offers = new List<SpecialOffer>();

		public GetSpecialOffersRequest(State state) : base(state, "getspecialoffers")
		{
		}

		public override bool ReadResponse()
		{
			if (!this.HasError())
			{
				int num = this.ResultCount();
				if (num > 0)
				{
					string line;
					this.ReadResult(0, out line);
					RecordReader recordReader = new RecordReader(ref line);
					while (recordReader.MoveNext())
					{
						string text = recordReader.ReadString();
						// An empty record fails the whole read, and offers parsed before it stay
						// in the list.
						if (!string.IsNullOrEmpty(text))
						{
							GetSpecialOffersRequest.SpecialOffer offer = new GetSpecialOffersRequest.SpecialOffer();
							bool flag = offer.Parse(text);
							if (!flag)
							{
								return false;
							}
							this.Offers.Add(offer);
						}
						else
						{
							return false;
						}
					}
				}
				return true;
			}
			return false;
		}

		public class SpecialOffer
		{
			public string Title;

			public long StartTime;

			public long EndTime;

			public bool IsActive;

			public int Priority;

			/// <summary>
			/// Needs at least six fields. Field 0 is skipped, fields 2 and 3 must parse as 64-bit
			/// numbers, and field 4 equal to "1" marks the offer active.
			/// </summary>
			public bool Parse(string line)
			{
				// Parentheses are stripped only when the record is at least six characters long.
				// Shorter records keep them and then fail the six-field check.
				if (line[0] == '(' && line.Length >= 6)
				{
					line = line.Substring(1, line.Length - 2);
				}
				string[] array = line.Split(new char[]
				{
					','
				});
				if (array.Length >= 6)
				{
					this.Title = array[1];
					this.StartTime = Convert.ToInt64(array[2]);
					this.EndTime = Convert.ToInt64(array[3]);
					this.IsActive = (array[4].Equals("1"));
					this.Priority = Convert.ToInt32(array[5]);
					return true;
				}
				return false;
			}

			/// <summary>
			/// Joins the five fields with single spaces, for example "Sale 100 200 True 3", with
			/// the bool written as True or False.
			/// </summary>
			public override string ToString()
			{
				return string.Concat(new object[]
				{
					this.Title,
					" ",
					this.StartTime,
					" ",
					this.EndTime,
					" ",
					this.IsActive,
					" ",
					this.Priority
				});
			}
		}
	}
	public class PurchaseRequest : INetworkRequest
	{
		public PurchaseRequest(State state, string clientEdition, IabManager.Purchase purchaseItem) : base(state, "purchase")
		{
			Magic.Game.Common.Profile.XmlProfile currentProfile = State.Get<ProfileManager>().CurrentProfile;
			if (!currentProfile.IsDefaultProfile)
			{
				this.AddParameter("nick", currentProfile.Player.Nickname);
			}
			this.AddParameter("edition", clientEdition);
			this.AddParameter("devicehash", Logger.GetDevice().GetHash());
			this.AddParameter("installationid", Logger.GetInstallationId());
			this.AddParameter("itemid", purchaseItem.ProductId);
			// The purchase token is URL-escaped before it is added. Quantity is always 1, and the
			// purchase payload travels as "timestamp".
			this.AddParameter("orderid", UnityEngine.WWW.EscapeURL(purchaseItem.Token));
			this.AddParameter("quantity", 1);
			this.AddParameter("timestamp", purchaseItem.Payload);
		}

		public override bool ReadResponse()
		{
			return this.HasError();
		}
	}
	public class RegisterInstallationDeviceRequest : INetworkRequest
	{
		public RegisterInstallationDeviceRequest(State state, string clientEdition, string language, string tokenOrNull = null) : base(state, "registerinstallationdevice")
		{
			this.AddParameter("installationid", Logger.GetInstallationId());
			this.AddParameter("devicehash", Logger.GetDevice().GetHash());
			this.AddParameter("devicedetails", Logger.GetDevice().GetDetails());
			this.AddParameter("clientedition", clientEdition);
			this.AddParameter("language", language);
			// Without a token the request says so with tokenvalid "0" and type "NONE" and returns
			// early. With a token the type is APNS on iPhone, GCM on Android and NONE on other
			// platforms.
			if (string.IsNullOrEmpty(tokenOrNull))
			{
				this.AddParameter("tokenvalid", "0");
				this.AddParameter("type", "NONE");
				return;
			}
			this.AddParameter("token", tokenOrNull);
			this.AddParameter("tokenvalid", "1");
			switch (UnityEngine.Application.platform)
			{
			case UnityEngine.RuntimePlatform.IPhonePlayer:
				this.AddParameter("type", "APNS");
				break;
			case UnityEngine.RuntimePlatform.Android:
				this.AddParameter("type", "GCM");
				break;
			default:
				this.AddParameter("type", "NONE");
				break;
			}
		}

		public override bool ReadResponse()
		{
			// Success here means only that the server reported no error, because the reply carries
			// no data.
			return !this.HasError();
		}
	}
	public class SetInventoryRequest : INetworkRequest
	{
		public SetInventoryRequest(State state, string clientedition, string hashInventoryString, bool isModification, bool sendNiknameIfAvailable = true) : base(state, "setinventory")
		{
			Magic.Game.Common.Profile.XmlProfile currentProfile = State.Get<ProfileManager>().CurrentProfile;
			// Passing false for sendNiknameIfAvailable leaves the nickname out even for a
			// non-default profile.
			if (sendNiknameIfAvailable && !currentProfile.IsDefaultProfile)
			{
				this.AddParameter("nick", currentProfile.Player.Nickname);
			}
			this.AddParameter("devicehash", Logger.GetDevice().GetHash());
			this.AddParameter("installationid", Logger.GetInstallationId());
			this.AddParameter("edition", clientedition);
			this.AddParameter("inventory", hashInventoryString);
			this.AddParameter("ismodification", isModification);
		}

		public override bool ReadResponse()
		{
			return this.HasError();
		}
	}
	public class VirtualPurchaseRequest : INetworkRequest
	{
		public VirtualPurchaseRequest(State state, string clientEdition, InAppInventory.TransferRecord buySportcoinResult) : base(state, "virtualpurchase")
		{
			Magic.Game.Common.Profile.XmlProfile currentProfile = State.Get<ProfileManager>().CurrentProfile;
			if (!currentProfile.IsDefaultProfile)
			{
				this.AddParameter("nick", currentProfile.Player.Nickname);
			}
			this.AddParameter("edition", clientEdition);
			this.AddParameter("devicehash", Logger.GetDevice().GetHash());
			this.AddParameter("installationid", Logger.GetInstallationId());
			// The transfer record is sent as two sides: DestId and DestCount as item and quantity,
			// SourceId and SourceCount as sourceitem and sourcequantity.
			this.AddParameter("item", buySportcoinResult.DestId);
			this.AddParameter("quantity", buySportcoinResult.DestCount);
			this.AddParameter("sourceitem", buySportcoinResult.SourceId);
			this.AddParameter("sourcequantity", buySportcoinResult.SourceCount);
			this.AddParameter("timestamp", buySportcoinResult.Timestamp);
		}

		public override bool ReadResponse()
		{
			return this.HasError();
		}
	}
	public partial class NicknameCodec
	{
		/// <summary>
		/// Public so InventorySerializer can use the same cipher directly for binary data.
		/// </summary>
		public ByteCipher encryptionManager;

		private string playerId;

		/// <summary>
		/// The key is the device identifier followed by playerId, UTF-8 encoded, hashed by
		/// ByteHasher and turned into text by TextEncoder, and the ASCII bytes of that text become
		/// the ByteCipher key. When deviceUDID is set, or on iPhone, the identifier is replaced by
		/// fixed text decoded from a new 24-byte array, so the key then depends on playerId alone.
		/// </summary>
		public NicknameCodec(string playerId, bool deviceUDID)
		{
			string text = UnityEngine.SystemInfo.deviceUniqueIdentifier;
			if (deviceUDID || UnityEngine.Application.platform == UnityEngine.RuntimePlatform.IPhonePlayer)
			{
				byte[] array = new byte[24];
				text = System.Text.Encoding.UTF8.GetString(array, 0, array.Length);
			}
			string s = text + playerId;
			byte[] bytes = System.Text.Encoding.UTF8.GetBytes(s);
			byte[] array2;
			RuntimeFlags.ByteHasher.Compute(out array2, bytes, bytes.Length);
			string str = RuntimeFlags.TextEncoder.ToText(array2);
			this.encryptionManager = new ByteCipher(System.Text.Encoding.ASCII.GetBytes(str));
			this.playerId = playerId;
		}

		public string GetPlayerId()
		{
			return this.playerId;
		}

		/// <summary>
		/// Null or empty input gives an empty string. Otherwise the text is Base64-decoded,
		/// decrypted, then read as UTF-8, and bad Base64 throws FormatException.
		/// </summary>
		public string Decode(string str)
		{
			if (string.IsNullOrEmpty(str))
			{
				return string.Empty;
			}
			byte[] bytes = Convert.FromBase64String(str);
			byte[] bytes2 = this.encryptionManager.Decrypt(bytes, 0);
			return System.Text.Encoding.UTF8.GetString(bytes2, 0, bytes2.Length);
		}

		/// <summary>
		/// The text is encoded as ASCII, so characters outside ASCII become '?' before encryption.
		/// Empty input gives an empty string instead of encrypted output.
		/// </summary>
		public string Encode(string str)
		{
			byte[] bytes = new System.Text.ASCIIEncoding().GetBytes(str);
			if (bytes == null || bytes.Length == 0)
			{
				return string.Empty;
			}
			byte[] inArray = this.encryptionManager.Encrypt(bytes, 0);
			return Convert.ToBase64String(inArray);
		}
	}
	public partial class InventorySerializer
	{
		private NicknameCodec deviceAndPlayerBasedSecure;

		public InventorySerializer(string playerId, bool deviceUDID)
		{
			this.deviceAndPlayerBasedSecure = new NicknameCodec(playerId, deviceUDID);
		}

		public string GetPlayerId()
		{
			return this.deviceAndPlayerBasedSecure.GetPlayerId();
		}

		/// <summary>
		/// Reverses Serialize: Base64-decode, decrypt with the shared cipher, then
		/// protobuf-deserialize. Any failure, such as bad Base64 or data that was encrypted under a
		/// different key and so is not valid protobuf, is logged with the inner exception's message
		/// and returns null instead of throwing.
		/// </summary>
		public T Deserialize<T>(string str) where T : class
		{
			try
			{
				byte[] bytes = Convert.FromBase64String(str);
				byte[] bytes2 = this.deviceAndPlayerBasedSecure.encryptionManager.Decrypt(bytes, 0);
				System.IO.MemoryStream input = new System.IO.MemoryStream(bytes2, 0, bytes2.Length);
				return ProtoBuf.Serializer.Deserialize<T>(input);
			}
			catch (Exception ex)
			{
				Logger.LogException(string.Format("PlayerBasedSecureSerializer.Deserialize<{0}>: deserialization failed:", typeof(T).Name), ex, null);
				if (ex.InnerException != null)
				{
					Logger.LogError("InnerException:\n" + ex.InnerException.Message, null);
				}
				return default(T);
			}
		}

		/// <summary>
		/// Protobuf-serializes the object, encrypts the bytes with the cipher built from device and
		/// player id, and returns Base64. Unlike Deserialize, exceptions from here reach the
		/// caller.
		/// </summary>
		public string Serialize<T>(T encrypteeObject)
		{
			string result;
			using (System.IO.MemoryStream memoryStream = new System.IO.MemoryStream())
			{
				ProtoBuf.Serializer.Serialize<T>(memoryStream, encrypteeObject);
				byte[] inArray = memoryStream.ToArray();
				byte[] inArray2 = this.deviceAndPlayerBasedSecure.encryptionManager.Encrypt(inArray, 0);
				result = Convert.ToBase64String(inArray2);
			}
			return result;
		}
	}
}
