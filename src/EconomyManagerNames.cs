/// <summary>Other names the callers use for EconomyManager members.</summary>
public static class EconomyManagerNames
{
	/// <summary>True when the item id is one of the avatar items (IsItemAvatar).</summary>
	public static bool IsAvatarItem(this EconomyManager economy, string itemId) { return economy.IsItemAvatar(itemId); }
	public static bool g(this EconomyManager economy, string itemId) { return economy.IsItemAvatar(itemId); }
}
