namespace Data.Models
{
	/// <summary>
	/// The player's standing in one competition (as "competitionranks" sends it, protobuf): place
	/// and best time so far, whether that qualifies, whether the player is entered without
	/// qualifying, and whether the competition is running.
	/// </summary>
	[ProtoBuf.ProtoContract]
	public class CompetitionRank
	{
		/// <summary>The place (1 is first; 0 is none).</summary>
		[ProtoBuf.ProtoMember(1)]
		public int CurrentStage;

		/// <summary>The best time in milliseconds (0 is none).</summary>
		[ProtoBuf.ProtoMember(2)]
		public int CurrentTime;

		[ProtoBuf.ProtoMember(3)]
		public bool Qualified;

		[ProtoBuf.ProtoMember(4)]
		public bool AutoEntry;

		[ProtoBuf.ProtoMember(5)]
		public bool IsActive;

		public int aSx { get { return this.CurrentStage; } }

		public int aSY { get { return this.CurrentTime; } }

		public bool aSw { get { return this.Qualified; } }
	}
}
