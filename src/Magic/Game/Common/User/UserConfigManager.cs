namespace Magic.Game.Common.User
{
	/// <summary>
	/// The user config manager as the framework names it: the same manager as the game's
	/// UserConfigManager (the services registry makes one instance for both names).
	/// </summary>
	public class UserConfigManager : global::UserConfigManager
	{
	}
}
