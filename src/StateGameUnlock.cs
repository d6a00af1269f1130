/*
 * Shows a modal, swipeable set of cards for the content unlocked between OldLevel and the player's
 * current XP level. Open looks up the recent unlocks and leaves at once if there are none.
 * Otherwise it forwards them to the XP manager, loads the layout and hides the template canvases.
 * OnLateEnable then clones one card per unlock, creates the swipe controller, sizes the page-dot
 * image and calls LayoutPages, which is also hooked to layout changes. Deactivate clears OldLevel,
 * the swipe controller and mPagesPlaced, so the next opening starts from scratch.
 */
using UnityEngine;
using System.Collections.Generic;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using Magic.Game.Common.Profile;
using App.Experience;
using App.Ui;
using BuildConfiguration;
using Client;
using Canvas = Magic.Gui.Unity.Controls.Canvas;

public class StateGameUnlock : StateGameMenuBar
{
	// Own Properties
	public Canvas CanvasSwipe;
	public Canvas CanvasSwipeContent;
	public Image ImageDots;
	public Button ButtonOk;
	public Canvas CanvasDots;

	public Canvas CanvasPageMode;
	public Canvas CanvasPageArticle;

	/// <summary>
	/// Level before the XP gain, used as the lower bound for GetRecentUnlocks; Deactivate resets it
	/// to 0, so it has to be set again before each Open.
	/// </summary>
	public int OldLevel;
	private List<PageEntry> mContent;

	private List<XmlUnlock> mUnlocks;

	private SwipeController mSwipe;

	/// <summary>
	/// Becomes true after the first layout pass has centred the dots and selected page 0, so later
	/// layout changes keep the current page and position.
	/// </summary>
	private bool mPagesPlaced;

	public override void Deactivate()
	{
		State.GetInstance<MenuBarManager>().UnregisterState(this);

		OldLevel = 0;
		mSwipe = null;
		mPagesPlaced = false;

		base.Deactivate();
	}

	protected override void	LayoutPages()
	{
		base.LayoutPages();

		// LayoutChanged can fire before OnLateEnable has built the content and the swipe
		// controller, and there is nothing to place then.
		if (null == mSwipe)
		{
			return;
		}

		for (int index = 0; index < mContent.Count; ++index)
		{
			PageEntry item = mContent[index];
			// Page i starts at i times its own width; for example, with 800 px pages the third
			// page sits at x = 1600.
			item.Canvas.SetX(index * item.Canvas.GetScreenRect().width);
		}

		CanvasSwipe.Visible = true;
		if (!mPagesPlaced)
		{
			// Moves the dots right by half the unused width of ImageDots so the strip is centred;
			// a 400 px image with relative width 0.3 moves by 400 * 0.7 * 0.5 = 140 px. This runs
			// only on the first pass because it adds to the current position and would drift on
			// each later layout.
			float full = ImageDots.GetScreenRect().width * (1f - ImageDots.GetRect().width) * 0.5f;
			CanvasDots.SetX(CanvasDots.GetScreenRect().xMin + full);
		}

		// The dots are only useful when there is more than one page.
		CanvasDots.Visible = mContent.Count > 1;

		mSwipe.Start();
		if (!mPagesPlaced)
		{
			mPagesPlaced = true;
			mSwipe.SetCurrentPage(0);
		}
	}

	public override void Open()
	{
		base.Open();

		IsModal = true;

		int level = State.GetInstance<XpManager>().CurrentLevel();
		mUnlocks = AppConfigStore.GetSection<XmlUnlocks>().GetRecentUnlocks(OldLevel, level);
		if (mUnlocks.Count > 0)
		{
			// The found unlocks are sent on as a PendingUnlocks message; with none, the state
			// closes before it registers with the menu bar or reads its layout.
			Invoke(new XpManager.PendingUnlocks { Unlocks = mUnlocks }, true);
		}
		else
		{
			LeaveState();
			return;
		}

		State.GetInstance<MenuBarManager>().RegisterState(this);

		Read(GuiReader.ReadLayout(this, "StateGameUnlock", null));

		RootControl.LayoutChanged = LayoutPages;

		ButtonOk.CallBack = OnButtonOkClicked;

		// The mode and article canvases are templates that are only cloned per page, so they stay
		// hidden; LayoutPages shows the swipe area and the dots later.
		CanvasPageMode.Visible = false;
		CanvasPageArticle.Visible = false;
		CanvasSwipe.Visible = false;

		CanvasDots.Visible = false;
	}

