/*
 * Base for a shop card that binds one in-app article to its canvas. The constructor looks up the
 * card's child controls by id and starts with the sale badges hidden. ShowArticle fills title and
 * body from a text provider and refreshes the lock state. Update, called repeatedly while the card
 * is visible, adds the sale badges and a countdown. RefreshArticleState stores the unlock entry
 * that ShowPurchaseToast later reads, so it must run before the confirm button can be pressed, and
 * subclasses swap the text provider and extend Update and RefreshArticleState.
 */
using System;

using Client;

using Magic.Gui.Unity.Controls;

using UnityEngine;

namespace App.Experience
{
	public abstract class ArticlePanelBase
	{
		public string ArticleId;
		
		protected Button BuyButton;
		protected Button BuyItemButton;
		protected Button ConfirmButton;
		
		protected Canvas RootCanvas;
		protected Canvas BuyCanvas;
		protected Canvas CreditsCanvas;
		protected Canvas LockedCanvas;
		
		protected EconomyManager Economy;

		protected Image Icon;
		
		protected Label CoinValueLabel;
		protected Label DiscountLabel;
		protected Label SaleCountdownLabel;
		protected Label UnlockLabel;

		protected State OwnerState;
		
		protected Text BodyText;
		protected Text TitleText;
		
		protected XmlUnlockArticle UnlockArticle;
		protected XmlInAppArticle Article;
		
		protected XpManager XpController;

		protected Canvas OldPriceCanvas;
		protected Canvas DiscountCanvas;
		protected Canvas TimerCanvas;
		protected Canvas SpecialOfferCanvas;

		protected Label OldCoinValueLabel;
		protected ArticleText TextProvider;
		/// <summary>
		/// Set by the first ShowSale call that gets a sale and never cleared in this class, so the
		/// sale badges are laid out once per panel.
		/// </summary>
		private bool saleShown;



		protected ArticlePanelBase(State state, Canvas card, XmlInAppArticle article)
		{
			this.OwnerState = state;
			this.RootCanvas = card;
			this.RootCanvas.Enabled = true;

			this.Article = article;
			// Controls are fetched by their ids in the card layout; some sale-related ones may be
			// absent, which is why HideSaleCanvases, ShowSale and Update check several of them for
			// null.
			this.BuyButton = this.RootCanvas.GetControlById<Button>("ButtonBuy");
			this.BuyItemButton = this.RootCanvas.GetControlById<Button>("ButtonBuyItem");
			this.CreditsCanvas = this.RootCanvas.GetControlById<Canvas>("CanvasCredits");
			this.CoinValueLabel = this.RootCanvas.GetControlById<Label>("LabelCoinValue");
			this.TitleText = this.RootCanvas.GetControlById<Text>("TextTitle");
			this.Icon = this.RootCanvas.GetControlById<Image>("Image");
			this.BodyText = this.RootCanvas.GetControlById<Text>("Text");
			this.BuyCanvas = this.RootCanvas.GetControlById<Canvas>("CanvasBuy");
			this.ConfirmButton = this.RootCanvas.GetControlById<Button>("ButtonConfirmPurchase");
			this.LockedCanvas = this.RootCanvas.GetControlById<Canvas>("CanvasLocked");
			this.UnlockLabel = this.RootCanvas.GetControlById<Label>("LabelUnlock");

			this.SaleCountdownLabel = this.RootCanvas.GetControlById<Label> ("LabelSaleCountdown");
			this.DiscountCanvas = this.RootCanvas.GetControlById<Canvas>("CanvasDiscount");
			this.TimerCanvas = this.RootCanvas.GetControlById<Canvas>("CanvasTimer");
			this.SpecialOfferCanvas = this.RootCanvas.GetControlById<Canvas>("CanvasSpecialOffer");
			this.DiscountLabel = this.RootCanvas.GetControlById<Label>("LabelDiscount");
			this.OldPriceCanvas = this.RootCanvas.GetControlById<Canvas>("CanvasOldPrice");
			this.OldCoinValueLabel = this.RootCanvas.GetControlById<Label>("LabelOldCoinValue");
			// Every card starts with the timer, offer, discount and old-price canvases hidden
			// until Update finds an active sale.
			this.HideSaleCanvases ();

			this.Economy = State.ar<EconomyManager>();
			this.XpController = State.ar<XpManager>();
			
		}


		/// <summary>
		/// Only DURABLE articles can count as owned: true when the inventory count from Get for the
		/// article Id is above zero; every other type returns false.
		/// </summary>
		public bool IsOwned()
		{
			if (this.Article.Type == XmlInAppArticle.InAppType.DURABLE)
			{
				return State.ar<IabManager>().Inventory.A().Get(Article.Id) > 0;
			}

			return false;
		}


		protected virtual ArticleText CreateTextProvider()
		{
			return new ArticleText(this.Article);
		}


		/// <summary>
		/// A fresh text provider is built on each call, so an override of CreateTextProvider
		/// decides the text; the lock state is refreshed before the confirm handler is attached, so
		/// UnlockArticle is set when a toast is built.
		/// </summary>
		public virtual void ShowArticle()
		{
			this.TextProvider = this.CreateTextProvider();
			this.RefreshArticleState ();
			this.ConfirmButton.OnAction = this.OnConfirmClicked;
			this.TitleText.A (this.TextProvider.Title());
			this.BodyText.A (this.TextProvider.Text());
		}
		
		
		/// <summary>
		/// The card counts as visible whenever its transition value is above zero, which includes a
		/// card still fading in or out.
		/// </summary>
		public bool IsVisible()
		{
			return this.RootCanvas.Transition.Value > 0f;
		}

