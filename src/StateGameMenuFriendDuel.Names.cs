using Game2;

/// <summary>Other names the callers use for StateGameFriendDuel members.</summary>
public partial class StateGameMenuFriendDuel
{
	/// <summary>Stores a friend group the network transfer brought (AddGroup).</summary>
	public void OnNetworkTransfer(FriendGroup group) { AddGroup(group); }

	/// <summary>Open challenges from the current opponent to the local player (CountPendingDuels).</summary>
	public int GetFriendDuelCount() { return CountPendingDuels(); }
}
