/*
 * Runs a modal dialog that confirms a coin purchase of one XmlInAppItem. The caller sets Item
 * before Enter, which loads the layout and fills title, text, price and the bundle warning. OK or
 * Cancel sets Confirmed (true only for OK) and calls b(). While the dialog is open, sale events
 * reprice the coin label and UpdateOrdered shows the countdown of any active sale.
 * ConfirmItemGroup holds a titled group of items with a cached total coin cost.
 */
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using Magic_Application;
using System;
using System.Collections.Generic;
using UnityEngine;

public class StateGameShopConfirm : State
{
	protected const string GuiTexturesPath = "Gui/Textures/";

	protected const string ShopItemsPath = "ShopItems/";

	public Button ButtonCancel;

	public Button ButtonOk;

	public Text TextBundleWarning;

	public Label LabelCoins;

	public Label LabelCountdown;

	public Text TextItem;

	public Text TextTitle;

	private EconomyManager economy;

	private Func<XmlInAppItem, bool> isItemOwned;

	private bool confirmed;

	private XmlInAppItem item;

	/// <summary>
	/// Created by the first constructor and shared by all instances. It is the ownership test for
	/// IsBundlePartiallyOwned.
	/// </summary>
	private static Func<XmlInAppItem, bool> ownedPredicate;

	public bool Confirmed
	{
		get
		{
			return this.confirmed;
		}
		private set
		{
			this.confirmed = value;
		}
	}

	public XmlInAppItem Item
	{
		get
		{
			return this.item;
		}
		set
		{
			this.item = value;
		}
	}

	public StateGameShopConfirm()
	{
		if (StateGameShopConfirm.ownedPredicate == null)
		{
			StateGameShopConfirm.ownedPredicate = new Func<XmlInAppItem, bool>(StateGameShopConfirm.IsOwnedItem);
		}
		this.isItemOwned = StateGameShopConfirm.ownedPredicate;
	}

	public override void Exit()
	{
		State.ar<MenuBarManager>().UnregisterState(this);
		base.Exit();
	}

	public override void HandleMessage(object o, ref bool p)
	{
		base.HandleMessage(o, ref p);
		// A sale end with LinkItemVisibility calls b() whatever the item is. Otherwise, only for
		// this item, the price is reset and the countdown cleared.
		if (o is EconomyManager.SaleEndedEvent)
		{
			EconomyManager.SaleEndedEvent saleEnded = o as EconomyManager.SaleEndedEvent;
			if (saleEnded.Article.Cz.SaleDefinition.LinkItemVisibility)
			{
				this.b();
				return;
			}
			if (!object.Equals(saleEnded.Article.Cz.Id, this.Item.Id))
			{
				return;
			}
			int price = this.economy.GetItemPrice(saleEnded.Article.Cz.Id).ca;
			this.LabelCoins.A(this.economy.GetItemPrice(price, false));
			this.LabelCountdown.A(string.Empty);
			return;
		}
		else
		{
			if (o is EconomyManager.SaleStartedEvent)
			{
				EconomyManager.SaleStartedEvent saleStarted = o as EconomyManager.SaleStartedEvent;
				if (!object.Equals(saleStarted.Article.Cz.Id, this.Item.Id))
				{
					return;
				}
				int num = this.economy.GetItemPrice(saleStarted.Article.Cz.Id).ca;
				this.LabelCoins.A(this.economy.GetItemPrice(num, false));
				return;
			}
		}
	}

	public override void Enter()
	{
		base.Enter();
		this.IsModal = true;
		State.ar<MenuBarManager>().RegisterState(this);
		base.A(GuiReader.A(this, "StateGameShopConfirm", null));
		this.economy = State.ar<EconomyManager>();
		if (this.Item != null)
		{
			this.ShowItem(this.Item);
		}
		this.ButtonOk.OnAction = new Action<Button>(this.OnOkClicked);
		this.ButtonCancel.OnAction = new Action<Button>(this.OnCancelClicked);
	}

	private void OnButtonClicked(Button o)
	{
		this.Confirmed = o == this.ButtonOk;
		this.b();
	}

	/// <summary>
	/// Each text first tries a confirm-specific localization key; an empty result falls back to the
	/// shop key for the same item id.
	/// </summary>
	private void ShowItem(XmlInAppItem o)
	{
		if (o == null)
		{
			global::Client.Logger.Error("1", null);
			this.b();
		}
		this.Item = o;
		int price = this.economy.GetItemPrice(this.Item.Id).ca;
		string str = global::Client.Localizer.Get(string.Concat("StateGameShopConfirm.TextTitle.", this.Item.Id), string.Empty);
		if (string.IsNullOrEmpty(str))
		{
			str = global::Client.Localizer.C(string.Concat("StateGameShop.TextTitle.", this.Item.Id));
		}
		this.TextTitle.A(str);
		string str1 = global::Client.Localizer.Get(string.Concat("StateGameShopConfirm.Text.", this.Item.Id), string.Empty);
		if (string.IsNullOrEmpty(str1))
		{
			str1 = global::Client.Localizer.C(string.Concat("StateGameShop.Text.", this.Item.Id));
		}
		// %xptime% is replaced only for booster articles that define "durationInHours".
		if (this.economy.IsBoosterArticle(this.Item) && this.Item.Parameters.ContainsKey("durationInHours"))
		{
			str1 = str1.Replace("%xptime%", this.Item.Parameters["durationInHours"]);
		}
		this.TextItem.A(str1);
		this.LabelCoins.A(this.economy.GetItemPrice(price, false));
		// The warning shows only for bundles that IsBundlePartiallyOwned reports as partly owned.
		this.TextBundleWarning.Visible = (!this.Item.IsBundle() ? false : this.Item.IsBundlePartiallyOwned(this.isItemOwned));
	}

	public override void UpdateOrdered()
	{
		base.UpdateOrdered();
		XmlInAppSale xmlInAppSale = this.economy.GetActiveSale(this.Item);
		if (xmlInAppSale != null)
		{
			TimeSpan timeSpan = this.economy.GetSaleCountdown(xmlInAppSale);
			this.LabelCountdown.A(this.economy.FormatHoursMinutesSeconds(timeSpan));
		}
	}

	/// <summary>
	/// An item counts as owned when its inventory count is above zero.
	/// </summary>
	private static bool IsOwnedItem(XmlInAppItem o)
	{
		return State.ar<IabManager>().Inventory.A().Get(o.Id) > 0;
	}

	private void OnOkClicked(Button o)
	{
		this.OnButtonClicked(o);
	}

	private void OnCancelClicked(Button o)
	{
		this.OnButtonClicked(o);
	}

	public class ConfirmItemGroup
	{
		public string title;

		public List<XmlInAppItem> items = new List<XmlInAppItem>();

		public Texture2D Image;

		public string TextDescription;

		/// <summary>
		/// -1 means not yet computed. The first TotalCost read sums the items' prices and caches
		/// the result; for example, prices 100 and 250 give 350. Later price changes are not
		/// reflected.
		/// </summary>
		private int totalCost = -1;

		public int TotalCost
		{
			get
			{
				if (this.totalCost < 0)
				{
					this.totalCost = 0;
					foreach (XmlInAppItem xmlInAppItem in this.items)
					{
						this.totalCost = this.totalCost + State.ar<EconomyManager>().GetItemPrice(xmlInAppItem.Id).ca;
					}
				}
				return this.totalCost;
			}
		}

		public ConfirmItemGroup(List<XmlInAppItem> items, Texture2D image, string description, string title)
		{
			this.title = title;
			this.Image = image;
			this.TextDescription = description;
			this.items = items;
		}
	}
}
