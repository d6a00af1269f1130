using i;

namespace Game2
{
	/// <summary>
	/// "playercuprank": the cup standing of one player (nickname). Results: 0 = points,
	/// 1 = position.
	/// </summary>
	public class PlayerCupRankRequest : INetworkRequest
	{
		public int Points;

		public int Position;

		public PlayerCupRankRequest(State state, string nickname) : base(state, "playercuprank")
		{
			this.AddParameter("nickname", nickname);
		}

		public bool HasFailed()
		{
			return this.HasError();
		}

		public override bool ReadResponse()
		{
			if (this.HasError())
			{
				return false;
			}
			this.ReadResult(0, out this.Points);
			this.ReadResult(1, out this.Position);
			return true;
		}
	}

	/// <summary>
	/// "globalcuprank": the cup standing of the player's whole division (nickname names the
	/// player). Results: 0 = points, 1 = position.
	/// </summary>
	public class GlobalCupRankRequest : INetworkRequest
	{
		public int Points;

		public int Position;

		public GlobalCupRankRequest(State state, string nickname) : base(state, "globalcuprank")
		{
			this.AddParameter("nickname", nickname);
		}

		public bool HasFailed()
		{
			return this.HasError();
		}

		public override bool ReadResponse()
		{
			if (this.HasError())
			{
				return false;
			}
			this.ReadResult(0, out this.Points);
			this.ReadResult(1, out this.Position);
			return true;
		}
	}
}
