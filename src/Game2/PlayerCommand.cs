using i;

namespace Game2
{
	/// <summary>
	/// "player": sends the player's location kept offline and answers the location the server keeps
	/// (result 0).
	/// </summary>
	public class PlayerCommand : INetworkRequest
	{
		public int Location;

		public PlayerCommand() : base(null, "player")
		{
			this.AddParameter("location", State.ar<ProfileManager>().CurrentProfile.Player.Location);
		}

		public override bool ReadResponse()
		{
			if (this.HasError())
			{
				return false;
			}
			this.ReadResult(0, out this.Location);
			return true;
		}
	}
}
