/*
 * Completes achievements whose server-synced progress now meets their target, granting XP through
 * XpManager. The one-time pass in TryProcessAchievements waits for two signals: an observer
 * registration token and the XP manager becoming ready. It runs only for the default profile.
 * Later profile changes call ProcessAchievements directly.
 */
using System.Collections.Generic;
using UnityEngine;

public class GameAchievementManager : AchievementManager
{
	private List<XpManager> observedXpManagers = new List<XpManager>();

	private bool receivedLatest;

	private bool xpManagerReady;

	private bool processed;

	public GameAchievementManager()
	{ }

	public override void Initialize()
	{
		base.Initialize();

		ObserveAllRequestedManagers(observedXpManagers, _ => {
			xpManagerReady = true;
			Timer.Start(TryProcessAchievements, 1);
		}, _ => { });
	}

	/// <summary>
	/// Consumes the achievement XP for value, passes it through the bonus charge, grants the result
	/// as achievement XP and returns that granted amount.
	/// </summary>
	protected override int ComputeBonus(int value = -1)
	{
		XpManager xpManager = getManager<XpManager>();

		int num = xpManager.ConsumeAchievementXp(value);

		num = xpManager.ChargeBonusXp(num);
		xpManager.GrantXp(num, XpManager.XpSource.Achievement, true);
		return num;
	}

	public override void HandleEvent(object message, ref bool handled)
	{
		base.HandleEvent(message, ref handled);

		if (message is ProfileManager.ProfileChangedEvent2)
		{
			ProcessAchievements();
		}
		else if (message is AchievementObserver.RegistrationToken)
		{
			receivedLatest = true;
			TryProcessAchievements();
		}
	}

	protected void ProcessAchievements()
	{
		Client.Logger.A(LogCat.ACHIEVEMENTS, "Achievements updated");
		List<AchievementTri> achInstances = getManager<AchievementObserver>().AchInstances;

		bool flag = false;
		foreach (AchievementTri current in achInstances)
		{
			current.TryApplyServerProgress();
			if (current != null && TryApplyBonus(current))
			{
				Client.Logger.A(LogCat.ACHIEVEMENTS, "Triggering achievement " + current.B() + ", because it reached the value since server sync");
				current.Complete();
				flag = true;
			}
		}
		// Persists only when at least one achievement completed in this pass.
		if (flag)
		{
			getManager<OfflineProfileManager>().UnsafePersistCurrentProfile();
		}
	}

	private void TryProcessAchievements()
	{
		if (processed)
		{
			return;
		}
		if (!getManager<ProfileManager>().CurrentProfile.IsDefaultProfile)
		{
			return;
		}
		// Whichever of the two signals arrives second starts the pass; processed limits it to once
		// per instance.
		if (receivedLatest && xpManagerReady)
		{
			processed = true;
			List<AchievementTri> achInstances = getManager<AchievementObserver>().AchInstances;
			foreach (AchievementTri current in achInstances)
			{
				current.TryApplyServerProgress();
			}

			ProcessAchievements();
		}
	}
}
