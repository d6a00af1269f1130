/*
 * Sets up the game application. It passes the connection and asset-replacement managers to
 * Parent.e, and on Initialize it reads a version hash, picks a device quality level, fills
 * localizer variables, applies sound volumes and links the menu and play modes to each other.
 * DetectDeviceQuality sets the static Quality that ApplySoundSettings later reads, so detection
 * has to run first. Startup and each mode switch send IGA data, and Android builds with valid
 * license keys also start a license check whose result arrives in OnLicenseFeedback.
 */
using Frontend.IGA;
using Magic.Game.Common.User;
using Magic.Gui;
using Magic.Gui.Unity.Controls;
using System;
using UnityEngine;

public class MagicGame : MagicApplication {
	/// <summary>
	/// Null until DetectDeviceQuality finds a match, and it stays null when the config section or a
	/// match is missing.
	/// </summary>
	public static XmlAppQuality Quality;
	
	//--------------------------------------------------------------------------
	public MagicGame()
	{
	}
	
	//--------------------------------------------------------------------------
	public override void RegisterServices()
	{
		base.RegisterServices();
		
		Parent.e(State.ar<StateConnectionManager>());
		Parent.e(State.ar<AssetReplacementManager>());
	}
	
	//--------------------------------------------------------------------------
	public override void Initialize()
	{
		base.Initialize();
		if (ahg.WatchdogStub != null) {
			string hash = ahg.WatchdogStub.a("versionhash");

			// The hash is accepted only when it is not empty and not the literal "OK"; any other
			// value is only logged.
			if (hash.Length > 0 && hash != "OK") {
			    global::Client.Logger.B("got versionhash " + hash, null);
				State.ar<GameArgumentsBase>().ValidVersionHash = true;
				State.ar<GameArgumentsBase>().VersionHash = hash;
			}
			else
			{
				global::Client.Logger.B("got no versionhash " + hash, null);
			}
		}
		
		// Has to come before ApplySoundSettings, whose Android priority reads Quality.
		DetectDeviceQuality();
		UpdateLocalizerVariables();
		
		ApplySoundSettings();
		
		ControlNode.aR().d(State.ar<StateConnectionManager>());
		ControlNode.aR().d(State.ar<AssetReplacementManager>());
		State.ar<AssetReplacementManager>().Edition = State.ar<GameArgumentsBase>().Edition.Id;
		ControlNode.aR().d(State.ar<MenuBarManager>());
		ControlNode.aR().d(State.ar<GameDataManager>());
		
		// Each mode's exit action points here, so every switch between menu and play goes through
		// GotoMenuMode or GotoPlayMode.
		State.ar<ModeMenu>().GotoModePlayAction = GotoPlayMode;
		State.ar<ModePlay>().GotoModeMenuAction = GotoMenuMode;
		
		global::Client.Logger.B(LogCat.DIGA, "sending IGA data", null);
		State.ar<AdManagerIga>().am();
		
		// Runs only for an Android target with valid license keys. It passes on the product
		// identifier, the device identifier and the public key.
		if (global::Client.Logger.C() == MagicBuildTarget.Android && global::BuildConfiguration.LicenseKeys.IsKeyValid) {
			string package = State.ar<ApplicationArguments>().Package.ProductIdentifier;
			string licenseData = global::BuildConfiguration.LicenseKeys.PublicKey;
			ControlNode.aR().d(State.ar<LicensePluginManager>());
			State.ar<LicensePluginManager>().A(package, SystemInfo.deviceUniqueIdentifier, licenseData);
		}
		global::Client.Logger.A(LogCat.PHYSICS, "hardware info: " + global::Client.Logger.GetDevice().a());
		global::Client.Logger.A(LogCat.PHYSICS, "device model: " + UnityEngine.SystemInfo.deviceModel);
		global::Client.Logger.A(LogCat.PHYSICS, "device name: " + UnityEngine.SystemInfo.deviceName);
		global::Client.Logger.A(LogCat.PHYSICS, "device type: " + UnityEngine.SystemInfo.deviceType);
	}
	
