/// <summary>
/// The player a build is made for. Dev is the developer build that is started by the updater;
/// Logger.GetBuildTarget never reports it for a player started on its own.
/// </summary>
public enum MagicBuildTarget
{
	StandaloneWindows,
	StandaloneOSXIntel,
	StandaloneLinux,
	WebPlayerStreamed,
	iPhone,
	Android,
	Dev,
	UNKNOWN
}
