/// <summary>
/// Log channels. Each can be switched on in the local settings (XmlLocalSettingsApp.GsLogCategories,
/// indexed in this order); warnings and errors are written whatever the channel.
/// </summary>
public enum LogCat
{
	DEFAULT,
	ACHIEVEMENTS,
	BUILD,
	DIGA,
	DLC,
	ECONOMY,
	FACEBOOK,
	GAMEPLAY,
	GUI,
	HUD,
	IN_APP_PURCHASE,
	MENU,
	NETWORK,
	PERFORMANCE,
	PHYSICS,
	PLUGINS,
	STATE,
	STREAMING,
	TRACKING,
	TRACK_ACTIVATION,
	WEB
}
