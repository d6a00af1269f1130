/*
 * Modal menu-bar screen that lists outfit packs as cards. On entry, it records the top bar's
 * parent (if any) so OnLeave can hand the top bar back to that parent's d method. It then
 * registers with MenuBarManager, loads its layout and builds the cards. Each card shows either an
 * open button or a buy canvas, depending on whether the pack is held. OnMessage updates every card
 * when a bonus payload or item grant arrives. OnClose refreshes the avatar items.
 */
using System;
using System.Collections.Generic;
using Magic.Gui.Unity.Controls;

public class StateGameBuyOutfitPack : StateMenuBar
{
	public Button ButtonCancel;

	public Button ButtonOk;

	public Canvas CanvasOutfitPack;

	public Canvas CanvasPage;

	private List<ItemCard> itemCards;

	private State topBarParent;

	public override void OnLeave()
	{
		State.ar<MenuBarManager>().UnregisterState(this);
		if (topBarParent != null)
		{
			topBarParent.d(State.ar<StateTopBar>());
		}
		base.OnLeave();
	}

	public override void OnEnter()
	{
		base.OnEnter();
		base.IsModal = true;
		// Cleared on each entry, so a parent from an earlier visit is not restored when the top
		// bar currently has none.
		topBarParent = null;
		if (State.ar<StateTopBar>().HasParent())
		{
			topBarParent = State.ar<StateTopBar>().Parent as State;
			State.ar<StateTopBar>().b();
		}
		State.ar<MenuBarManager>().RegisterState(this);
		A(Magic.Gui.Unity.Reader.GuiReader.A(this, "StateGameBuyOutfitPack", null));
		RootControl.LayoutChanged = new Action(base.v);
		// OK and Cancel both only close the screen.
		ButtonCancel.Click = ButtonOk.Click = new Action<Button>(this.OnCloseClicked);
		BuildCards();
	}

	public override void OnMessage(object o, ref bool p)
	{
		// Other messages are ignored, and p is left untouched.
		if (o is EconomyManager.BonusPayload || o is IabManager.ItemGrant)
		{
			// Cards reread the live inventory, so a pack granted while open switches from buy to
			// open.
			UpdateCards();
		}
	}

	public override void OnClose()
	{
		State.ar<StateGameAvatar>().RefreshAllItems();
		base.OnClose();
	}

	public void BuyItem(XmlInAppItem o)
	{
		State.ar<StateGameBuyVirtualItem>().Item = o;
		this.aK<StateGameBuyVirtualItem>();
	}

	public void OpenItem(XmlInAppItem o)
	{
		State.ar<StateGameOpenOutfitPack>().SetSelectedItem(o);
		this.aK<StateGameOpenOutfitPack>();
	}

	public void UpdateCards()
	{
		using (List<ItemCard>.Enumerator enumerator = itemCards.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				enumerator.Current.Update();
			}
		}
	}

	private void BuildCards()
	{
		List<XmlInAppItem> items = global::BuildConfiguration.AppConfigStore.GetSection<XmlInAppBilling>().GetItems();
		// Only items EconomyManager reports as outfit packs are kept, sorted ascending by their
		// items parameter.
		List<XmlInAppItem> list = new List<XmlInAppItem>(items.FindAll(IsOutfitPack));
		List<XmlInAppItem> list2 = list;
		list2.Sort(CompareItemCount);
		// Slots are counted from the CanvasItem canvases on the page, and extra packs are dropped.
		// For example, 5 packs and 3 slots keep the first three; 2 packs and 3 slots hide
		// CanvasItem2.
		int count = CanvasPage.FindAll<Canvas>("CanvasItem").Count;
		if (list.Count > count)
		{
			list = list.GetRange(0, count);
		}
		itemCards = new List<ItemCard>();
		for (int i = 0; i < count; i++)
		{
			// Slots are fetched by id CanvasItem0, CanvasItem1 and so on, so the page ids must
			// follow that numbering.
			Canvas controlById = CanvasPage.GetControlById<Canvas>("CanvasItem" + i);
			if (i < list.Count)
			{
				XmlInAppItem item = list[i];
				ItemCard item2 = new ItemCard(this, controlById, item);
				itemCards.Add(item2);
			}
			else
			{
				controlById.Visible = false;
			}
		}
	}

	private void OnCloseClicked(Button button)
	{
		this.OnClose();
	}

	private static bool IsOutfitPack(XmlInAppItem o)
	{
		return State.ar<EconomyManager>().IsOutfitPackArticle(o);
	}

	private static int CompareItemCount(XmlInAppItem o, XmlInAppItem p)
	{
		// Gives ascending order of the items parameter, using its own CompareTo.
		return o.Parameters["items"].CompareTo(p.Parameters["items"]);
	}

	private class ItemCard
	{
		private Button openButton;

		private Canvas canvas;

		private Canvas buyCanvas;

		private XmlInAppItem item;

		private State owner;

		public ItemCard(State p0, Canvas p1, XmlInAppItem p2)
		{
			owner = p0;
			item = p2;
			canvas = p1;
			Image imageItem = p1.GetControlById<Image>("ImageItem");
			openButton = p1.GetControlById<Button>("ButtonOpen");
			Button buyMoreButton = p1.GetControlById<Button>("ButtonBuyMore");
			buyCanvas = p1.GetControlById<Canvas>("CanvasBuy");
			Label coinsLabel = p1.GetControlById<Label>("LabelCoins");
			Label countLabel = p1.GetControlById<Label>("LabelCount");
			// The default image is ShopItems/<id>.png unless GetImage(1) returns a non-empty path.
			string text = "ShopItems/" + item.Id + ".png";
			if (!string.IsNullOrEmpty(item.GetImage(1)))
			{
				text = item.GetImage(1);
			}
			IabManager iabManager = State.ar<IabManager>();
			int num = iabManager.Inventory.GetItems().Get(item.Id);
			// A held count above zero shows open and hides the buy canvas; Update applies the same
			// rule later.
			bool visible = num > 0;
			openButton.Visible = visible;
			buyCanvas.Visible = !visible;
			// The handlers capture this card's item and cast owner back to StateGameBuyOutfitPack,
			// so p0 must be that screen.
			buyMoreButton.Click = (Button b) => (owner as StateGameBuyOutfitPack).BuyItem(item);
			openButton.Click = (Button b) => (owner as StateGameBuyOutfitPack).OpenItem(item);
			EconomyManager economyManager = State.ar<EconomyManager>();
			XmlVirtualItem xmlVirtualItem = economyManager.GetItemPrice(item.Id);
			// The coins label shows the ca field of the item's price.
			string text2 = xmlVirtualItem.ca.ToString();
			coinsLabel.A(text2);
			string text3 = global::Client.Localizer.C("StateGameBuyOutfitPack.ItemCount");
			// Each %count% in the localized text becomes the pack's items parameter.
			text3 = text3.Replace("%count%", string.Empty + item.Parameters["items"]);
			countLabel.A(text3);
			imageItem.A(AssetBundleManager.LoadAssetWithDependencies(owner, "Gui/Textures/" + text, true) as UnityEngine.Texture2D);
		}

		public void Update()
		{
			IabManager iabManager = State.ar<IabManager>();
			int num = iabManager.Inventory.GetItems().Get(item.Id);
			bool visible = num > 0;
			openButton.Visible = visible;
			buyCanvas.Visible = !visible;
		}
	}
}
