using i;

namespace Game2
{
	/// <summary>
	/// "friend": adds a player to (add) or removes one from the private friend list. Results:
	/// 0 = 1 if the server did it, 1 = 1 if the player was already in the list.
	/// </summary>
	public class FriendRequest : INetworkRequest
	{
		public bool Success;

		public bool AlreadyInList;

		public FriendRequest(State state, string friendName, bool add) : base(state, "friend")
		{
			this.AddParameter("friend", friendName);
			this.AddParameter("add", add);
		}

		public override bool ReadResponse()
		{
			if (this.HasError())
			{
				return false;
			}
			int value;
			this.ReadResult(0, out value);
			this.Success = value == 1;
			this.ReadResult(1, out value);
			this.AlreadyInList = value == 1;
			return true;
		}
	}
}
