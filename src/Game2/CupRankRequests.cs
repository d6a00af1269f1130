using i;

namespace Game2
{
	/// <summary>
	/// A cup standing asked for by the player's nickname. Results: 0 = points, 1 = position.
	/// </summary>
	public abstract class CupRankRequest : INetworkRequest
	{
		public int Points;

		public int Position;

		protected CupRankRequest(State state, string command, string nickname) : base(state, command)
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

	/// <summary>"playercuprank": the cup standing of one player.</summary>
	public class PlayerCupRankRequest : CupRankRequest
	{
		public PlayerCupRankRequest(State state, string nickname) : base(state, "playercuprank", nickname)
		{
		}
	}

	/// <summary>"globalcuprank": the cup standing of the player's whole division.</summary>
	public class GlobalCupRankRequest : CupRankRequest
	{
		public GlobalCupRankRequest(State state, string nickname) : base(state, "globalcuprank", nickname)
		{
		}
	}
}
