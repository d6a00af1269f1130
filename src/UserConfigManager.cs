using UnityEngine;
using Magic.Game.Common.User;

/// <summary>
/// Holds the user configuration; all behaviour comes from the base manager.
/// </summary>
public partial class UserConfigManager : GameConfigManager<Magic.Game.Common.User.XmlUserConfig>
{
	/// <summary>
	/// Initializes a new instance of the <see cref="UserConfigManager"/> class.
	/// </summary>
	public UserConfigManager()
	{
	}
}