	private void BuildSwipeContent()
	{
		mContent = new List<PageEntry>();
		// One unlock per page, so numPages equals count and mUnlocks[i] maps straight to page i;
		// for example, 3 unlocks give CeilToInt(3 / 1) = 3 pages.
		int elemsPerPage = 1;
		int count = mUnlocks.Count;
		int numPages = Mathf.CeilToInt((float)count / (float)elemsPerPage);

		// Process the list of unlocks
		for (int i = 0; i < numPages; ++i)
		{
			XmlUnlock unlockData = mUnlocks[i];

			// Game-type unlocks use the mode template, and every other unlock uses the article
			// template.
			Canvas source = CanvasPageArticle;
			if (unlockData is XmlUnlockGameType)
			{
				source = CanvasPageMode;
			}

			Canvas current = source.Clone(true) as Canvas;
			CanvasSwipeContent.Add(current);
			current.Visible = true;
			current.SetName(string.Format("Content{0}", i));

			Image cardImage = current.GetControlById<Image>("ImageUnlock");
			Button cardTip = current.GetControlById<Button>("ButtonInfo");
			Label cardLabelArticle = current.GetControlById<Label>("LabelItem");
			Text cardDesc = current.GetControlById<Text>("TextDescription");

			string tipText = string.Empty;

			if (unlockData is XmlUnlockGameType)
			{
				XmlUnlockGameType unlockType = unlockData as XmlUnlockGameType;
				cardImage.SetTexture(AssetBundleManager.LoadAssetWithDependencies(this, string.Format("Gui/Textures/ImageMode{0}.png", unlockType.Id), true) as Texture2D);
				tipText = Localizer.Get("StateGameUnlock.ToastGameMode");

				// The unlock Id itself serves as the localisation key for the mode title, which is
				// reused in the toast text and the card label.
				string title = Localizer.Get(string.Empty + unlockType.Id);
				tipText = tipText.Replace("%mode%", title);
				cardLabelArticle.SetText(title);
				cardDesc.SetText(Localizer.Get("StateMenuModeSelection.TextInfo." + unlockType.Id));
			}
			else if (unlockData is XmlUnlockArticle)
			{
				XmlUnlockArticle article = unlockData as XmlUnlockArticle;

				Label cardLabelPrize = current.GetControlById<Label>("LabelCoinValue");
				Button cardButton = current.GetControlById<Button>("ButtonBuyItem");
				// The article's shop data comes from the billing item with the matching Id, and
				// both the image and the price are read from it.
				XmlInAppItem item = AppConfigStore.GetSection<XmlInAppBilling>().GetItems().Find(delegate (XmlInAppItem find) { return find.Id == article.Id; });
				cardImage.SetTexture(AssetBundleManager.LoadAssetWithDependencies(this, "Gui/Textures/" + item.ShopImage, true) as Texture2D);

				tipText = Localizer.Get("StateGameUnlock.ToastArticle");
				string title = Localizer.Get("StateGameShop.TextTitle." + item.Id);
				tipText = tipText.Replace("%article%", title);
				cardLabelArticle.SetText(title);

				string descriptionArticle = Localizer.Get("StateGameUnlock.TextDescription.Article");
				descriptionArticle = descriptionArticle.Replace("%article%", title);
				string descriptionArticleCondition = string.Empty;
				// The condition text depends on the article kind: boosters get a duration text,
				// outfit packs an item count, and anything else the generic article text.
				if (State.GetInstance<EconomyManager>().IsBoosterArticle(item))
				{
					descriptionArticleCondition = new DurationArticleText(item).Text();
				}
				else if (State.GetInstance<EconomyManager>().IsOutfitPackArticle(item))
				{
					descriptionArticleCondition = new ItemCountArticleText(item).Text();
				}
				else
				{
					descriptionArticleCondition = new ArticleText(item).Text();
				}
				descriptionArticle = descriptionArticle.Replace("%itemdesc%", descriptionArticleCondition);
				cardDesc.SetText(descriptionArticle);

				cardLabelPrize.SetText(string.Empty + State.GetInstance<EconomyManager>().GetItemPrice(item.Id).Price);
				// The buy button hands this card's item to the purchase state, with
				// OpenShopOnMissingCoins switched off, and then opens that state.
				cardButton.CallBack = delegate (Button button)
				{
					State.GetInstance<StateGameBuyVirtualItem>().OpenShopOnMissingCoins = false;
					State.GetInstance<StateGameBuyVirtualItem>().Item = item;
					OpenState<StateGameBuyVirtualItem>();
				};
			}

			// Each card's info button captures its own tipText; any toast that is already showing
			// is closed first so the new text replaces it.
			cardTip.CallBack = delegate (Button button)
			{
				if (State.GetInstance<StateToast>().IsActive())
				{
					State.GetInstance<StateToast>().LeaveState();
				}
				OpenState<StateToast>().Text.SetText(tipText);
			};

			PageEntry entry = new PageEntry(current, unlockData);
			mContent.Add(entry);
		}
	}

	public override void UpdateOrdered()
	{
		base.UpdateOrdered();

		// Swipe input is skipped while a modal state covers this one, before the swipe controller
		// exists, and while the content canvas is hidden.
		if (IsDisabledByModalState || null == mSwipe || null == CanvasContent || !CanvasContent.Visible)
		{
			return;
		}

		mSwipe.Update();
	}

	protected override void OnLateEnable()
	{
		base.OnLateEnable();

		BuildSwipeContent();

		if (null == mSwipe)
		{
			mSwipe = new SwipeController(CanvasSwipe, AppServices.Orientation.Horizontal, SwipeController.SwipeMode.Paged);
			mSwipe.IsManual = false;
		}
		Rect dotsAmountScreen = ImageDots.GetRect();
		// The dot strip gets 10 % of its parent's width per page, capped at full width by Clamp01;
		// 4 pages give 0.4, and 12 pages give 1.0.
		dotsAmountScreen.width = Mathf.Clamp01(1 * mContent.Count * 0.10f);
		ImageDots.SetRect(dotsAmountScreen);
		LayoutPages();
	}

	private void OnButtonOkClicked(Button button)
	{
		RunDeferred(OnButtonOkHandler, true);
	}

	private void OnButtonOkHandler()
	{
		LeaveState();
	}

	public class PageEntry
	{
		public Canvas Canvas;
		public XmlUnlock Unlock;
		public PageEntry(Canvas canvas, XmlUnlock unlock)
		{
			Canvas = canvas;
			Unlock = unlock;
		}
	}
}
