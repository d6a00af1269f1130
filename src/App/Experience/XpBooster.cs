/*
 * Runs a timed XP booster that comes from an in-app article. Start checks the article's parameters
 * and inventory, stores the booster's dictid and start time in game progress, and saves. TryResume
 * rebuilds a booster from that stored progress. StartOrResume finds the expiry as start time plus
 * durationInHours, deactivates when that time has passed, and otherwise posts a
 * BoosterStartedEvent. Update must be polled to deactivate at expiry, which clears the stored
 * progress and posts a BoosterStoppedEvent. Every time is server UTC, so resuming waits until
 * server time has been received.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

namespace App.Experience
{
	public class XpBooster
	{
		/// <summary>
		/// These are keys into the article's Parameters, and the methods below use the same string
		/// literals directly.
		/// </summary>
		public const string DictIdParam = "dictid";

		public const string MultiplierParam = "multiplier";

		public const string DemoParam = "demo";

		public const string DurationParam = "durationInHours";

		public class BoosterStartedEvent
		{
			public bool IsDemo;

			public string ArticleId;

			public bool IsResend;

			public DateTime ExpiresAt;

			public float DurationHours;

			public float Multiplier;
		}

		public class BoosterStoppedEvent
		{
			public string BoosterId;
		}

		private XmlInAppArticle article;

		private DateTime expiresAt;

		private StateServerTimeManager serverTimeManager;

		/// <summary>
		/// This predicate is created lazily on first use and shared by every instance.
		/// </summary>
		private static Predicate<XmlInAppItem> boosterItemFilter;

		private XmlInAppBilling billing;

		private bool isRunning;

		private XpProgressState progressState;

		private DateTime startedAt;

		/// <summary>
		/// The constructor is private, so instances come only from Start or TryResume. startedAt is
		/// loaded from stored progress, and DateTime.MinValue marks that no booster is stored.
		/// </summary>
		private XpBooster()
		{
			this.billing = BuildConfiguration.AppConfigStore.GetSection<XmlInAppBilling>();
			this.progressState = (Api.Requests.AchievementServer.B() as XpProgressState);
			this.serverTimeManager = State.ar<StateServerTimeManager>();
			this.isRunning = false;
			this.startedAt = this.progressState.GameProgress().d();
		}

		/// <summary>
		/// These short names forward to the named accessors and hold no logic of their own.
		/// </summary>
		public XmlInAppArticle A() => this.Article();
		public XmlInAppArticle type() => this.Article();
		public DateTime a() => this.ExpiresAt();
		public float factor() => this.GetMultiplier();

		public XmlInAppArticle Article()
		{
			return this.article;
		}

		public DateTime ExpiresAt()
		{
			return this.expiresAt;
		}

		public DateTime StartedAt()
		{
			return this.startedAt;
		}

		public bool Activate(XmlInAppArticle newArticle)
		{
			if (this.IsActive())
			{
				Client.Logger.A(LogCat.GAMEPLAY, "a booster is already running");
				return false;
			}
			this.article = newArticle;
			// Only dictid and durationInHours are checked here, although the multiplier and demo
			// getters also index Parameters.
			if (!this.HasRequiredParameters())
			{
				Client.Logger.A(LogCat.GAMEPLAY, "booster item is missing some information or is missing completely");
				return false;
			}
			IabManager l = State.ar<IabManager>();
			if (l.Inventory.a(newArticle.Id, 1))
			{
				Client.Logger.A(LogCat.GAMEPLAY, "activating a booster");
				// The dictid is converted to an int and stored with the current server time, so a
				// later TryResume can find the same article by that id.
				int m = Client.Logger.A(this.article.Parameters["dictid"], -1, 10);
				this.progressState.GameProgress().A(m);
				this.progressState.GameProgress().A(this.serverTimeManager.CurrentServerTimeUtc);
				this.startedAt = this.progressState.GameProgress().d();
				// Progress is saved before the start, so the stored start time survives a restart
				// even if StartOrResume then fails.
				State.ar<XpManager>().SaveGame();
				if (!this.StartOrResume(false))
				{
					return false;
				}
				return true;
			}
			return false;
		}

		public static XpBooster TryResume()
		{
			XpBooster booster = new XpBooster();
			if (booster.StartedAt() == DateTime.MinValue)
			{
				return null;
			}
			if (!booster.StartOrResume(true))
			{
				return null;
			}
			return booster;
		}

		public static XpBooster Start(XmlInAppArticle newArticle)
		{
			XpBooster booster = new XpBooster();
			if (!booster.Activate(newArticle))
			{
				return null;
			}
			return booster;
		}

		public void Deactivate()
		{
			Client.Logger.A(LogCat.GAMEPLAY, "deactivating booster");
			this.progressState.GameProgress().A(-1);
			this.startedAt = DateTime.MinValue;
			this.expiresAt = DateTime.MinValue;
			this.progressState.GameProgress().A(this.startedAt);
			this.isRunning = false;
			ControlNode.A(new XpBooster.BoosterStoppedEvent
			{
				BoosterId = this.article.Id
			}, true);
			this.article = null;
		}

		private bool StartOrResume(bool isResend)
		{
			// An already running booster only re-posts its event with the existing expiry; nothing
			// is recomputed.
			if (this.isRunning)
			{
				Client.Logger.A(LogCat.GAMEPLAY, "resending booster started event");
				ControlNode.A(new XpBooster.BoosterStartedEvent
				{
					ArticleId = this.article.Id,
					IsResend = isResend,
					ExpiresAt = this.expiresAt,
					IsDemo = this.IsDemo(),
					DurationHours = this.GetDurationHours(),
					Multiplier = this.GetMultiplier()
				}, true);
				return true;
			}
			
			// The stored id is compared as a string with the dictid parameter, so a stored 12
			// matches "12" but not "012".
			string storedBoosterId = this.progressState.GameProgress().D().ToString();
			if (this.article == null)
			{
				List<XmlInAppItem> source = this.billing.GetItems();
				if (XpBooster.boosterItemFilter == null)
				{
					XpBooster.boosterItemFilter = new Predicate<XmlInAppItem>(XpBooster.IsBoosterItem);
				}
				List<XmlInAppItem> source2 = source.FindAll(XpBooster.boosterItemFilter);
				// Items with an empty Parameters collection are skipped before dictid is read.
				Predicate<XmlInAppItem> match = (XmlInAppItem item) => item.Parameters.Count > 0 && item.Parameters["dictid"].Equals(storedBoosterId);
				this.article = source2.Find(match);
			}
			if (this.article == null)
			{
				Client.Logger.A(LogCat.GAMEPLAY, "booster item is missing some information or is missing completely");
				return false;
			}
			if (this.startedAt == DateTime.MinValue)
			{
				return false;
			}
			// This returns true without setting isRunning, so a later ResendStartedEvent runs the
			// full start again once server time has arrived.
			if (!State.ar<StateServerTimeManager>().Received)
			{
				Client.Logger.A(LogCat.GAMEPLAY, "cannot continue booster because servertime has not been received yet");
				return true;
			}
			this.isRunning = true;
			float num = this.GetDurationHours();
			DateTime currentServerTimeUtc = this.serverTimeManager.CurrentServerTimeUtc;
			// For example, a start at 10:00 UTC with durationInHours 2.5 expires at 12:30, and a
			// check at or after 12:30 deactivates the booster.
			this.expiresAt = this.startedAt.AddHours((double)num);
			if (currentServerTimeUtc >= this.expiresAt)
			{
				Client.Logger.A(LogCat.GAMEPLAY, "the booster has expired");
				this.Deactivate();
				return false;
			}
			Client.Logger.A(LogCat.GAMEPLAY, "starting / continuing booster");
			ControlNode.A(new XpBooster.BoosterStartedEvent
			{
				ArticleId = this.article.Id,
				IsResend = isResend,
				ExpiresAt = this.expiresAt,
				IsDemo = this.IsDemo(),
				DurationHours = this.GetDurationHours(),
				Multiplier = this.GetMultiplier()
			}, true);
			return true;
		}

		public void Update()
		{
			if (this.isRunning)
			{
				TimeSpan t = this.expiresAt - this.serverTimeManager.CurrentServerTimeUtc;
				// The <= test deactivates at the exact moment of expiry.
				if (t.TotalHours <= 0.0)
				{
					this.Deactivate();
				}
			}
		}

		public System.TimeSpan GetRemainingTime()
		{
			// The result goes negative after expiry until Update has deactivated the booster.
			// After Deactivate, ExpiresAt is MinValue.
			return this.ExpiresAt() - this.serverTimeManager.CurrentServerTimeUtc;
		}

		public float GetMultiplier()
		{
			if (this.article != null)
			{
				// The default is 1, so with no article, gains are unscaled.
				float result = Client.Logger.A(this.article.Parameters["multiplier"], 1f);
				return result;
			}
			return 1f;
		}

		public float GetDurationHours()
		{
			if (this.article != null)
			{
				return Client.Logger.A(this.article.Parameters["durationInHours"], 0f);
			}
			return 0f;
		}

		public bool IsDemo()
		{
			if (this.article != null)
			{
				// The booster counts as a demo only when the demo parameter converts to exactly 1.
				bool result = Client.Logger.A(this.article.Parameters["demo"], 0, 10) == 1;
				return result;
			}
			return false;
		}

		public bool IsActive()
		{
			return this.isRunning;
		}

		private bool HasRequiredParameters()
		{
			return this.article != null && this.article.Parameters != null && this.article.Parameters.ContainsKey("dictid") && this.article.Parameters.ContainsKey("durationInHours");
		}

		public bool ResendStartedEvent()
		{
			return this.StartOrResume(true);
		}

		private static bool IsBoosterItem(XmlInAppItem item)
		{
			return State.ar<EconomyManager>().IsBoosterArticle(item);
		}
	}
}
