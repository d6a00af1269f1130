/*
 * Card panel for a booster item that adds an owned-count label, an activate button and a countdown
 * for the running booster to the base article card. RefreshArticleState caches the inventory count
 * that Update reads on each call, and activating a booster buys it through the XP manager and
 * refreshes the card at once.
 */
using System;

using Client;

using Magic.Gui.Unity.Controls;

using UnityEngine;

namespace App.Experience
{
	public class ConsumableItemPanel : ShopItemState
	{
		/// <summary>
		/// Static, so each new panel reassigns the same unlock section that every panel then reads.
		/// </summary>
		protected static XmlUnlocks UnlockRegistry;

		protected Button   ActivateButton;
		private int        itemCount;
		protected Label    CountdownLabel;
		protected Label    ItemCountLabel;
		private StateServerTimeManager serverTimeManager;
		private DateTime   serverTime;


		public ConsumableItemPanel(State state, Canvas card, XmlInAppItem article) : base(state, card, article)
		{
			this.CountdownLabel = this.RootCanvas.GetControlById<Label>("LabelCountdown");
			this.ActivateButton = this.RootCanvas.GetControlById<Button>("ButtonActivate");
			this.ItemCountLabel = this.RootCanvas.GetControlById<Label>("LabelItemCount");

			// All three booster controls start hidden; Update and RefreshArticleState decide when
			// they appear.
			this.CountdownLabel.Enabled = false;
			this.ActivateButton.Enabled = false;
			this.ItemCountLabel.Enabled = false;

			this.serverTimeManager = State.ar<StateServerTimeManager>();
			UnlockRegistry = BuildConfiguration.AppConfigStore.GetSection<XmlUnlocks>();
		}


		protected override ArticleText CreateTextProvider()
		{
			return new DurationArticleText(this.IsOwned());
		}


		/// <summary>
		/// Runs the base sale handling first, then re-checks visibility. The countdown shows only
		/// while a booster is active and its Id matches this article, and displays Booster.a()
		/// minus the current server UTC time. The activate button needs a cached count above zero,
		/// a consumable article, no booster held and no lock.
		/// </summary>
		public override void Update()
		{
			base.Update ();
			if (!((ArticlePanelBase)this).IsVisible())
			{
				return;
			}

			if(this.CountdownLabel != null)
			{
				bool owned      = this.itemCount > 0;
				bool consumable = this.Article.Type == XmlInAppArticle.InAppType.CONSUMABLE;
				bool isLocked   = UnlockRegistry.IsShopArticleLocked(this.ArticleId, out this.UnlockArticle);
				this.CountdownLabel.Enabled = this.XpController.IsBoosterActive() && this.XpController.Booster.A().Id == this.Article.Id;
				this.ActivateButton.Enabled = owned && consumable && !this.XpController.HasBooster() && !isLocked;

				if(this.CountdownLabel.Enabled)
				{
					TimeSpan ts = this.XpController.Booster.a() - this.serverTimeManager.CurrentServerTimeUtc;

					String formatted = this.Economy.FormatHoursMinutesSeconds(ts);
					this.CountdownLabel.A(formatted);
				}
			}
		}


		public override void RefreshArticleState()
		{
			base.RefreshArticleState ();

			// Cached for Update, which reads itemCount instead of querying the inventory on every
			// call.
			this.itemCount      = State.ar<IabManager>().Inventory.A().Get(this.ArticleId);
			bool owned      = this.itemCount > 0;
			bool consumable = this.Article.Type == XmlInAppArticle.InAppType.CONSUMABLE;

			if(this.ItemCountLabel != null)
			{
				// Shown for every consumable, so a count of zero still appears in the %count%
				// text.
				this.ItemCountLabel.Enabled = consumable;

				if(this.ItemCountLabel.Enabled)
				{
					string lang = "StateGameShop.LabelItemCount";
					string loca = Localizer.C (lang);
					loca = loca.Replace("%count%", ""+this.itemCount);
					this.ItemCountLabel.A (loca);
				}
			}

			bool locked     = UnlockRegistry.IsShopArticleLocked(ArticleId, out UnlockArticle);

			if(this.ActivateButton != null)
			{
				this.ActivateButton.Enabled = owned && consumable && !this.XpController.HasBooster() && !locked;
				// Assigned rather than added, so repeated refreshes leave a single click handler.
				this.ActivateButton.OnAction = this.OnActivateClicked;
			}
		}


		public void SetServerTime(DateTime pServerTime)
		{
			this.serverTime = pServerTime;
		}
		
		
		public void ShowArticle()
		{
			
		}
		
		
		/// <summary>
		/// Refreshing right after the purchase recomputes the cached count and the activate button
		/// state so the card follows the purchase.
		/// </summary>
		private void OnActivateClicked(Button b)
		{
			this.XpController.PurchaseBooster(this.Article);
			
			this.RefreshArticleState();
		}
	}
}
