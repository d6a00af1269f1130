using System.Collections.Generic;
using i;
using Magic.Game.Common.User;

namespace Game2
{
	/// <summary>
	/// "tournamentinfo": the ranking of a qualifying (track, weather, game mode) or a tournament.
	/// Results: 0 = the ranking records, 1 = the international ranking records (each list read by
	/// RecordReader, each record as DuelChallengeRequest.Decode reads it).
	/// </summary>
	public class TournamentInfoRequest : INetworkRequest
	{
		public enum TournamentRequestKind
		{
			Default,
			WithLocations,
			Everyone
		}

		public List<RankingEntry> Ranking = new List<RankingEntry>();

		public List<RankingEntry> RankingInt = new List<RankingEntry>();

		public TournamentInfoRequest(State state, int tournamentId, int count, TournamentRequestKind kind) : base(state, "tournamentinfo")
		{
			this.AddParameter("tournamentid", tournamentId);
			this.AddParameter("count", count);
			this.AddParameter("kind", (int)kind);
		}

		public TournamentInfoRequest(State state, int trackId, int weather, int count, GameMode gameMode, TournamentRequestKind kind) : base(state, "tournamentinfo")
		{
			this.AddParameter("trackid", trackId);
			this.AddParameter("weather", weather);
			this.AddParameter("count", count);
			this.AddParameter("gamemode", (int)gameMode);
			this.AddParameter("kind", (int)kind);
		}

		public List<RankingEntry> RankEntries
		{
			get { return this.Ranking; }
		}

		public override bool ReadResponse()
		{
			if (this.HasError())
			{
				return false;
			}
			this.Ranking = TournamentInfoRequest.ReadRanking(this, 0);
			this.RankingInt = TournamentInfoRequest.ReadRanking(this, 1);
			return true;
		}

		/// <summary>The ranking records of one result.</summary>
		public static List<RankingEntry> ReadRanking(INetworkRequest request, int index)
		{
			List<RankingEntry> list = new List<RankingEntry>();
			string text;
			request.ReadResult(index, out text);
			RecordReader reader = new RecordReader(ref text);
			while (reader.MoveNext())
			{
				string record = reader.ReadString();
				if (record.Length > 0)
				{
					list.Add(DuelChallengeRequest.Decode(record));
				}
			}
			return list;
		}

		/// <summary>
		/// One player's entry in a ranking: nickname, edition, location (flag index), time in
		/// milliseconds, rank, points, level, percentage, text.
		/// </summary>
		[ProtoBuf.ProtoContract]
		public class RankingEntry
		{
			[ProtoBuf.ProtoMember(1)]
			public int installationId;

			/// <summary>The edition (app) the player plays.</summary>
			[ProtoBuf.ProtoMember(2)]
			public string provider;

			[ProtoBuf.ProtoMember(3)]
			public string nickname;

			/// <summary>The player's location (flag index).</summary>
			[ProtoBuf.ProtoMember(4)]
			public int providerType;

			[ProtoBuf.ProtoMember(5)]
			public string serverTimestamp;

			[ProtoBuf.ProtoMember(6)]
			public string comment;

			/// <summary>The race time in milliseconds.</summary>
			[ProtoBuf.ProtoMember(7)]
			public int Time;

			/// <summary>The place in the ranking (1 is first; 0 is none).</summary>
			[ProtoBuf.ProtoMember(8)]
			public int deviceType;

			/// <summary>Points (0 is none).</summary>
			[ProtoBuf.ProtoMember(9)]
			public int pool;

			[ProtoBuf.ProtoMember(10)]
			public int Level;

			/// <summary>A percentage shown with the entry (negative is none).</summary>
			[ProtoBuf.ProtoMember(11)]
			public float Percent = -1f;

			[ProtoBuf.ProtoMember(12)]
			public long Long;

			[ProtoBuf.ProtoMember(13)]
			public int Position;

			[ProtoBuf.ProtoMember(14)]
			public string NameHash;

			[ProtoBuf.ProtoMember(15)]
			public string ExtensionHash;

			// Other names the code uses for the fields above.
			public string Nickname { get { return this.nickname; } set { this.nickname = value; } }
			public string Name { get { return this.nickname; } set { this.nickname = value; } }
			public string name { get { return this.nickname; } set { this.nickname = value; } }
			public string arr { get { return this.nickname; } set { this.nickname = value; } }
			public string App { get { return this.provider; } set { this.provider = value; } }
			public string arp { get { return this.provider; } set { this.provider = value; } }
			public int Location { get { return this.providerType; } set { this.providerType = value; } }
			public int arR { get { return this.providerType; } set { this.providerType = value; } }
			public float timestamp { get { return this.Time; } set { this.Time = (int)value; } }
			public int time { get { return this.Time; } set { this.Time = value; } }
			public int art { get { return this.Time; } set { this.Time = value; } }
			public int Local { get { return this.Time; } set { this.Time = value; } }
			public int Index { get { return this.deviceType; } set { this.deviceType = value; } }
			public int ars { get { return this.deviceType; } set { this.deviceType = value; } }
			public int Value { get { return this.pool; } set { this.pool = value; } }
			public int aru { get { return this.pool; } set { this.pool = value; } }
			public int arV { get { return this.Level; } set { this.Level = value; } }
			public float arS { get { return this.Percent; } set { this.Percent = value; } }
			public string arT { get { return this.comment; } set { this.comment = value; } }
		}
	}
}
