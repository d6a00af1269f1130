/// <summary>
/// The kind of device the game runs on; Logger.GetPlatform derives it from the build target.
/// </summary>
public enum MagicPlatform
{
	STANDALONE,
	MOBILE,
	WEBPLAYER,
	FACEBOOK
}