	//--------------------------------------------------------------------------
	public override void OnLicenseFeedback(object o, ref bool p)
	{
		base.OnLicenseFeedback(o, ref p);
				
		// Only LicensePluginManager.jg feedback reaches the feedback state, and its Bfw value sets
		// CanRetry.
		LicensePluginManager.jg q = o as LicensePluginManager.jg;
		if (q != null) {
			StateLicenseFeedback r = State.ar<StateLicenseFeedback>();
			if (r.au()) {
				r.b();
			}
			r.CanRetry = q.Bfw;
			this.d(r);
		}
	}
	
	//--------------------------------------------------------------------------
	public override void UpdateOrdered()
	{
		base.UpdateOrdered();
		
		// F9 calls RestartGame only while toggle aic is enabled and B() is true.
		if (!global::Client.Logger.IsEnabled(global::RuntimeFlags.FeatureToggles.aic) || !B() || !UnityEngine.Input.GetKeyDown(KeyCode.F9)) {
			return;
		}
		
		this.RestartGame();
	}
	
	//--------------------------------------------------------------------------
	public virtual void GotoMenuMode()
	{
		int raceType = State.ar<UserConfigManager>().Config.RaceType;
		// A non-zero race type clears the menu's TournamentInfo before the switch.
		if (raceType != 0x0) {
			State.ar<ModeMenu>().TournamentInfo = null;
		}
		
		this.b<ModeMenu>(0x0);
		
		
		// IGA data is sent again only when State.aR<AdManagerIga>() is true.
		if (State.aR<AdManagerIga>())
			State.ar<AdManagerIga>().am();
	}
	
	//--------------------------------------------------------------------------
	public virtual void GotoPlayMode()
	{	
		this.b<ModePlay>(0x0);
		
		if (State.aR<AdManagerIga>())
			State.ar<AdManagerIga>().am();
	}
	
	//--------------------------------------------------------------------------
	public void RestartGame()
	{
		// Localizer variables are rebuilt before Reload, so the reload picks up the current
		// language and edition.
		this.UpdateLocalizerVariables();
		global::Client.Localizer.Reload();
		Control.Relocalize(ControlNode.aR());
	}
	
	//-----------------------------------------------------------------------
	private float _QueryVolume(string soundGroupId)
	{
		// Checks the user config first, then the app config defaults, then falls back to 1.0. A
		// user with no MUSIC entry and a default of 0.6 gets 0.6.
		Magic.Game.Common.User.SoundGroupPair soundVolume = 
			State.ar<UserConfigManager>().Config.SoundVolumes.Find(o => o.Id == soundGroupId) ??
			global::BuildConfiguration.AppConfigStore.GetSection<XmlUserConfig>().SoundVolumes.Find(o => o.Id == soundGroupId);
		return soundVolume != null ? soundVolume.Value : 1.0f;
	}

	//-----------------------------------------------------------------------
	public void ApplySoundSettings()
	{
		AudioListener.volume = _QueryVolume("VOLUME");
		
		SoundGroupManager soundGroupManager = State.ar<SoundGroupManager>();
		// Each group's volume is looked up by the enum name of that group.
		float ambienceVolume = (float)_QueryVolume (SoundGroupManager.SoundGroup.AMBIENCE.ToString ());
		soundGroupManager.a(SoundGroupManager.SoundGroup.AMBIENCE, ambienceVolume);
		soundGroupManager.a(SoundGroupManager.SoundGroup.MUSIC, _QueryVolume(SoundGroupManager.SoundGroup.MUSIC.ToString()));
		soundGroupManager.a(SoundGroupManager.SoundGroup.PLAYER, _QueryVolume(SoundGroupManager.SoundGroup.PLAYER.ToString()));

		if (UnityEngine.Application.platform == RuntimePlatform.Android)
		{
			int qualityLevel = 2;   // if the device quality is unknown, assume level 2
			if (Quality != null)
			{
				qualityLevel = MagicGame.Quality.Level;
			}
			// Level 0 or below gives priority 0, level 1 gives 1, and above 2 gives 2. Exactly 2,
			// which includes the unknown case, leaves GlobalPriority unchanged.
			if (qualityLevel < 1)
			{
				soundGroupManager.GlobalPriority = 0;
			}
			else if (qualityLevel < 2)
			{
				soundGroupManager.GlobalPriority = 1;
			}
			else if (qualityLevel > 2)
			{
				soundGroupManager.GlobalPriority = 2;
			}
		}
	}
	
