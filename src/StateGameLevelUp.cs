/*
 * Shows the level-up reward screen: on enable it grants every reward for the levels gained since
 * OldLevel, builds swipeable pages of reward slots from a page template, and lays them out side by
 * side with a paging-dots indicator. Each slot's action button depends on the item kind:
 * activating a booster, equipping an avatar feature, showing a track title, or opening an outfit
 * pack. Pressing OK syncs the XP level when the profile is not the default one, then pops this
 * state and opens StateGameUnlock with the same OldLevel. OnExitState clears OldLevel, the swipe
 * controller and the cached dots position so the next opening starts fresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;

using App.Ui;
using BuildConfiguration;
using Client;
using Data.Models;
using Game2;

public class StateGameLevelUp : StateGameMenuBar
{
	public Button ButtonOk;
	public Canvas CanvasDots;
	public Canvas CanvasPage;
	public Canvas CanvasPage2;
	public Canvas CanvasSwipe;
	public Canvas CanvasSwipeContent;
	public Image ImageDots;
	public Label LabelLevel;
	/// <summary>
	/// Highest level already rewarded; CollectRewards grants rewards for each level above it up to
	/// the current level.
	/// </summary>
	public int OldLevel;

	protected EconomyManager economyManager;
	protected XmlGameEdition gameEdition;
	private List<RewardPage> pages;
	/// <summary>
	/// X of the dots canvas before any centering offset, cached on the first layout so that
	/// repeated layouts do not add the offset again. NaN means not yet measured.
	/// </summary>
	private float dotsBaseX = float.NaN;
	private SwipeController swipeController;
	protected XpTable xpTable;


	public StateGameLevelUp()
	{
	}


	public override void OnChildStateFinished(ControlNode node)
	{
		base.OnChildStateFinished(node);
		// Reached after SyncProgressAndClose has queued the XP sync, so closing continues into the
		// unlock screen once the transfer ends.
		if (node is StateNetworkTransfer)
		{
			OnPop(OpenUnlockState, true);
		}
	}


	public override void OnMessage(object message, ref bool handled)
	{
		base.OnMessage(message, ref handled);
		if (message is EconomyManager.BonusPayload)
		{
			// Bonus messages can change the inventory, so outfit-pack buttons for items no longer
			// owned are hidden again.
			RefreshPurchasedButtons();
		}
	}


	private void OpenUnlockState()
	{
		State.Get<StateGameUnlock>().OldLevel = OldLevel;
		ShowState(State.Get<StateGameUnlock>());
	}


	protected override void LayoutPages()
	{
		base.LayoutPages();
		// Layout callbacks can arrive from Load in OnOpen, before OnLateEnable has built the pages
		// and the controller; those calls are ignored.
		if (swipeController == null)
		{
			return;
		}

		for (int i = 0; i < pages.Count; i++)
		{
			RewardPage page = pages[i];
			// Page i sits i page-widths to the right, so the swipe controller can scroll between
			// pages by their offset.
			page.Canvas.SetX(i * page.Canvas.GetCurrentRect().width);
		}

		CanvasSwipe.IsVisible = true;
		// Centers the visible part of the dots texture. For example, 3 pages give a UV width of
		// 0.3, so on a 200-wide image the offset is 200 * 0.7 * 0.5 = 70.
		float offset = ImageDots.GetCurrentRect().width * (1f - ImageDots.GetUvRect().width) * 0.5f;
		if (float.IsNaN(dotsBaseX))
		{
			dotsBaseX = CanvasDots.GetCurrentRect().xMin;
		}
		CanvasDots.SetX(dotsBaseX + offset);
		CanvasDots.IsVisible = pages.Count > 1;

		swipeController.Refresh();
		// Every layout pass returns the view to the first page.
		swipeController.SetPage(0);
	}


	public override void OnExitState()
	{
		State.Get<MenuBarManager>().UnregisterState(this);
		OldLevel = 0;
		swipeController = null;
		dotsBaseX = float.NaN;
		base.OnExitState();
	}


	public override void OnOpen()
	{
		base.OnOpen();
		IsModal = true;
		State.Get<MenuBarManager>().RegisterState(this);

		xpTable = AppConfigStore.GetSection<XpTable>();
		economyManager = State.Get<EconomyManager>();
		gameEdition = State.Get<GameArgumentsBase>().Edition as XmlGameEdition;

		// Loading the skin fills the public control fields such as ButtonOk and CanvasPage, so it
		// must come before they are used below.
		Load(GuiReader.LoadSkin(this, "StateGameLevelUp", GetLayoutNames()));
		(RootControl as Magic.Gui.Unity.Controls.Control).LayoutChanged = LayoutPages;
		ButtonOk.OnAction = button => SyncProgressAndClose();

		int level = State.Get<XpManager>().CurrentLevel();
		LabelLevel.SetText(level.ToString("00"));

		// Stays hidden until LayoutPages has positioned the pages. The two templates are hidden
		// because only their clones are shown.
		CanvasSwipe.IsVisible = false;
		CanvasPage.IsVisible = CanvasPage2.IsVisible = false;
		CanvasDots.IsVisible = false;
	}


	protected void SyncProgressAndClose()
	{
		// A default profile has nothing to sync with the server, so it closes at once. Otherwise
		// closing resumes in OnChildStateFinished when the network transfer ends.
		if (!State.Get<ProfileManager>().CurrentProfile.IsDefaultProfile)
		{
			State.Get<StateNetworkTransfer>().AddCommand(new XpSyncRequest(this, State.Get<XpManager>().CurrentLevel()));
			GetState<StateNetworkTransfer>();
			return;
		}

		OnPop(OpenUnlockState, true);
	}


	protected override void OnLateEnable()
	{
		base.OnLateEnable();
		// Rewards are granted and the pages built before the controller and the dots are set up,
		// because both depend on pages.
		CollectRewards();

		if (swipeController == null)
		{
			swipeController = new SwipeController(CanvasSwipe, Core.AppServices.Display.SwipeThreshold, SwipeController.SwipeMode.Paged);
			swipeController.IsLooping = false;
		}

		UnityEngine.Rect dotsRect = ImageDots.GetUvRect();
		// Each page adds a tenth of the dots texture width, capped at the full width. For example,
		// 4 pages give 0.4, and 10 or more pages give 1.
		dotsRect.width = UnityEngine.Mathf.Clamp01(pages.Count * 0.1f);
		ImageDots.SetUvRect(dotsRect);

		LayoutPages();
	}


	public override void UpdateOrdered()
	{
		base.UpdateOrdered();
		// Swipe input is processed only while no modal state is blocking this one and the content
		// is shown.
		if (!IsDisabledByModalState && swipeController != null && CanvasContent != null && CanvasContent.IsVisible)
		{
			swipeController.Update();
		}
	}


	/// <summary>
	/// Extra layout names passed to the skin loader; empty here so subclasses can add their own.
	/// </summary>
	protected virtual List<string> GetLayoutNames()
	{
		return new List<string>();
	}


	/// <summary>
	/// Consumes the rewards list: each pass takes up to slotsPerPage items from its front and then
	/// removes them.
	/// </summary>
	private void BuildPages(List<XmlItemRef> rewards)
	{
		pages = new List<RewardPage>();

		// Exactly two rewards use the second template; any other count uses the default one.
		Canvas template = rewards.Count == 2 ? CanvasPage2 : CanvasPage;
		int slotsPerPage = template.GetControlsById<Canvas>("CanvasReward").Count;
		int rewardCount = rewards.Count;
		// For example, 7 rewards with 3 slots per template give ceil(7 / 3) = 3 pages holding 3, 3
		// and 1 rewards. With no rewards there are no pages.
		int pageCount = UnityEngine.Mathf.CeilToInt((float)rewardCount / (float)slotsPerPage);
		XpManager xpManager = State.Get<XpManager>();

		for (int pageIndex = 0; pageIndex < pageCount; pageIndex++)
		{
			Canvas pageCanvas = (Canvas)template.Clone(true);
			CanvasSwipeContent.AddChild(pageCanvas);
			pageCanvas.IsVisible = true;
			pageCanvas.SetUid("Content" + pageIndex);

			int count = Math.Min(slotsPerPage, rewards.Count);
			List<XmlItemRef> pageRewards = rewards.GetRange(0, count);
			List<Canvas> slots = pageCanvas.GetControlsById<Canvas>("CanvasReward");

			int slotIndex = 0;
			// A single reward on the default template goes into the second slot rather than the
			// first.
			if (template == CanvasPage && rewardCount == 1)
			{
				slotIndex = 1;
			}

			List<RewardEntry> entries = new List<RewardEntry>();
			for (int i = 0; i < pageRewards.Count; i++)
			{
				XmlItemRef itemRef = pageRewards[i];
				Canvas slot = slots[slotIndex];
				RewardEntry entry = new RewardEntry(itemRef);

				Image image = slot.GetControlById<Image>("ImageReward");
				Label countLabel = slot.GetControlById<Label>("LabelCount");

				// Prefers the item's first image and falls back to its shop image when that is
				// empty.
				string imageName = itemRef.Item.GetImage(1);
				if (string.IsNullOrEmpty(imageName))
				{
					imageName = itemRef.Item.ShopImage;
				}
				image.SetTexture(AssetBundleManager.LoadAssetWithDependencies(this, "Gui/Textures/" + imageName, true) as UnityEngine.Texture2D);

				bool isAvatarItem = economyManager.IsAvatarItem(itemRef.Id);
				bool isBooster = economyManager.IsBoosterArticle((XmlInAppArticle)itemRef.Item);
				bool isWeatherman = economyManager.IsWeathermanArticle((XmlInAppArticle)itemRef.Item);
				bool isOutfitPack = economyManager.IsOutfitPackArticle((XmlInAppArticle)itemRef.Item);
				// Coins are recognized by the item id "c" alone.
				bool isCoins = itemRef.Item.Id == "c";

				string itemName = string.Empty;
				if (isCoins)
				{
					itemName = Localizer.Text("Coins");
				}
				else if (isAvatarItem)
				{
					// Avatar item ids begin with a three-character feature key; the digits after
					// it are the feature value used by IsFeatureAttached and AttachRewardItem.
					string featureKey = itemRef.Item.Id.Substring(0, 3);
					itemName = Localizer.Text(featureKey);
				}
				else
				{
					itemName = Localizer.Text("StateGameShop.TextTitle." + itemRef.Item.Id);
				}

				Button actionButton = slot.GetControlById<Button>("ButtonAction");
				Button infoButton = slot.GetControlById<Button>("ButtonInfo");
				infoButton.OnAction = button => ShowToast(itemRef, itemName);

				if (isBooster)
				{
					actionButton.OnAction = button => ConsumeArticle(xpManager, itemRef, actionButton);
					((TextControl)actionButton).SetText(Localizer.Text("StateGameLevelUp.ButtonActivate"));
					// Hidden while the player already has a booster active.
					actionButton.IsVisible = !xpManager.HasBooster();
				}
				else if (isAvatarItem)
				{
					// Hidden when the avatar already wears this exact value.
					actionButton.IsVisible = !IsFeatureAttached(entry);
					((TextControl)actionButton).SetText(Localizer.Text("ButtonUse"));
					actionButton.OnAction = button => AttachRewardItem(entry, actionButton);
				}
				else if (isWeatherman)
				{
					actionButton.IsVisible = true;
					((TextControl)actionButton).SetText(Localizer.Text("ButtonShow"));
					actionButton.OnAction = button => ShowTrackInfo(itemRef, actionButton, countLabel);
				}
				else if (isOutfitPack)
				{
					actionButton.OnAction = button => OpenOutfitPack(itemRef, actionButton);
					((TextControl)actionButton).SetText(Localizer.Text("Open"));
				}
				else
				{
					actionButton.IsVisible = false;
				}

				countLabel.SetText(itemRef.Quantity + "x");
				// Removing the used slot puts the next free slot at the same index, so slotIndex
				// never needs to change. The slots still left afterwards are the unused ones
				// hidden below.
				slots.RemoveAt(slotIndex);
				entry.ButtonAttach = actionButton;
				entries.Add(entry);
			}

			foreach (Canvas unusedSlot in slots)
			{
				unusedSlot.IsVisible = false;
			}

			pages.Add(new RewardPage(pageCanvas, entries));
			rewards.RemoveRange(0, count);
		}
	}


	/// <summary>
	/// Levels run from OldLevel + 1 to the current level. For example, OldLevel 4 and level 6 check
	/// levels 5 and 6.
	/// </summary>
	private void CollectRewards()
	{
		int level = State.Get<XpManager>().CurrentLevel();
		List<XmlItemRef> rewards = new List<XmlItemRef>();
		InAppInventory inventory = State.Get<IabManager>().Inventory;

		for (int rewardLevel = OldLevel + 1; rewardLevel <= level; rewardLevel++)
		{
			string rewardKey = "r" + rewardLevel;
			string source = "levelup" + rewardLevel;
			// The marker item "r" + level records that this level was already paid out, so
			// reopening the screen does not grant it twice.
			if (inventory.HasItem(rewardKey))
			{
				continue;
			}

			XmlRewards rewardTable = AppConfigStore.GetSection<XmlRewards>();
			List<XmlItemRef> levelRewards = rewardTable.GetRewards(rewardLevel);
			foreach (XmlItemRef reward in levelRewards)
			{
				Logger.Log(LogCat.GAMEPLAY, "Got reward: " + reward.Item.Id + " quantity: " + reward.Quantity);
				// An owned non-consumable is not transferred again, but it is still listed on the
				// pages.
				if (reward.Item.Type == InAppItemType.NonConsumable && inventory.HasItem(reward.Id))
				{
					Logger.Log(LogCat.GAMEPLAY, "already got nonConsumable reward '" + reward.Id + "', so skipping");
				}
				else
				{
					inventory.TransferItem(source, 0, reward.Id, reward.Quantity, false);
				}
			}

			rewards.AddRange(levelRewards);
			// The marker is granted after the level's rewards, so that level is skipped in later
			// passes.
			inventory.TransferItem(source, 0, rewardKey, 1, false);
		}

		if (rewards.Count > 0)
		{
			// The inventory is saved only when at least one level produced rewards.
			inventory.Save();
		}

		BuildPages(rewards);
	}


	private bool IsFeatureAttached(RewardEntry entry)
	{
		int current = App.Automation.AppServices.GetAvatar().GetFeature(entry.Feature);
		// Parses the id after its three-character key in base 10, with -1 on failure, so an
		// unparsable id never matches.
		int value = Logger.ParseInt(entry.ItemRef.Id.Remove(0, 3), -1, 10);
		return value == current;
	}


	/// <summary>
	/// After one feature item is equipped, shows the Use button again on every other reward with
	/// the same feature, so the player can switch between them, then broadcasts the change.
	/// </summary>
	private void OnRewardAttached(RewardEntry attached)
	{
		List<RewardEntry> entries = (from page in pages
		                             from entry in page.Entries
		                             where entry.HasFeature()
		                             select entry).ToList();

		entries.RemoveAll(other => other.ItemRef.Id.Equals(attached.ItemRef.Id));
		if (entries.Count > 0)
		{
			entries.RemoveAll(other => other.Feature != attached.Feature);
		}

		foreach (RewardEntry entry in entries)
		{
			entry.ButtonAttach.IsVisible = true;
		}

		ControlNode.Broadcast(new FeatureUnlockedRequest { Feature = attached.Feature }, true);
	}


	public void RefreshPurchasedButtons()
	{
		IabManager iabManager = State.Get<IabManager>();
		foreach (RewardPage page in pages)
		{
			foreach (RewardEntry entry in page.Entries)
			{
				if (economyManager.IsOutfitPackArticle((XmlInAppArticle)entry.ItemRef.Item) && entry.ButtonAttach != null && entry.ButtonAttach.IsVisible && !iabManager.Inventory.HasItem(entry.ItemRef.Id))
				{
					entry.ButtonAttach.IsVisible = false;
				}
			}
		}
	}


	private void ShowToast(XmlItemRef itemRef, string itemName)
	{
		string text = Localizer.Text("StateGameLevelUp.Toast");
		string item = itemRef.Quantity + "x " + itemName;
		text = text.Replace("%item%", item);

		// Closes a toast that is already showing, so the new text replaces it.
		if (State.Get<StateToast>().IsReady)
		{
			State.Get<StateToast>().Close();
		}

		GetState<StateToast>().Text.SetText(text);
	}


	private void ConsumeArticle(XpManager xpManager, XmlItemRef itemRef, Button actionButton)
	{
		xpManager.PurchaseBooster((XmlInAppArticle)itemRef.Item);
		actionButton.IsVisible = false;
	}


	private void AttachRewardItem(RewardEntry entry, Button actionButton)
	{
		if (entry.HasFeature())
		{
			// Only a value above zero is applied and saved to the profile. Otherwise a warning is
			// logged, but the button is still hidden and the other entries are updated.
			int value = Logger.ParseInt(entry.ItemRef.Id.Remove(0, 3), -1, 10);
			if (value > 0)
			{
				App.Automation.AppServices.GetAvatar().SetFeature(entry.Feature, value);
				State.Get<ProfileManager>().Save();
			}
			else
			{
				Logger.Warning(LogCat.GAMEPLAY, "can't attach reward item " + entry.ItemRef.Id, null);
			}

			actionButton.IsVisible = false;
			OnRewardAttached(entry);
		}
	}


	private void ShowTrackInfo(XmlItemRef itemRef, Button actionButton, Label countLabel)
	{
		// A missing "track" parameter gives an empty track name to the title lookup.
		string track = itemRef.Item.HasParameter("track") ? itemRef.Item.Parameters["track"] : string.Empty;
		string title = economyManager.Weatherman.GetTrackTitle(track);

		actionButton.IsVisible = false;
		// The count label is reused to show the track title in place of the quantity.
		countLabel.IsVisible = true;
		countLabel.SetText(Localizer.Text(title));
	}


	private void OpenOutfitPack(XmlItemRef itemRef, Button actionButton)
	{
		State.Get<StateGameOpenOutfitPack>().SetSelectedItem(itemRef.Item);
		GetState<StateGameOpenOutfitPack>();
		actionButton.IsVisible = false;
	}


	/// <summary>
	/// One reward shown in a slot. Feature is END when the item maps to no avatar feature;
	/// ButtonAttach is the slot's action button.
	/// </summary>
	public class RewardEntry
	{
		public Button ButtonAttach;
		public CustomAvatar.FeatureId Feature;
		public XmlItemRef ItemRef;

		public RewardEntry(XmlItemRef itemRef)
		{
			ItemRef = itemRef;
			Feature = State.Get<EconomyManager>().FindFeatureId(ItemRef.Id);
		}

		public bool HasFeature()
		{
			return Feature != CustomAvatar.FeatureId.END;
		}
	}


	public class RewardPage
	{
		public Canvas Canvas;
		public List<RewardEntry> Entries;

		public RewardPage(Canvas canvas, List<RewardEntry> entries)
		{
			Canvas = canvas;
			Entries = entries;
		}
	}


	public class FeatureUnlockedRequest
	{
		public CustomAvatar.FeatureId Feature;
	}
}