		/// <summary>
		/// Does nothing for owned articles. A locked article gets the locked message with its
		/// unlock level put in for %level% and the card title for %item%; any other article gets
		/// the click-to-purchase message.
		/// </summary>
		protected virtual void ShowPurchaseToast()
		{
			if(this.IsOwned())
			{
				return;
			}

			string toast;
			if(this.UnlockArticle != null && this.UnlockArticle.IsLocked())
			{
				string lang = "StateGameShop.Toast.ArticleLocked";
				toast = Localizer.C (lang);
				toast = toast.Replace ("%level%", "" + this.UnlockArticle.Level);
				toast = toast.Replace ("%item%", this.TitleText.Text );
			}
			else
			{
				string lang = "StateGameShop.Toast.ClickToPurchase";
				toast = Localizer.C (lang);
			}

			// The toast is passed to the owner state's d and given the text only when au() on it
			// returns false.
			StateToast instance = State.ar<StateToast>();
			bool isOn = ((ControlNode)instance).au();
			
			if (!isOn)
			{
				((ControlNode)this.OwnerState).d ((ControlNode)instance);
				instance.Text.A(toast);
			}
		}


		private void HideSaleCanvases()
		{
			if(this.TimerCanvas != null) { this.TimerCanvas.Enabled = false; }
			if(this.SpecialOfferCanvas  != null) { this.SpecialOfferCanvas.Enabled = false; }
			if(this.DiscountCanvas  != null) { this.DiscountCanvas.Enabled = false; }
			if(this.OldPriceCanvas  != null) { this.OldPriceCanvas.Enabled = false; }
		}
		
		
		/// <summary>
		/// Rewrites the coin label from the current price quote for this article and hides the sale
		/// canvases again; the argument is not read.
		/// </summary>
		public void OnEconomyChanged(EconomyManager.SaleTrackedArticle euro)
		{
			EconomyManager.PriceQuote highlightedPrice = this.Economy.GetItemPrice (this.Article.Id);
			this.CoinValueLabel.A(this.Economy.GetItemPrice(highlightedPrice.Coins, false));

			this.HideSaleCanvases ();
		}
		
		
		/// <summary>
		/// The body runs once per panel: a forever sale shows the special-offer canvas and a timed
		/// one the timer canvas, while the discount canvas appears only for a positive discount, so
		/// 20 becomes the label -20%. The old-price canvas shows the quote's DiscountAmount only
		/// when that is above zero.
		/// </summary>
		private void ShowSale(XmlInAppSale sale)
		{
			if (sale != null && !this.saleShown)
			{
				this.saleShown = true;
				this.SpecialOfferCanvas.Enabled = sale.IsForever();
				this.TimerCanvas.Enabled = !sale.IsForever();
				this.DiscountCanvas.Enabled = sale.GetDiscountValue() > 0;
				
				if(this.DiscountLabel != null)
				{
					this.DiscountLabel.Enabled = true;
					this.DiscountLabel.A("-" + sale.GetDiscountValue() + "%");
				}
				
				if(this.OldPriceCanvas != null)
				{
					EconomyManager.PriceQuote price = this.Economy.GetItemPrice(this.Article.Id);
					if(price.DiscountAmount > 0)
					{
						this.OldPriceCanvas.Enabled = true;
						this.OldCoinValueLabel.A("" + price.DiscountAmount);
					}
				}
			}
		}
		
		
		/// <summary>
		/// Skipped while the card is hidden; otherwise the active sale is queried on every call
		/// and, for a timed sale, the remaining time from GetSaleCountdown is formatted into the
		/// countdown label.
		/// </summary>
		public virtual void Update()
		{
			if (!this.IsVisible())
			{
				return;
			}

			XmlInAppSale sale = this.Economy.GetActiveSale (this.Article);
			if (sale != null)
			{
				this.ShowSale(sale);

				if(!sale.IsForever())
				{
					TimeSpan ts = this.Economy.GetSaleCountdown(sale);
					
					if(this.SaleCountdownLabel != null)
					{
						this.SaleCountdownLabel.A(this.Economy.FormatHoursMinutesSeconds(ts));
					}
				}
			}
		}
		
		
		/// <summary>
		/// Locked state comes from the unlock config, which also fills UnlockArticle through the
		/// out parameter. The unlock label gets the required level whenever an unlock entry exists,
		/// even when the article is no longer locked, and the buy canvas is shown exactly when the
		/// locked canvas is not.
		/// </summary>
		public virtual void RefreshArticleState()
		{
			bool locked = BuildConfiguration.AppConfigStore.GetSection<XmlUnlocks>().IsShopArticleLocked (this.Article.Id, out this.UnlockArticle);

			this.LockedCanvas.Enabled = locked;
			if (this.UnlockArticle != null)
			{
				string lang = "StateGameShop.LabelUnlock";
				string loca = Localizer.C (lang);
				loca = loca.Replace ("%level%", "" + this.UnlockArticle.Level);
				this.UnlockLabel.A (loca);
			}

			this.BuyCanvas.Enabled = !locked;
		}


		/// <summary>
		/// Empty hook that ShopPageCatalog.DeactivateAllPanels calls on every panel, left for
		/// subclasses to override.
		/// </summary>
		public virtual void OnDeactivated()
		{
			
		}

		private void OnConfirmClicked(Button b)
		{
			this.ShowPurchaseToast ();
		}
	}
}
