/*
 * Top-level game object that wires platform services at startup and polls the offline profile for
 * timed point entries. Initialize registers managers and plugins based on the platform and the
 * game settings. When the edition enables billing, OnLateEnable picks an in-app billing manager
 * through SelectIabManager. UpdateOrdered runs CheckPendingPoints on a 30-second real-time
 * interval; that method uses offlineProfileManager, which Initialize assigns, so Initialize must
 * run before the first update. After queue processing, OnQueueProcessed schedules the calendar,
 * achievement-config and notification states.
 */
using System;
using UnityEngine;

public class Game : MagicGame
{
	/// <summary>
	/// Seconds of real time between pending-point checks, measured with Time.realtimeSinceStartup,
	/// so time scaling doesn't stretch it.
	/// </summary>
	private const float PendingPointsCheckInterval = 30f;

	public IabManager IabManager;

	private float lastRealtime;

	private float elapsedSinceCheck;

	private OfflineProfileManager offlineProfileManager;

	/// <summary>
	/// Set from outside to turn the check on or off; lastCheckPendingPts keeps the previous value
	/// so a toggle is acted on at once instead of waiting for the interval.
	/// </summary>
	public bool CheckPendingPts;

	private bool lastCheckPendingPts;

	public override string ProfileExchangeServer
	{
		get { return "http://192.168.1.8:8000/sc16m/server"; }
	}

	/// <summary>
	/// Schedules notifications synchronously before the base registration, then closes the billing
	/// plugin if OnLateEnable selected one.
	/// </summary>
	public override void RegisterServices()
	{
		Parent.e(getManager<AdManagerIga>());

		StateScheduleNotifications stateScheduleNotifications = getManager<StateScheduleNotifications>();
		stateScheduleNotifications.RunToCompletion();

		base.RegisterServices();

		if (IabManager != null)
		{
			IabManager.ClosePlugin();
		}
	}

	protected override void OnLateEnable()
	{
		base.OnLateEnable();

		ControlNode.aR().d(getManager<AdManagerIga>());

		XmlGameEdition gameEdition = getManager<GameArgumentsBase>().Edition
			as XmlGameEdition;
		
		StateCheckCountry stateCheckCountry = getManager<StateCheckCountry>();
		// Only billing editions get a billing manager, and then the country check is chained into
		// economy initialization; otherwise its NextState stays as configured.
		if (gameEdition.InAppBilling)
		{
			IabManager = SelectIabManager();
			ControlNode.aR().d(IabManager);
			IabManager.Initialize();
			ControlNode.aR().d(getManager<EconomyManager>());

			stateCheckCountry.NextState = getManager<StateInitEconomy>();
		}
		
		d(stateCheckCountry);
	}

	/// <summary>
	/// With no real-currency articles in the shop config, the null manager is used on every
	/// platform; otherwise iPhone gets the iOS manager and every other platform the Android one.
	/// </summary>
	protected IabManager SelectIabManager()
	{
		IabManager originalIabManager;
		if (!BuildConfiguration.AppConfigStore.GetSection<XmlShop>().HasRealCurrencyArticles)
		{
			originalIabManager = getManager<IabNullManager>();
		}
		else if (Application.platform == RuntimePlatform.IPhonePlayer)
		{
			originalIabManager = getManager<IabIosManager>();
		}
		else
		{
			originalIabManager = getManager<IabAndroidManager>();
		}
		return originalIabManager;
	}

	public override void InitializeServices()
	{
		// Default profile and user config are selected before the app config is saved, and the
		// saved application arguments are restored afterwards.
		getManager<ProfileManager>().SelectDefaultProfile();
		getManager<UserConfigManager>().SelectDefaultUserConfig();
		BuildConfiguration.AppConfigStore.SaveWithoutBackup(true);
		getManager<ApplicationArguments>().SelectSavedApplicationArguments();
		// Resets the inventory of whichever manager SelectIabManager picks for this platform and
		// shop, independent of the IabManager field.
		IabManager iabManager = SelectIabManager();
		iabManager.ResetInventory();
	}

