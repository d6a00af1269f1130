namespace RuntimeFlags
{
	/// <summary>
	/// Runtime feature flags. All are off unless the local settings switch them on
	/// (XmlLocalSettingsApp.GsRuntimeFlags, indexed in this order); Logger.IsEnabled reads them.
	/// Names with an underscore belong to the flag group named by the part before it.
	/// </summary>
	public enum FeatureToggles
	{
		DevMode,
		DevModeEnableAllTracks,
		DevModeUseLocalTrackActivationXml,
		DebugTools,
		EconomyDebugClock,
		EnableChristmas,
		ForceCompleteRace,
		InAppBillingDebugging,
		ShowFrameNumbers,
		SimulateLoadDelay,
		UnlockLevels,
		aiH,
		aic,
		aie,
		aij,
		ANDROID_LICENSING,
		ENABLE_LOCAL_DEPLOYMENT,
		ENABLE_IAB_SKIP
	}
}
