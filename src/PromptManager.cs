/*
 * Decides when to offer the rate-the-app and sale dialogs, using counters kept in
 * XmlGameUserConfig. Initialize builds both prompts, which bump their app-start counters (the rate
 * prompt only while enabled), then calls UserConfigManager.aM(). The rate prompt's thresholds grow
 * with each postponement through Fibonacci.
 */
using System;
using UnityEngine;

public class PromptManager : State
{
	public RatePrompt RateTheApp;

	public SalePrompt SaleDialog;

	public override void Initialize()
	{
		RateTheApp = new RatePrompt();
		SaleDialog = new SalePrompt();
		State.ar<UserConfigManager>().aM();
	}

	/// <summary>
	/// Returns seed times a Fibonacci number. Index 0 or 1 (or any lower index) gives seed, 2 gives
	/// 2*seed, 3 gives 3*seed and 4 gives 5*seed.
	/// </summary>
	public static int Fibonacci(int seed, int index)
	{
		if (index < 2)
		{
			return seed;
		}
		return Fibonacci(seed, index - 2) + Fibonacci(seed, index - 1);
	}

	public class SalePrompt
	{
		/// <summary>
		/// nach wie viel App-Starts soll der Dialog gezeigt werden
		/// </summary>
		private const int SaleAppStarts = 2;

		private XmlGameUserConfig userConfig;

		public SalePrompt()
		{
			userConfig = (XmlGameUserConfig)State.ar<UserConfigManager>().Config;
			userConfig.PromptSale.AppStarts++;
		}

		public bool ShouldShowSale()
		{
			if (State.ar<ProfileManager>().CurrentProfile.IsDefaultProfile)
			{
				return false;
			}
			// True only when the count is exactly 2, unlike CanShowSale's 2 or more; default
			// profiles never qualify.
			bool flag = userConfig.PromptSale.AppStarts == 2;
			return flag;
		}

		/// <summary>
		/// prüft ob der Sale-Dialog angezeigt werden kann
		/// </summary>
		public bool IsVisible() => CanShowSale();

		public bool CanShowSale()
		{
			if (State.ar<ProfileManager>().CurrentProfile.IsDefaultProfile)
			{
				return false;
			}
			bool flag = userConfig.PromptSale.AppStarts >= 2;
			return flag;
		}
	}

	public class RatePrompt
	{
		private const int BestTimesBase = 3;

		private const int DaysBase = 10;

		private const int AppStartsBase = 7;

		private XmlGameUserConfig userConfig;

		private int daysThreshold;

		private int bestTimesThreshold;

		private int appStartsThreshold;

		public RatePrompt()
		{
			userConfig = (XmlGameUserConfig)State.ar<UserConfigManager>().Config;
			if (userConfig.RateDialog.Enabled)
			{
				// Later 0 gives index 1, so the thresholds are 7 starts, 10 days and 3 best times.
				// Later 1 doubles them to 14, 20 and 6, and Later 2 gives 21, 30 and 9.
				appStartsThreshold = PromptManager.Fibonacci(7, userConfig.RateDialog.Later + 1);
				daysThreshold = PromptManager.Fibonacci(10, userConfig.RateDialog.Later + 1);
				bestTimesThreshold = PromptManager.Fibonacci(3, userConfig.RateDialog.Later + 1);
				userConfig.RateDialog.AppStarts++;
				// A zero timestamp, as left by Postpone, means the waiting period has not started
				// yet, so it starts now.
				if (userConfig.RateDialog.TimestampTicks == 0L)
				{
					DateTime dateTime = DateTime.Now.ToUniversalTime();
					userConfig.RateDialog.TimestampTicks = dateTime.Ticks;
				}
			}
		}

		public void A() => Disable();
		public void a() => Postpone();
		public bool HasTime() => ShouldPrompt();

		public void Disable()
		{
			userConfig.RateDialog.Enabled = false;
			State.ar<UserConfigManager>().aM();
		}

		public void Postpone()
		{
			userConfig.RateDialog.Later++;
			userConfig.RateDialog.AppStarts = 0;
			userConfig.RateDialog.BestTimes = 0;
			userConfig.RateDialog.TimestampTicks = 0L;
			State.ar<UserConfigManager>().aM();
		}

		public void RecordBestTime()
		{
			if (userConfig.RateDialog.Enabled)
			{
				userConfig.RateDialog.BestTimes++;
				State.ar<UserConfigManager>().aM();
			}
		}

		public bool ShouldPrompt()
		{
			if (!userConfig.RateDialog.Enabled)
			{
				return false;
			}
			DateTime dateTime = DateTime.Now.ToUniversalTime();
			// Ticks are 100 ns each, so dividing by 10000 gives milliseconds.
			long elapsedMs = (dateTime.Ticks - userConfig.RateDialog.TimestampTicks) / 10000;
			TimeSpan timeSpan = TimeSpan.FromMilliseconds(elapsedMs);
			bool flag = userConfig.RateDialog.AppStarts >= appStartsThreshold;
			// Best times and elapsed days count only before the first postponement; after that,
			// app starts alone can trigger the prompt.
			flag = (flag || (userConfig.RateDialog.Later == 0 && !(userConfig.RateDialog.BestTimes < bestTimesThreshold)));
			flag = (flag || (userConfig.RateDialog.Later == 0 && !(timeSpan.Days < daysThreshold)));
			return flag;
		}
	}
}
