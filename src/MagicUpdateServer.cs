/// <summary>
/// The update server the local settings select (XmlLocalSettingsApp.GsUpdateServer).
/// </summary>
public enum MagicUpdateServer
{
	DEV,
	LIVE,
	TEST
}
