/*
 * Turns game events into named analytics events with string detail maps. TrackEvent first lets the
 * base class handle the object. It then matches the object's runtime type against race, duel,
 * purchase, level-up, summary, booster, achievement, post and pack payloads. For the matching case
 * it builds a Dictionary of details and passes the event name and details to State.B. Numeric
 * details are reported as range labels rather than exact values. FormatDoublingBand splits a range
 * into steps of bands whose width doubles from step to step, using CountDoublingSteps and
 * FormatLinearBand; FormatFixedBand uses equal-width bands.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Api.Requests;
using App.Experience;
using BuildConfiguration;
using Magic.Game.Common.User;

public class GameFlurryPluginManager : FlurryPluginManager
{
	public const string GP_ACHIEVEMENT = "gp_achievement";
	public const string GP_DUEL_FINISHED_FRIEND = "gp_duel_finished_friend";
	public const string GP_DUEL_FINISHED_PUBLIC = "gp_duel_finished_public";
	public const string GP_DUEL_START_FRIEND = "gp_duel_start_friend";
	public const string GP_DUEL_START_PUBLIC = "gp_duel_start_public";
	public const string GP_DUEL_SURRENDER_FRIEND = "gp_duel_surrender_friend";
	public const string GP_DUEL_SURRENDER_PUBLIC = "gp_duel_surrender_public";
	public const string GP_DUEL_WATCH = "gp_duel_watch";
	public const string GP_LEVELUP = "gp_levelup";
	public const string GP_PERSONALBEST = "gp_personalbest";
	public const string GP_RACE_CANCEL = "gp_race_cancel";
	public const string GP_RACE_DISQ_CRASH = "gp_race_disq_crash";
	public const string GP_RACE_DISQ_FLAGMISS = "gp_race_disq_flagmiss";
	public const string GP_RACE_DISQ_TIMEOUT = "gp_race_disq_timeout";
	public const string GP_RACE_FINISHED = "gp_race_finished";
	public const string GP_RACE_RACING = "gp_race_racing";
	public const string GP_RACE_REPLAY = "gp_race_replay";
	public const string GP_SUMMARY = "gp_summary";
	public const string GP_XPBOOSTER_ACTIVATED = "gp_xpbooster_activated";
	public const string GP_OUTFITPACK_OPENED = "gp_outfitpack_opened";
	public const string FB_POST = "fb_post";
	public const string MENU_AVATAR = "menu_avatar";
	public const string MENU_LOADTRACK = "menu_loadtrack";
	public const string MENU_MAIN = "menu_main";
	public const string MENU_SHOP = "menu_shop";
	public const string MENU_TRACKSELECTION = "menu_trackselection";
	public const string M_COINPURCHASE = "m_coinpurchase";
	public const string M_FIRST_PURCHASE = "m_first_purchase";
	public const string M_FIRST_VPURCHASE = "m_first_vpurchase";
	public const string M_PURCHASE = "m_purchase";
	public const string M_VPURCHASE = "m_vpurchase";
	public const string M_SUGGESTED_PURCHASE = "m_suggested_purchase";

	public GameFlurryPluginManager()
		: base()
	{
	}

	/// <summary>
	/// Base handling always runs first. After that, at most one branch below fires: the first type
	/// that o matches. p is only passed on to the base.
	/// </summary>
	public override void TrackEvent(object o, ref bool p)
	{
		base.TrackEvent(o, ref p);

		if (o is StateGameRaceSurrenderDuel.SurrenderResult)
		{
			StateGameRaceSurrenderDuel.SurrenderResult surrender = o as StateGameRaceSurrenderDuel.SurrenderResult;
			State.B(surrender.surrendered ? GP_DUEL_SURRENDER_FRIEND : GP_DUEL_SURRENDER_PUBLIC, BuildRaceDetails());
		}
		else if (o is StateGameRaceSendDuel.DuelMessage)
		{
			StateGameRaceSendDuel.DuelMessage duelMessage = o as StateGameRaceSendDuel.DuelMessage;
			// BuildRaceDetails creates a fresh map on every call, so adding the "result" key here
			// changes no map that another event uses.
			Dictionary<string, string> details = State.Manager<GameFlurryPluginManager>().BuildRaceDetails();
			details.Add("result", duelMessage.duelId ? "won" : "lost");
			State.B(duelMessage.hasFriendResult ? GP_DUEL_FINISHED_FRIEND : GP_DUEL_FINISHED_PUBLIC, details);
		}
		else if (o is IabManager.ItemGrant)
		{
			IabManager.ItemGrant grant = o as IabManager.ItemGrant;
			State.B(M_VPURCHASE, BuildItemGrantDetails(grant));

			XmlGameUserConfig config = (XmlGameUserConfig)State.Manager<UserConfigManager>().Config;
			// M_FIRST_VPURCHASE fires only when TrackEventOnce returns true for that key. Its
			// details map is built afresh rather than reusing the one sent with M_VPURCHASE.
			if (config.TrackEventOnce(M_FIRST_VPURCHASE))
			{
				State.B(M_FIRST_VPURCHASE, BuildItemGrantDetails(grant));
			}
		}
		else if (o is IabManager.ConsumeEvent)
		{
			IabManager.ConsumeEvent consumeEvent = o as IabManager.ConsumeEvent;
			Dictionary<string, string> details = new Dictionary<string, string>();
			details.Add("articleId", consumeEvent.Reason);
			State.B(M_SUGGESTED_PURCHASE, details);
		}
		else if (o is IabManager.PurchaseResponse)
		{
			IabManager.PurchaseResponse response = o as IabManager.PurchaseResponse;
			List<XmlInAppArticle> articles = AppConfigStore.GetSection<XmlInAppBilling>().GetArticles();
			// The counter is the first billing article whose alias is "RealCurrencyPurchaseCount".
			// When no such article exists, the reported count stays 0.
			XmlInAppArticle counterArticle = articles.FirstOrDefault(IsRealCurrencyCounter);

			int purchaseCount = 0;
			if (counterArticle != null)
			{
				purchaseCount = State.Manager<IabManager>().Inventory.A().Get(counterArticle.Id);
			}

			Dictionary<string, string> details = new Dictionary<string, string>();
			details.Add("product", response.Purchase.aUw);
			// Concatenation with string.Empty converts the int to text, so a count of 3 is sent as
			// "3".
			details.Add("realCurrencyPurchaseCount", string.Empty + purchaseCount);
			State.B(M_PURCHASE, details);

			XmlGameUserConfig config = (XmlGameUserConfig)State.Manager<UserConfigManager>().Config;
			if (config.TrackEventOnce(M_FIRST_PURCHASE))
			{
				Dictionary<string, string> firstDetails = new Dictionary<string, string>();
				firstDetails.Add("product", response.Purchase.aUw);
				State.B(M_FIRST_PURCHASE, firstDetails);
			}
		}
		else if (o is XpManager.LevelUpEvent)
		{
			XpManager.LevelUpEvent levelUp = o as XpManager.LevelUpEvent;
			Dictionary<string, string> details = new Dictionary<string, string>();
			details.Add("level", string.Empty + levelUp.NewLevel);

			// Playtime is reported in whole minutes rounded by XpManager.RoundHalfUp, then
			// bucketed. For example, 37 overall minutes, with base width 15 and 6 bands per step,
			// falls in the first step 0-89 and yields "30 - 44". Anything above 9000 yields "over
			// 9000".
			int overallMinutes = XpManager.RoundHalfUp(levelUp.OverallPlaytimeSec / 60f);
			details.Add("playtimeOverallMin", FormatDoublingBand(overallMinutes, 15, 6, 9000));

			int levelMinutes = XpManager.RoundHalfUp(levelUp.PlaytimeSec / 60f);
			details.Add("playtimeThisLevelMin", FormatDoublingBand(levelMinutes, 5, 5, 1200));

			XpProgressState progress = AchievementServer.B() as XpProgressState;
			float overallMinutesExact = levelUp.OverallPlaytimeSec / 60f;
			// The XP rate divides by the unrounded overall minutes. The result is truncated to int
			// and bucketed with a floor of 20, so a rate of 12 XP per minute yields "under 20".
			float xpPerMinute = progress.GameProgress().c() / overallMinutesExact;
			details.Add("xpPerMin", FormatDoublingBand((int)xpPerMinute, 3, 5, 200, 20));

			State.B(GP_LEVELUP, details);
		}
		else if (o is StateGameRaceSummary.RaceSummaryData)
		{
			StateGameRaceSummary.RaceSummaryData summary = o as StateGameRaceSummary.RaceSummaryData;
			float xpPerSecond = (float)summary.TotalXp / (float)summary.PlaytimeSec;
			int xpPerMinute = (int)(xpPerSecond * 60f);

			Dictionary<string, string> details = new Dictionary<string, string>();
			details.Add("xpGainTotal", FormatDoublingBand(summary.TotalXp, 50, 5, 5000, 1));
			details.Add("baseXp", FormatDoublingBand(summary.BaseXp, 50, 5, 5000, 1));
			details.Add("successXp", FormatDoublingBand(summary.SuccessXp, 50, 5, 5000, 1));
			details.Add("achievementXp", FormatDoublingBand(summary.AchievementXp, 50, 5, 5000, 1));
			// Seconds are bucketed into fixed 60-second bands between 120 and 1800.
			details.Add("playtimeUntilSummarySec", FormatFixedBand(summary.PlaytimeSec, 120, 1800, 60));
			details.Add("xpPerMin", FormatDoublingBand(xpPerMinute, 3, 5, 200, 20));
			details.Add("boosterActive", summary.IsBooster ? "true" : "false");
			State.B(GP_SUMMARY, details);
		}
		else if (o is XpBooster.BoosterStartedEvent)
		{
			XpBooster.BoosterStartedEvent booster = o as XpBooster.BoosterStartedEvent;
			// Booster events flagged IsResend produce no analytics event.
			if (!booster.IsResend)
			{
				Dictionary<string, string> details = new Dictionary<string, string>();
				details.Add("articleId", booster.ArticleId);
				details.Add("duration", string.Empty + booster.DurationHours);
				details.Add("multiplier", string.Empty + booster.Multiplier);
				details.Add("isDemo", string.Empty + booster.IsDemo);
				State.B(GP_XPBOOSTER_ACTIVATED, details);
			}
		}
		else if (o is AchievementManager.AchievementGift)
		{
			AchievementManager.AchievementGift gift = o as AchievementManager.AchievementGift;
			// The name comes from gift.Reward.d(), and it is paired with the current level from
			// XpManager.
			string achievementName = gift.Reward.d();
			Dictionary<string, string> details = new Dictionary<string, string>()
			{
				{ "name", achievementName },
				{ "level", string.Empty + State.Manager<XpManager>().CurrentLevel() }
			};
			State.B(GP_ACHIEVEMENT, details);
		}
		else if (o is StateFbPost.PostPayload)
		{
			StateFbPost.PostPayload post = o as StateFbPost.PostPayload;
			Dictionary<string, string> details = new Dictionary<string, string>()
			{
				{ "screenshot", post.hasScreenShot ? "true" : "false" },
				{ "story", post.story }
			};
			State.B(FB_POST, details);
		}
		else if (o is EconomyManager.BonusPayload)
		{
			EconomyManager.BonusPayload pack = o as EconomyManager.BonusPayload;
			string items = string.Empty;

			// The pack's Label is matched against billing item Ids. items stays empty when no item
			// matches or when the matched item lacks an "items" parameter.
			XmlInAppItem packItem = AppConfigStore.GetSection<XmlInAppBilling>().GetItems().Find(entry => entry.Id.Equals(pack.Label));
			if (packItem != null && packItem.HasParameter("items"))
			{
				items = packItem.Parameters["items"];
			}

			Dictionary<string, string> details = new Dictionary<string, string>()
			{
				{ "article", pack.Label },
				{ "items", items }
			};
			State.B(GP_OUTFITPACK_OPENED, details);
		}
	}

	/// <summary>
	/// Returns "under min" only when a min was given (min &gt;= 0) and value is below it. Returns
	/// "over max" when value exceeds max. Otherwise it returns the "start - end" label of the band
	/// that holds value. Starting at min (default 0), the range is split into steps of bandsPerStep
	/// bands, and band width doubles per step. Example: value 120, baseWidth 3, bandsPerStep 5, max
	/// 200, min 20. The steps cover 20-34 (width 3), 35-64 (width 6) and 65-124 (width 12), so the
	/// result is "113 - 124". A value no step holds, such as a negative value with no min, returns
	/// an empty string.
	/// </summary>
	public string FormatDoublingBand(int value, int baseWidth, int bandsPerStep, int max, int min = -1)
	{
		if (min >= 0 && value < min)
		{
			return "under " + min;
		}

		if (value > max)
		{
			return "over " + max;
		}

		if (min < 0)
		{
			min = 0;
		}

		// The step count is the bit length of ceil((max - min) / (baseWidth * bandsPerStep)). For
		// example, 9000 / 90 = 100, which has seven bits, so there are seven steps.
		int steps = CountDoublingSteps(max - min, baseWidth * bandsPerStep);
		int stepStart = min;

		for (int step = 0; step < steps; step++)
		{
			// Band width is baseWidth times 2^step: 3, 6, 12 and so on. The end of the last step
			// is clipped to max, so no label ever reaches past max.
			int bandWidth = (int)(baseWidth * Math.Pow(2d, step));
			int stepWidth = bandWidth * bandsPerStep;
			int stepEnd = stepStart + stepWidth - 1;

			if (stepEnd > max)
			{
				stepEnd = max;
			}

			if (value >= stepStart && value <= stepEnd)
			{
				return FormatLinearBand(value, bandWidth, bandsPerStep, max, stepStart);
			}

			stepStart += stepWidth;
		}

		return string.Empty;
	}

	/// <summary>
	/// Buckets an inventory count using 100-wide first bands, five bands per step, capped at 5000.
	/// For example, a count of 250 falls in "200 - 299".
	/// </summary>
	public string GetRealCurrencyBand()
	{
		int coins = State.Manager<IabManager>().Inventory.A().Get("c");
		return FormatDoublingBand(coins, 100, 5, 5000);
	}

	/// <summary>
	/// Bands are equal-width and anchored at min. For example, value 250, min 120, width 60 gives
	/// (250 - 120) / 60 = 2, so the label is "240 - 299". The top band may extend past max: 1800
	/// gives "1800 - 1859".
	/// </summary>
	public string FormatFixedBand(int value, int min, int max, int width)
	{
		if (value > max)
		{
			return "over " + max;
		}

		if (value < min)
		{
			return "under " + min;
		}

		int band = (value - min) / width;
		int bandStart = min + band * width;
		return bandStart + " - " + (bandStart + width - 1);
	}

	/// <summary>
	/// Returns a new map on every call. When the ModeGameRace's au() is true, the values come from
	/// the running race; otherwise they come from the saved user config. The config's numeric
	/// Weather and RaceType are cast to their enums, so both branches produce the same ToString
	/// labels.
	/// </summary>
	public Dictionary<string, string> BuildRaceDetails()
	{
		XmlGameUserConfig config = State.Manager<UserConfigManager>().Config as XmlGameUserConfig;

		if (((ControlNode)State.Manager<ModeGameRace>()).au())
		{
			ModeGameRace race = State.Manager<ModeGameRace>();
			return new Dictionary<string, string>()
			{
				{ "track", race.CurrentTrackName },
				{ "weather", race.CurrentWeather.ToString() },
				{ "gamemode", race.CurrentGameMode.ToString() },
				{ "racetype", race.CurrentRaceType.ToString() }
			};
		}

		return new Dictionary<string, string>()
		{
			{ "track", config.TrackName },
			{ "weather", ((Weather)config.Weather).ToString() },
			{ "gamemode", config.GameMode.ToString() },
			{ "racetype", ((RaceType)config.RaceType).ToString() }
		};
	}

	private Dictionary<string, string> BuildItemGrantDetails(IabManager.ItemGrant grant)
	{
		Dictionary<string, string> details = new Dictionary<string, string>();
		details.Add("item", grant.Item.Id);
		details.Add("price", string.Empty + grant.Quantity);
		details.Add("parent", grant.ProductId);
		details.Add("itemtype", string.Empty + grant.Item.Type);
		return details;
	}

	/// <summary>
	/// Walks count bands of fixed width starting at start, clipping the last end at max. For
	/// example, value 37, width 15, start 0 gives "30 - 44". Returns an empty string if value lies
	/// beyond all count bands.
	/// </summary>
	private string FormatLinearBand(int value, int width, int count, int max, int start)
	{
		for (int band = 0; band < count; band++)
		{
			int end = start + width - 1;
			if (end > max)
			{
				end = max;
			}

			if (value >= start && value <= end)
			{
				return start + " - " + end;
			}

			start += width;
		}

		return string.Empty;
	}

	private int CountDoublingSteps(int range, int firstStepWidth)
	{
		// Each right shift halves the remaining count, so steps ends up as its bit length: 100
		// goes to 50, 25, 12, 6, 3, 1, 0, giving 7. A zero range gives 0 steps.
		int remaining = UnityEngine.Mathf.CeilToInt((float)range / (float)firstStepWidth);
		int steps = 0;

		while (remaining > 0)
		{
			remaining >>= 1;
			steps++;
		}

		return steps;
	}

	private static bool IsRealCurrencyCounter(XmlInAppArticle article)
	{
		return article.Alias.Equals("RealCurrencyPurchaseCount");
	}

	public enum OptionTier
	{
		Option0 = 0,
		Option1 = 1,
		Option2 = 2,
		Option3 = 3,
		Option4 = 4,
		Option5 = 5,
	}
}