	//--------------------------------------------------------------------------
	private void DetectDeviceQuality()
	{
		global::Client.Logger.B(LogCat.PHYSICS, "HW: Model=" + global::Client.DeviceInfo.GetDeviceModel(), null);
		global::Client.Logger.B(LogCat.PHYSICS, "HW: Cpu=" + global::Client.DeviceInfo.GetCpuInfo(), null);
		string cpuFrequencyString = global::Client.DeviceInfo.GetMaxCpuFrequency();
		// An empty frequency string counts as 0.
		int cpuFrequency = (cpuFrequencyString != string.Empty) ? Convert.ToInt32(cpuFrequencyString) : 0;
		global::Client.Logger.B(LogCat.PHYSICS, "HW: CpuFreq=" + cpuFrequency, null);
		global::Client.Logger.B(LogCat.PHYSICS, "HW: Width=" + UnityEngine.Screen.width, null);
		global::Client.Logger.B(LogCat.PHYSICS, "HW: Height=" + UnityEngine.Screen.height, null);
		
		// Without the device-quality section, Quality keeps whatever value it already had.
		if (!global::BuildConfiguration.AppConfigStore.HasSection<XmlAppSectionDeviceQuality>()) {
			return;
		}
		
		XmlAppSectionDeviceQuality deviceQuality = global::BuildConfiguration.AppConfigStore.GetSection<XmlAppSectionDeviceQuality>();
		// Matches by device model first, then falls back to CPU info, frequency and screen size.
		Quality = deviceQuality.GetQualityByDevice(global::Client.DeviceInfo.GetDeviceModel());
		global::Client.Logger.B("device info: Model=" + global::Client.DeviceInfo.GetDeviceModel() + ", Cpu=" + global::Client.DeviceInfo.GetCpuInfo() + ", freq=" + cpuFrequency + ", width=" + UnityEngine.Screen.width + ", height=" + UnityEngine.Screen.height, null);
		if (Quality != null) {
			global::Client.Logger.B("found quality by device, quality = " + Quality.Level, null);
		} else {
			Quality = deviceQuality.GetQualityBySpecs(global::Client.DeviceInfo.GetCpuInfo(), cpuFrequency, UnityEngine.Screen.width, UnityEngine.Screen.height);
			if (Quality != null) {
				global::Client.Logger.B("found quality by specs, quality = " + Quality.Level, null);
			}
		}
		if (Quality == null) {
			global::Client.Logger.B("could not find device quality setting", null);
		}
	}
	
	//--------------------------------------------------------------------------
	private void UpdateLocalizerVariables()
	{
		XmlUserConfig userConfig = State.ar<UserConfigManager>().Config;
		GameArgumentsBase gameArguments = State.ar<GameArgumentsBase>();
		XmlAppEdition edition = gameArguments.Edition;
		// Clearing first leaves only these five variables after each call, so RestartGame reloads
		// with exactly the current values.
		global::Client.Localizer.ClearVariables();
		global::Client.Localizer.SetVariable("language", userConfig.Language);
		global::Client.Localizer.SetVariable("edition", edition.Id);
		global::Client.Localizer.SetVariable("platform", Enum.GetName(typeof(MagicBuildTarget), global::Client.Logger.C()));
		global::Client.Localizer.SetVariable("package", gameArguments.PackageTemplateId);
		global::Client.Localizer.SetVariable("updateserver", UpdateManager.UpdateBaseUrl);
	}
}
