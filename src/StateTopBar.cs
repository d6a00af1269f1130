/*
 * Top bar showing the player name, an XP progress bar and a booster slot whose controls depend on
 * the current booster. UpdateOrdered calls UpdateBooster every frame, but it redraws only when
 * GetBoosterState differs from the cached boosterState. HandleEvent forces a redraw by setting
 * that cache to Idle, a value GetBoosterState never returns. With no booster running, the slot
 * shows an owned booster if any, else the preferred purchasable one chosen by BoosterComparer.
 * Subclasses supply shop opening and asset paths through virtual members.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Experience;
using UnityEngine;

public class StateTopBar : State
{
	public Magic.Gui.Unity.Controls.Button ButtonActivateBooster;
	public Magic.Gui.Unity.Controls.Button ButtonAvatar;
	public Magic.Gui.Unity.Controls.Button ButtonGetBooster;
	public Magic.Gui.Unity.Controls.Button ButtonProfile;
	public Magic.Gui.Unity.Controls.Button ButtonReactivateBooster;
	public Magic.Gui.Unity.Controls.Canvas CanvasUserInfo;
	public Magic.Gui.Unity.Controls.Image ImageBooster;
	public Magic.Gui.Unity.Controls.Image ImageXpBar;
	public Magic.Gui.Unity.Controls.Label LabelBoosterAmount;
	public Magic.Gui.Unity.Controls.Label LabelBoosterCountdown;
	public Magic.Gui.Unity.Controls.Label LabelUsername;

	/// <summary>
	/// Cached state for change detection; Idle means unknown and makes the next UpdateBooster
	/// redraw.
	/// </summary>
	private BoosterState boosterState;
	protected EconomyManager economy;
	protected XmlGameEdition gameEdition;
	/// <summary>
	/// Booster chosen for the idle slot, cleared whenever inventory, unlocks or a stopped booster
	/// may change the choice.
	/// </summary>
	private XmlInAppArticle currentBoosterArticle;
	private XpBarController xpBar;
	protected XpManager xpManager;

	public StateTopBar() { }

	public override void Initialize()
	{
		base.Initialize();

		gameEdition = getManager<GameArgumentsBase>().Edition as XmlGameEdition;
		economy = getManager<EconomyManager>();
		xpManager = getManager<XpManager>();

		A(Magic.Gui.Unity.Reader.GuiReader.A(this, "StateTopBar", GetAssetPaths()));

		RootControl.LayoutChanged = OnLayoutChanged;
		ButtonProfile.OnClick = (_) => ControlNode.A(new StateMenuBar.MenuBarRequest
		{
			TargetState = getManager<StateProfile>()
		}, true);
		ButtonAvatar.Active = gameEdition.DressCustomization;
		ButtonAvatar.OnClick = (_) => ControlNode.A(new StateMenuBar.MenuBarRequest
		{
			TargetState = getManager<StateGameAvatar>()
		}, true);
		// Booster buttons start hidden except the get button; UpdateBooster sets their visibility
		// from the first frame on.
		ButtonReactivateBooster.Active = false;
		ButtonReactivateBooster.OnClick = (_) => getManager<XpManager>().RequestServerTime();
		ButtonActivateBooster.Active = false;
		ButtonActivateBooster.OnClick = (_) => TryToActivateCurrentBooster();
		ButtonGetBooster.Active = true;
		ButtonGetBooster.OnClick = (_) => OpenShop(XmlShopCategory.BOOSTER);

		// The bar controller is created here, so HandleEvent and OnLayoutChanged assume Initialize
		// ran first.
		xpBar = new XpBarController(RootControl);
		xpBar.Reload();
		currentBoosterArticle = null;
		boosterState = BoosterState.Idle;
		RefreshUsername();
	}

	protected void CloseOtherSiblings()
	{
		if (Parent != null && Parent is State)
		{
			State state = Parent as State;
			List<ControlNode> list = state.ChildList;
			// Iterates from the end, so if OnDestroy removes the node from ChildList the unvisited
			// indices stay valid.
			for (int i = list.Count - 1; i >= 0; i--)
			{
				ControlNode controlNode = list[i];
				if (controlNode != this)
				{
					controlNode.OnDestroy();
				}
			}
		}
	}

	public override void HandleEvent(object message, ref bool handled)
	{
		base.HandleEvent(message, ref handled);
		// A profile change refreshes the name and XP bar and resets the booster slot. It then
		// queues points-generation events after a Facebook disconnect or a conversion to a default
		// profile, or renames progress after a Facebook import.
		if (message is ProfileManager.ProfileChangedEvent)
		{
			ProfileManager.ProfileChangedEvent refreshing = message as ProfileManager.ProfileChangedEvent;
			RefreshUsername();
			boosterState = BoosterState.Idle;
			xpBar.Reload();
			Magic.Game.Common.Profile.XmlProfile currentProfile = getManager<ProfileManager>().CurrentProfile;
			if (refreshing.FacebookDisconnected)
			{
				getManager<StateQueueManager>().AddPointsGenerationEvents();
			}
			else if (refreshing.FacebookImportSuccess)
			{
				currentProfile.Progress.OnRenamed(currentProfile.Player.Nickname);
			}
			else if (refreshing.ProfileConversionSuccess && currentProfile.IsDefaultProfile)
			{
				getManager<StateQueueManager>().AddPointsGenerationEvents();
			}
		}
		else if (message is ProfileManager.ProfileChangedEvent2)
		{
			boosterState = BoosterState.Idle;
		}
		else if (message is IabManager.BillingContext)
		{
			xpBar.Reload();
			boosterState = BoosterState.Idle;
		}
		else if (message is Client.LocaleUtility.LocaleDefaults)
		{
			// Ignore
		}
		else if (message is XpManager.XpTallyMessage)
		{
			XpManager.XpTallyMessage tallyMessage = message as XpManager.XpTallyMessage;
			// The bar animates to the percentage of the current level reached, not to an absolute
			// XP amount.
			int relativeLevelProgressPercentage = tallyMessage.Tally.calcRelativeLevelProgressPercentage();
			xpBar.AnimateGain(relativeLevelProgressPercentage);
		}
		else if (message is IabManager.InventoryUpdate)
		{
			IabManager.InventoryUpdate inventoryUpdate = message as IabManager.InventoryUpdate;
			// Only booster products matter here; clearing the article makes the idle slot choose
			// again with the new counts.
			if (economy.IsBoosterItemId(inventoryUpdate.Record.ProductId))
			{
				currentBoosterArticle = null;
				boosterState = BoosterState.Idle;
			}
		}
		else if (message is XpManager.PendingUnlocks)
		{
			if (currentBoosterArticle != null)
			{
				currentBoosterArticle = null;
				boosterState = BoosterState.Idle;
			}
		}
		else if (message is XpBooster.BoosterStoppedEvent && currentBoosterArticle != null)
		{
			currentBoosterArticle = null;
			boosterState = BoosterState.Idle;
		}
	}

	public override void HandleEscape(ref bool handled)
	{
		// Escape passes to the parent only when the parent is a State that doesn't always receive
		// escape itself and WebViewPluginManager.au() is false; otherwise it stays unhandled here.
		if (Parent != null && Parent is State && !(Parent as State).AlwaysReceiveKeyEscEvent &&
			!getManager<WebViewPluginManager>().au())
		{
			(Parent as State).HandleEscape(ref handled);
		}
	}

	public override void UpdateOrdered()
	{
		base.UpdateOrdered();
		if (xpBar != null)
		{
			xpBar.Update();
		}
		UpdateBooster();
		// The countdown is refreshed every frame while active, since UpdateBooster only redraws on
		// state changes.
		if (boosterState == BoosterState.Active)
		{
			string text = economy.FormatHoursMinutesSeconds(xpManager.Booster.GetRemainingTime());
			LabelBoosterCountdown.Text = text;
		}
	}

	protected virtual List<string> GetAssetPaths()
	{
		return new List<string>();
	}

	public void HideAvatarButton()
	{
		ButtonAvatar.FadeActive(false);
	}

	public void OnLayoutChanged()
	{
		xpBar.UpdateBarWidth();
	}

	protected virtual void OpenShop(XmlShopCategory category)
	{
	}

	protected virtual void RefreshUsername()
	{
		Magic.Game.Common.Profile.XmlProfile currentProfile = getManager<ProfileManager>().CurrentProfile;
		// Default profiles show the nickname passed through the localizer, with the nickname
		// itself as fallback; other profiles show it as stored.
		bool flag = !currentProfile.IsDefaultProfile;
		LabelUsername.Text = ((!flag) ? Client.Localizer.Get(currentProfile.Player.Nickname, currentProfile.Player.Nickname) : currentProfile.Player.Nickname);
	}

	void TryToActivateCurrentBooster()
	{
		if (currentBoosterArticle == null)
		{
			return;
		}
		xpManager.PurchaseBooster(currentBoosterArticle);
		// Refreshes at once so the slot reflects the purchase if the booster state changed.
		UpdateBooster();
	}

	BoosterState GetBoosterState()
	{
		// No booster object means NoBooster; otherwise IsActive separates Active from Expired.
		bool flag = xpManager.Booster != null;
		if (!flag)
		{
			return BoosterState.NoBooster;
		}
		return xpManager.Booster.IsActive() ? BoosterState.Active : BoosterState.Expired;
	}

	XmlInAppArticle GetCurrentBoosterArticle()
	{
		Game2.InAppInventory inventory = getManager<IabManager>().Inventory;
		
		List<XmlInAppItem> list = economy.PurchaseableBoosterItems.ToList();
		List<XmlInAppItem> list2 = new List<XmlInAppItem>();

		// Owned boosters with a positive count are preferred; purchasable ones are the fallback.
		foreach (string text in inventory.GetItems().Keys)
		{
			if (economy.IsBoosterItemId(text) && inventory.GetItems().Get(text) > 0)
			{
				list2.Add(economy.AvailableBoosterItems.Find((XmlInAppItem o) => o.Id.Equals(text)));
			}
		}
		
		// Sorting with BoosterComparer and then reversing puts first the item with the lowest demo
		// parameter and, among equal ones, the highest multiplier.
		list2.Sort(new BoosterComparer());
		list2.Reverse();
		
		if (list2.Count > 0)
		{
			return list2[0];
		}
		list.Sort(new BoosterComparer());
		list.Reverse();
		if (list.Count > 0)
		{
			return list[0];
		}

		return null;
	}

	Texture2D GetBoosterTexture(XmlInAppArticle article)
	{
		if (article == null)
		{
			return null;
		}
		// Uses image variant 2 of the article, loaded from Gui/Textures/.
		string image = article.GetImage(2);
		return AssetBundleManager.LoadAssetWithDependencies(this, "Gui/Textures/" + image, true) as Texture2D;
	}

	void UpdateBooster()
	{
		BoosterState state = GetBoosterState();
		if (state == boosterState)
		{
			return;
		}
		// All five booster controls are hidden first, then each state enables its own set.
		// Example: Expired shows the countdown as --:--:-- along with the reactivate button.
		boosterState = state;
		LabelBoosterAmount.Active = false;
		LabelBoosterCountdown.Active = false;
		ButtonActivateBooster.Active = false;
		ButtonReactivateBooster.Active = false;
		ButtonGetBooster.Active = false;
		if (boosterState == BoosterState.Active)
		{
			LabelBoosterCountdown.Active = true;
			ButtonGetBooster.Active = true;
			string text = economy.FormatHoursMinutesSeconds(xpManager.Booster.GetRemainingTime());
			LabelBoosterCountdown.Text = text;
			ImageBooster.Texture = GetBoosterTexture(xpManager.Booster.Article());
		}
		else if (boosterState == BoosterState.Expired)
		{
			LabelBoosterCountdown.Active = true;
			ButtonReactivateBooster.Active = true;
			LabelBoosterCountdown.Text = "--:--:--";
			ImageBooster.Texture = GetBoosterTexture(xpManager.Booster.Article());
		}
		else
		{
			if (currentBoosterArticle == null)
			{
				currentBoosterArticle = GetCurrentBoosterArticle();
			}
			// With no booster article the slot stays hidden, and since boosterState is already
			// NoBooster it isn't retried until an event resets the cache to Idle.
			if (currentBoosterArticle == null)
			{
				return;
			}
			ImageBooster.Texture = GetBoosterTexture(currentBoosterArticle);
			Game2.InAppInventory inventory = getManager<IabManager>().Inventory;
			int amount = inventory.GetItems().Get(currentBoosterArticle.Id);
			LabelBoosterAmount.Text = amount + "x";
			LabelBoosterAmount.Active = true;
			// A count of 0 shows 0x with the get button instead of the activate button.
			if (amount > 0)
			{
				ButtonActivateBooster.Active = true;
			}
			else
			{
				ButtonGetBooster.Active = true;
			}
		}
	}

	private class BoosterComparer : IComparer<XmlInAppItem>
	{
		/// <summary>
		/// Orders by demo descending, then by multiplier ascending. Example: equal demo values with
		/// multipliers 2 and 3 sort as 2, 3, which callers reverse to 3, 2.
		/// </summary>
		public int Compare(XmlInAppItem first, XmlInAppItem second)
		{
			int num = second.Parameters["demo"].CompareTo(first.Parameters["demo"]);
			if (num == 0)
			{
				num = first.Parameters["multiplier"].CompareTo(second.Parameters["multiplier"]);
			}
			return num;
		}
	}

	private enum BoosterState
	{
		Idle,
		NoBooster,
		Active,
		Expired
	}
}