	public void CheckPendingPoints()
	{
		XmlGameOfflineProfile profile = offlineProfileManager.CurrentProfile as XmlGameOfflineProfile;
		DateTime now = DateTime.Now;
		DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, 0);
		// Walks backwards so RemoveAt leaves the lower, not-yet-visited indices unchanged.
		for (int i = profile.PendingPts.Count - 1; i >= 0; i--)
		{
			XmlGameOfflineProfile.PendingPt pendingPt = profile.PendingPts[i];
			// StartTimestamp is milliseconds since the Unix epoch, treated as UTC and converted to
			// local time to compare with DateTime.Now. Example: Duration 3600 with a start 20
			// minutes ago puts the end 40 minutes ahead, so the popup shows 00:40:00.
			DateTime start = epoch.AddMilliseconds(pendingPt.StartTimestamp).ToLocalTime();
			DateTime end = start.AddSeconds(pendingPt.Duration);
			if (end < now)
			{
				// Finished entries are dropped; entries that haven't started yet are kept
				// untouched.
				profile.PendingPts.RemoveAt(i);
			}
			else if (now >= start && now < end && !pendingPt.Notified)
			{
				TimeSpan remaining = new TimeSpan(Math.Abs((end - now).Ticks));
				string time = remaining.Hours.ToString("00") + ":"
					+ remaining.Minutes.ToString("00") + ":"
					+ remaining.Seconds.ToString("00");

				StateNotificationPopup.NotificationEntry entry = new StateNotificationPopup.NotificationEntry();
				entry.message = Client.Localizer.C("StateNotificationPopup.TextDesc.PtRunning")
					.Replace("%name%", pendingPt.GroupName)
					.Replace("%time%", time);
				entry.iconName = Client.Localizer.C("StateNotificationPopup.IconPath.PtRunning");
				getManager<StateNotificationPopup>().Enqueue(entry);
				// Marks the entry so its running popup is queued once, not on every check.
				pendingPt.Notified = true;
			}
		}
		// Saves the profile on every call, including when nothing changed.
		offlineProfileManager.UnsafePersistCurrentProfile();
	}

	public override void UpdateOrdered()
	{
		base.UpdateOrdered();

		// On the first update lastRealtime is 0, so all time since startup counts. Example: if
		// CheckPendingPts is switched on 12 seconds after the last check, flag is true, so the
		// check runs at once and the timer restarts; switching it off also restarts the timer but
		// skips the check.
		float num = Time.realtimeSinceStartup - lastRealtime;
		lastRealtime = Time.realtimeSinceStartup;
		elapsedSinceCheck += num;
		bool flag = CheckPendingPts != lastCheckPendingPts;
		lastCheckPendingPts = CheckPendingPts;
		if (elapsedSinceCheck >= PendingPointsCheckInterval || flag)
		{
			elapsedSinceCheck = 0f;
			if (CheckPendingPts)
			{
				CheckPendingPoints();
			}
		}
	}

	public override void Initialize()
	{
		base.Initialize();

		CheckPendingPts = false;
		lastCheckPendingPts = false;
		lastRealtime = 0f;
		elapsedSinceCheck = 0f;
		offlineProfileManager = getManager<OfflineProfileManager>();
		getManager<SoundGroupManager>().setVolume(SoundGroupManager.SoundGroup.MUSIC, 0.5f);
		XmlGameSettings gameSettings = getManager<GameArgumentsBase>().GameSettings
			as XmlGameSettings;
		getManager<FbPluginManager>().Call("init", new[] { gameSettings.FbAppId });
		if (Application.platform == RuntimePlatform.Android)
		{
			if (Client.Logger.agC)
			{
				getManager<AudioPluginManager>().SetSoundGroupManagerMute = false;
			}
			getManager<AudioPluginManager>().InitializePlugin(1000);
		}
		// Analytics and tracking start only when their settings are filled in; HasOffers needs
		// both the key and the advertiser id.
		if (!string.IsNullOrEmpty(gameSettings.FlurryId))
		{
			aK<GameFlurryPluginManager>();
			getManager<GameFlurryPluginManager>().OnStartSession(gameSettings.FlurryId);
		}
		if (!string.IsNullOrEmpty(gameSettings.HasOffersKey)
			&& !string.IsNullOrEmpty(gameSettings.HasOffersAdvertiserId))
		{
			getManager<HasOffers>().InitializeTracking(gameSettings.HasOffersAdvertiserId, gameSettings.HasOffersKey);
		}
		if (Application.platform == RuntimePlatform.IPhonePlayer)
		{
			aK<PushMessageIosManager>();
		}
		else
		{
			aK<PushMessageAndroidManager>();
		}
		aK<StateServerTimeManager>();

		aK<AchievementManager>();
		aK<AchievementObserver>();
		// OnQueueProcessed runs as a post-process action each time the queue manager finishes
		// processing.
		getManager<StateQueueManager>().AddToPostProcessActions(OnQueueProcessed);

		aK<PromptManager>();
		aK<StateQueueManager>();
		aK<StateIga>();
		aK<XpManager>();

		getManager<StateNotificationPopup>().RecreateDialog();

		if (App.Automation.AutomationRunner.IsRequested())
		{
			aK<App.Automation.AutomationRunner>();
		}

		// Network transfer is set up only when Client.Logger.C() is neither the iPhone nor the
		// Android build target.
		bool flag = !(Client.Logger.C() == MagicBuildTarget.iPhone
			|| Client.Logger.C() == MagicBuildTarget.Android);

		if (flag)
		{
			getManager<StateNetworkTransfer>().AddEditionCommand();
			aK<StateNetworkTransfer>();
		}
	}

	/// <summary>
	/// While RealtimeSinceLastCalendar is positive, the handler re-enqueues itself to retry on a
	/// later pass. Once it is zero or less, the calendar, achievement config and notification
	/// states are queued in that order.
	/// </summary>
	private void OnQueueProcessed(StateQueueManager stateQueueManager)
	{
		if (getManager<StateGameMenuActivateTracks>().RealtimeSinceLastCalendar > 0.0)
		{
			getManager<StateQueueManager>().Enqueue(OnQueueProcessed);
		}
		else
		{
			stateQueueManager.Enqueue(getManager<StateGetCompetitionCalendar>());
			stateQueueManager.Enqueue(getManager<StateGetAchievementConfig>());
			stateQueueManager.Enqueue(getManager<StateScheduleNotifications>());
		}
	}
}
