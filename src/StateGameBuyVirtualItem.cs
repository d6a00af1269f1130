/*
 * Runs a coin purchase of one item through child states. OnEnter clears Success and needCoins and,
 * when Item is set, checks ownership and balance. A held non-consumable ends the flow, too few
 * coins opens StateError, and otherwise StateGameShopConfirm opens. OnChildResult buys after a
 * confirmed result. After an error caused by missing coins, it requests the shop on its coins
 * category. In all cases except a confirmed buy, it then runs CloseIfOpen and sends the queued
 * requests.
 */
using System;
using System.Collections.Generic;
using Magic.Gui.Unity.Controls;

public class StateGameBuyVirtualItem : State
{
	public bool Success;

	private XmlInAppItem item;

	private bool needCoins;

	public bool OpenShopOnMissingCoins = true;

	public XmlInAppItem Item
	{
		get
		{
			return item;
		}
		set
		{
			item = value;
		}
	}

	public bool NeedCoins
	{
		get
		{
			return needCoins;
		}
	}

	public override void OnChildResult(ControlNode controlNode)
	{
		List<object> list = new List<object>();
		base.OnChildResult(controlNode);
		List<XmlShopCatalog> catalogs = global::BuildConfiguration.AppConfigStore.GetSection<XmlShop>().Catalogs;
		// Cleared when the shop config has no coins catalog; once false, it stays false until
		// Reset.
		OpenShopOnMissingCoins &= catalogs.Find(IsCoinsCatalog) != null;
		if (controlNode is StateError && needCoins && OpenShopOnMissingCoins)
		{
			list.Add(new StateMenuBar.MenuBarRequest
			{
				aVY = State.ar<StateGameShop>()
			});
			// A shop that already has a parent gets the category as a message; otherwise it is
			// stored in SelectedCategory.
			if (State.ar<StateGameShop>().HasParent())
			{
				list.Add(new StateGameShop.CategoryMessage
				{
					Category = XmlShopCategory.COINS
				});
			}
			else
			{
				State.ar<StateGameShop>().SelectedCategory = XmlShopCategory.COINS;
			}
		}
		else
		{
			StateGameShopConfirm stateGameShopConfirm = controlNode as StateGameShopConfirm;
			if (stateGameShopConfirm != null && stateGameShopConfirm.Confirmed && stateGameShopConfirm.Item != null)
			{
				Buy(stateGameShopConfirm.Item);
				return;
			}
		}
		// Queued requests go to ControlNode.A only after CloseIfOpen.
		CloseIfOpen();
		if (list.Count <= 0)
		{
			return;
		}
		foreach (object item in list)
		{
			ControlNode.A(item, true);
		}
	}

	public override void Reset()
	{
		OpenShopOnMissingCoins = true;
		base.Reset();
	}

	public override void OnEnter()
	{
		base.OnEnter();
		Success = false;
		needCoins = false;
		if (Item != null)
		{
			TryBuy(Item);
		}
	}

	private void Buy(XmlInAppItem xmlInAppItem)
	{
		EconomyManager econoMan = State.ar<EconomyManager>();
		// Grants one unit, tagged with the parent's source name. On failure, needCoins makes the
		// following StateError result lead to the coins shop.
		Success = econoMan.GrantItem(xmlInAppItem, 1, GetSourceName());
		if (Success)
		{
			b();
		}
		else
		{
			needCoins = true;
			StateError obj = aK<StateError>();
			LabelLocalized text = obj.Text;
			text.A(global::Client.Localizer.C("StateGameShop.NotEnoughCredits"));
		}
	}

	private bool CanBuy(string itemId)
	{
		IabManager iabMan = State.ar<Game>().IabManager;
		global::Game2.InAppInventory inventory = iabMan.Inventory;
		bool flag = inventory.GetItems().Get(itemId) > 0;
		// A non-consumable already held closes the flow without any message.
		bool flag2 = Item.Type == XmlInAppArticle.InAppType.CONSUMABLE;
		if (!flag2 && flag)
		{
			CloseIfOpen();
			return false;
		}
		EconomyManager economyManager = State.ar<EconomyManager>();
		int ca = economyManager.GetItemPrice(itemId).ca;
		// The price is compared with the inventory count under key c. For example, price 50 with
		// 30 fails, while 50 with 50 passes.
		if (ca > inventory.GetItems().Get("c"))
		{
			needCoins = true;
			StateError obj = aK<StateError>();
			LabelLocalized text = obj.Text;
			text.A(global::Client.Localizer.C("StateGameShop.NotEnoughCredits"));
			return false;
		}
		return true;
	}

	private void TryBuy(XmlInAppItem xmlInAppItem)
	{
		if (CanBuy(xmlInAppItem.Id))
		{
			// The buy runs once the confirm child closes with OK (OnChildResult).
			State.ar<StateGameShopConfirm>().Item = xmlInAppItem;
			aK<StateGameShopConfirm>();
		}
	}

	private void CloseIfOpen()
	{
		if (HasParent())
		{
			b();
		}
	}

	private string GetSourceName()
	{
		State state = Parent as State;
		// Uses the parent state's RootControl.A() when available, otherwise the parent's type
		// name.
		return (state == null || state.RootControl == null) ? Parent.GetType().Name : state.RootControl.A();
	}

	private static bool IsCoinsCatalog(XmlShopCatalog c)
	{
		return c.Category == XmlShopCategory.COINS;
	}
}
