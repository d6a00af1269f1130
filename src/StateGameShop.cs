/*
 * Runs the shop menu state. Enter picks a category (BUNDLES when none is set), loads the shop
 * config and the product list, and builds the GUI only once server time has been received and, if
 * real-currency articles exist, products are present. Otherwise it opens a network transfer or a
 * connecting message, and the build is retried from HandleControlNode or the product-list event.
 * There is one ShopPageCatalog per category in catalogs, created lazily by SelectCategory, and
 * CurrentCatalog finds it through SelectedCategory. Purchase, grant, sale, booster and unlock
 * messages either rebuild the shown catalog or flag hidden ones IsReady, so that the next
 * selection recreates them.
 */
using Api.Requests;
using App.Experience;
using App.Ui;
using BuildConfiguration;
using Data.Models;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using Magic_Application;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Canvas = Magic.Gui.Unity.Controls.Canvas;

public partial class StateGameShop : StateGameMenuBar
{
	public const string DLC_SHOP = "Shop";

	public const string GUI_PATH = "Gui/Textures/";

	public const string SHOP_PATH = "ShopItems/";

	public Button ButtonBack;

	[OptionalField(new MagicPlatform[] { })]
	public Button ButtonRestore;

	public Action Callback;

	public Canvas CanvasDots;

	public Canvas CanvasPage;

	[OptionalField(new MagicPlatform[] { })]
	public Canvas CanvasRestore;

	public Canvas CanvasSwipe;

	public Canvas CanvasSwipeContent;

	public Canvas CanvasViewport;

	public Image ImageDots;

	public XmlShopCategory SelectedCategory;

	/// <summary>
	/// Null before Enter and after Exit. Holds at most one entry per category that has been
	/// selected or rebuilt so far.
	/// </summary>
	private List<ShopPageCatalog> catalogs;

	/// <summary>
	/// Refreshed from the IabManager on Enter, on the product-list event and after each purchase
	/// response; FindProduct and HasProducts read it.
	/// </summary>
	private List<IabManager.ProductEntry> products = new List<IabManager.ProductEntry>();

	private List<RadioButton> radioButtons;

	/// <summary>
	/// The page that RefreshCatalogState shows again after a layout change; null means the
	/// catalog's first page.
	/// </summary>
	private ArticleList currentArticleList;

	private SwipeController swipe;

	private XmlShop shop;

	/// <summary>
	/// Stays -1 until the first RefreshCatalogState records the dots canvas x; ShowArticleList
	/// offsets from it.
	/// </summary>
	private float dotsOrigin = -1f;

	/// <summary>
	/// Looks up the catalog whose category equals SelectedCategory. It is null while that category
	/// has no catalog, for example after RebuildCatalog removes it and before SelectCategory
	/// recreates it. It needs catalogs to be set, so only use it between Enter and Exit.
	/// </summary>
	public ShopPageCatalog CurrentCatalog
	{
		get
		{
			return this.catalogs.Find(new Predicate<ShopPageCatalog>(this.IsSelectedCatalog));
		}
	}

	public StateGameShop()
	{
	}

	/// <summary>
	/// Set as the root control's LayoutChanged callback in BuildLayout. The dots origin is read
	/// before ShowArticleList uses it. Every catalog other than the current one is flagged IsReady,
	/// so it is recreated for the new layout when next selected.
	/// </summary>
	protected override void RefreshCatalogState()
	{
		base.RefreshCatalogState();
		this.dotsOrigin = this.CanvasDots.LocalRect.xMin;
		this.ShowArticleList(this.currentArticleList);
		foreach (ShopPageCatalog catalog in this.catalogs)
		{
			if (catalog == this.CurrentCatalog)
			{
				continue;
			}
			catalog.IsReady = true;
		}
	}

	/// <summary>
	/// Dispatches on the type of the returned node. A StateIab without error runs Callback. A
	/// StateMultiMessage rebuilds the layout and swipe. A coin purchase of an XP boost rebuilds the
	/// current catalog. A StateNetworkTransfer applies server time and then retries the build.
	/// </summary>
	public override void HandleControlNode(ControlNode o)
	{
		base.HandleControlNode(o);
		if (o is StateIab)
		{
			StateIab stateIab = o as StateIab;
			if (!stateIab.WasError && this.Callback != null)
			{
				this.Callback();
				return;
			}
		}
		else if (o is StateMultiMessage)
		{
			this.BuildLayout();
			this.SetupSwipe();
			return;
		}
		else
		{
			if (o is StateGameBuyVirtualItem)
			{
				StateGameBuyVirtualItem item = o as StateGameBuyVirtualItem;
				if (item.Success)
				{
					XmlInAppItem item1 = item.Item;
					// Only XP boost items rebuild here, and the view returns to the page holding
					// the item instead of the first page.
					if (item1.Type == XmlItemType.XP_BOOST)
					{
						this.RebuildCatalog(this.CurrentCatalog);
						this.ShowArticleList(this.CurrentCatalog.FindPageContaining(item1.Id));
						return;
					}
				}
			}
			else if (o is StateNetworkTransfer)
			{
				StateNetworkTransfer stateNetworkTransfer = o as StateNetworkTransfer;
				FriendDuelRequest request = stateNetworkTransfer.FindCommand<FriendDuelRequest>();
				// Server time is applied only when the transfer had no error, the
				// FriendDuelRequest queued by CheckServerTime is found, and its e() is false.
				if (!stateNetworkTransfer.HadError && request != null && !request.e())
				{
					State.ar<StateServerTimeManager>().ApplyServerTimeMessage(request);
				}
				// This repeats Enter's second check, so the products check can still open the
				// connecting message before anything is built.
				if (this.CheckProductsAvailable())
				{
					this.BuildLayout();
					this.SetupSwipe();
				}
			}
		}
	}

	/// <summary>
	/// Resetting SelectedCategory to NONE makes the next Enter default to BUNDLES. After catalogs
	/// is set to null, CurrentCatalog must not be read until Enter runs again.
	/// </summary>
	public override void Exit()
	{
		State.ar<MenuBarManager>().UnregisterState(this);
		this.SelectedCategory = XmlShopCategory.NONE;
		State.O("menu_shop");
		this.StopNetwork();
		this.Callback = null;
		this.swipe = null;
		if (this.catalogs != null)
		{
			this.catalogs.Clear();
			this.catalogs = null;
		}
		base.Exit();
	}

	/// <summary>
	/// The order matters. products is fetched before CheckProductsAvailable reads it. Because of
	/// &amp;&amp;, the products check and its message run only when server time has already been
	/// received; otherwise the network transfer path retries later.
	/// </summary>
	public override void Enter()
	{
		base.Enter();
		if (this.SelectedCategory == XmlShopCategory.NONE)
		{
			this.SelectedCategory = XmlShopCategory.BUNDLES;
		}
		// These parameters go out under the "menu_shop" key, the same key Exit passes to State.O.
		Dictionary<string, string> strs = new Dictionary<string, string>()
		{
			{ "parent", this.GetParentName() },
			{ "category", this.SelectedCategory.ToString() }
		};
		State.b("menu_shop", strs);
		State.ar<IabManager>().GrantPendingPurchases();
		this.shop = AppConfigStore.GetSection<XmlShop>();
		this.catalogs = new List<ShopPageCatalog>();
		this.products = State.ar<Game>().IabManager.Products;
		State.ar<MenuBarManager>().RegisterState(this);
		if (this.CheckServerTime() && this.CheckProductsAvailable())
		{
			this.BuildLayout();
		}
	}

	/// <summary>
	/// Routes store, economy, booster, unlock and texture events to either a rebuild of the shown
	/// catalog or IsReady flags on hidden ones.
	/// </summary>
	public override void HandleMessage(object o, ref bool p)
	{
		base.HandleMessage(o, ref p);
		if (o is IabManager.ProductListEvent)
		{
			global::Client.Logger.A(LogCat.IN_APP_PURCHASE, "StateGameShop: received products");
			this.products = State.ar<Game>().IabManager.Products;
			// When StateMultiMessage's au() is true, only its b() is called here. Otherwise the
			// layout and swipe are built directly.
			if (State.ar<StateMultiMessage>().au())
			{
				State.ar<StateMultiMessage>().b();
				return;
			}
			this.BuildLayout();
			this.SetupSwipe();
			return;
		}
		else if (o is IabManager.RestoredPurchasesEvent)
		{
			// Each restored purchase that has a panel in the current catalog rebuilds it and shows
			// its first page, so several matching purchases rebuild it several times.
			IabManager.Purchase[] purchases = (o as IabManager.RestoredPurchasesEvent).Purchases.ToArray();
			for (int i = 0; i < purchases.Length; i++)
			{
				IabManager.Purchase purchase = purchases[i];
				if (this.CurrentCatalog.FindPanel(purchase.ProductId) != null)
				{
					this.RebuildCatalog(this.CurrentCatalog);
					ArticleList articleList = this.CurrentCatalog.FirstPage();
					this.ShowArticleList(articleList);
				}
			}
			return;
		}
		else if (o is IabManager.PurchaseResponse)
		{
			IabManager.PurchaseResponse response = o as IabManager.PurchaseResponse;
			global::Client.Logger.A(LogCat.IN_APP_PURCHASE, string.Concat("StateGameShop: purchase successful: ", response.Purchase));
			// A bundle purchase invalidates every catalog except the current one. The current one
			// is rebuilt below only for an XP boost.
			if (response.Purchase.IsBundleProduct())
			{
				foreach (ShopPageCatalog catalog in this.catalogs)
				{
					if (catalog == this.CurrentCatalog)
					{
						continue;
					}
					this.InvalidateCatalog(catalog);
				}
			}
			// The "m_coinpurchase" event is sent only when the product is an article of the COINS
			// catalog in the shop config.
			XmlShopCatalog xmlShopCatalog = this.shop.Catalogs.Find((XmlShopCatalog c) => c.Category == XmlShopCategory.COINS);
			Dictionary<string, string> strs = new Dictionary<string, string>();
			if (xmlShopCatalog != null && xmlShopCatalog.HasArticle(response.Purchase.ProductId))
			{
				strs = new Dictionary<string, string>()
				{
					{ "product", response.Purchase.ProductId },
					{ "coinsleft", State.ar<GameFlurryPluginManager>().GetRealCurrencyBand() }
				};
				State.B("m_coinpurchase", strs);
			}
			this.products = State.ar<Game>().IabManager.Products;
			ProductArticleState productState = this.CurrentCatalog.FindSpecialPanel(response.Purchase.ProductId);
			if (productState != null && productState.IsOwned().Type == XmlItemType.XP_BOOST)
			{
				this.RebuildCatalog(this.CurrentCatalog);
				this.ShowArticleList(this.CurrentCatalog.FindPageContaining(productState.ArticleId));
				return;
			}
		}
		else if (o is IabManager.PurchaseEvent)
		{
			global::Client.Logger.A(LogCat.IN_APP_PURCHASE, string.Concat("StateGameShop: consumed a product: ", (o as IabManager.PurchaseEvent).Purchase));
			return;
		}
		else if (o is IabManager.ResultMessage)
		{
			IabManager.ResultMessage resultMessage = o as IabManager.ResultMessage;
			// While StateIab's au() is true, results are left alone, except that
			// ERROR_GET_PRODUCTS is logged. Otherwise a failure opens StateError with the text
			// from StateIab.GetResultText.
			if (State.ar<StateIab>().au())
			{
				if (resultMessage.Result == IabManager.IabResult.ERROR_GET_PRODUCTS)
				{
					global::Client.Logger.A(LogCat.IN_APP_PURCHASE, "StateGameShop: error get products");
				}
				return;
			}
			if (resultMessage.IsFailure())
			{
				string str = StateIab.GetResultText(resultMessage.Result);
				this.aK<StateError>().Text.A(str);
				return;
			}
		}
		else if (o is IabManager.InventoryUpdate)
		{
			IabManager.InventoryUpdate inventoryUpdate = o as IabManager.InventoryUpdate;
			List<XmlInAppArticle> articles = AppConfigStore.GetSection<XmlInAppBilling>().GetArticles();
			// The article aliased "RealCurrencyPurchaseCount" is looked up in the billing config.
			// The bundles catalog is invalidated only when this update is for that article and its
			// inventory count is exactly 1. Counts of 2 or more do nothing.
			Func<XmlInAppArticle, bool> func = (XmlInAppArticle article) => article.Alias.Equals("RealCurrencyPurchaseCount");
			XmlInAppArticle xmlInAppArticle = articles.FirstOrDefault<XmlInAppArticle>(func);
			if (xmlInAppArticle == null)
			{
				return;
			}
			bool flag = State.ar<IabManager>().Inventory.A().Get(xmlInAppArticle.Id) == 1;
			if (inventoryUpdate.Record.aRe == xmlInAppArticle.Id && flag)
			{
				this.InvalidateCatalog(this.catalogs.Find((ShopPageCatalog catalog) => catalog.Catalog.Category == XmlShopCategory.BUNDLES));
				return;
			}
		}
		else
		{
			if (o is IabManager.ItemGrant)
			{
				// If bundles is not the selected category, its catalog is invalidated. The granted
				// item's view in the current catalog is refreshed either way.
				if (this.SelectedCategory != XmlShopCategory.BUNDLES)
				{
					List<ShopPageCatalog> bundleCatalogs = this.catalogs;
					Predicate<ShopPageCatalog> isBundles = (ShopPageCatalog catalog) => catalog.Catalog.Category == XmlShopCategory.BUNDLES;
					this.InvalidateCatalog(bundleCatalogs.Find(isBundles));
				}
				IabManager.ItemGrant grant = o as IabManager.ItemGrant;
				ShopItemState itemState = this.CurrentCatalog.FindView(grant.Item.Id);
				if (itemState != null)
				{
					itemState.RefreshArticleState();
				}
				if (itemState != null && itemState.IsOwned().IsBundle())
				{
					foreach (ShopPageCatalog catalog1 in this.catalogs)
					{
						if (catalog1 == this.CurrentCatalog)
						{
							continue;
						}
						this.InvalidateCatalog(catalog1);
					}
				}
				EconomyManager economyManager = State.ar<EconomyManager>();
				// The notification text fills %track% with the localized "track" parameter (an
				// empty key when the item has none) and %weather% with Weatherman.C for the same
				// track.
				if (economyManager.IsWeathermanArticle(grant.Item))
				{
					StateNotificationPopup.NotificationEntry entry = new StateNotificationPopup.NotificationEntry();
					string item = (grant.Item.HasParameter("track") ? grant.Item.Parameters["track"] : string.Empty);
					entry.message = global::Client.Localizer.C("StateNotificationPopup.TextDesc.Weatherman");
					entry.message = entry.message.Replace("%track%", global::Client.Localizer.C(item));
					entry.message = entry.message.Replace("%weather%", economyManager.Weatherman.C(item));
					entry.iconName = global::Client.Localizer.C("StateNotificationPopup.IconPath.Weatherman");
					State.ar<StateNotificationPopup>().Enqueue(entry);
				}
			}
			else if (o is StateGameShop.CategoryMessage)
			{
				this.SelectCategory((o as StateGameShop.CategoryMessage).Category);
				return;
			}
			else if (o is EconomyManager.SaleEndedEvent)
			{
				EconomyManager.SaleEndedEvent saleEnded = o as EconomyManager.SaleEndedEvent;
				// With LinkItemVisibility set, the whole catalog holding the article is
				// invalidated. Otherwise only the matching view in the current catalog gets
				// OnEconomyChanged.
				if (saleEnded.Article.Cz.SaleDefinition.LinkItemVisibility)
				{
					this.InvalidateCatalogWithArticle(saleEnded.Article.Cz.Id);
				}
				else
				{
					ShopItemState itemState1 = this.CurrentCatalog.FindView(saleEnded.Article.Cz.Id);
					if (itemState1 != null)
					{
						itemState1.OnEconomyChanged(saleEnded.Article);
					}
				}
			}
			else if (o is EconomyManager.SaleStartedEvent)
			{
				EconomyManager.SaleStartedEvent saleStarted = o as EconomyManager.SaleStartedEvent;
				// A sale start acts only when LinkItemVisibility is set; no single view is updated
				// here.
				if (saleStarted.Article.Cz.SaleDefinition.LinkItemVisibility)
				{
					this.InvalidateCatalogWithArticle(saleStarted.Article.Cz.Id);
				}
			}
			else if (o is XpBooster.BoosterStartedEvent)
			{
				XpBooster.BoosterStartedEvent started = o as XpBooster.BoosterStartedEvent;
				ShopItemState itemState2 = this.CurrentCatalog.FindView(started.ArticleId);
				// Only consumable panels react. The panel is refreshed and then given the
				// booster's expiry time.
				if (itemState2 != null && itemState2 is ConsumableItemPanel)
				{
					itemState2.RefreshArticleState();
					(itemState2 as ConsumableItemPanel).SetServerTime(started.ExpiresAt);
				}
			}
			else if (o is XpBooster.BoosterStoppedEvent)
			{
				XpBooster.BoosterStoppedEvent stopped = o as XpBooster.BoosterStoppedEvent;
				if (this.CurrentCatalog != null)
				{
					ShopItemState itemState3 = this.CurrentCatalog.FindView(stopped.BoosterId);
					if (itemState3 != null && itemState3 is ConsumableItemPanel)
					{
						itemState3.RefreshArticleState();
						(itemState3 as ConsumableItemPanel).ShowArticle();
					}
				}
			}
			else if (o is EconomyManager.BonusPayload)
			{
				EconomyManager.BonusPayload bonus = o as EconomyManager.BonusPayload;
				if (this.CurrentCatalog != null)
				{
					ShopItemState itemState4 = this.CurrentCatalog.FindView(bonus.Label);
					if (itemState4 != null && itemState4 is OutfitPackState)
					{
						itemState4.RefreshArticleState();
					}
				}
				// Every bonus payload invalidates the ITEMS catalog, whether or not a matching
				// outfit pack view was found.
				List<ShopPageCatalog> itemCatalogs = this.catalogs;
				Predicate<ShopPageCatalog> isItems = (ShopPageCatalog catalog) => catalog.Catalog.Category == XmlShopCategory.ITEMS;
				this.InvalidateCatalog(itemCatalogs.Find(isItems));
				return;
			}
			else if (o is XpManager.PendingUnlocks)
			{
				XpManager.PendingUnlocks pendingUnlocks = o as XpManager.PendingUnlocks;
				List<XmlUnlock> unlocks = pendingUnlocks.Unlocks;
				// Only article unlocks matter here, and they update the current catalog's pages in
				// place without a rebuild.
				Predicate<XmlUnlock> isArticleUnlock = (XmlUnlock unlock) => unlock is XmlUnlockArticle;
				List<XmlUnlock> xmlUnlocks = unlocks.FindAll(isArticleUnlock);
				if (this.CurrentCatalog != null && xmlUnlocks.Count > 0)
				{
					this.CurrentCatalog.UpdatePages();
					return;
				}
			}
			else
			{
				if (o is ShopTextureSwitcher.ShopRefreshEvent && this.catalogs != null)
				{
					foreach (ShopPageCatalog catalog2 in this.catalogs)
					{
						catalog2.DeactivateAllPanels();
					}
					return;
				}
			}
		}
	}

	/// <summary>
	/// The swipe is set up only once a layout exists. When the "Shop" DLC is not loaded yet, it is
	/// requested, and ApplyShopImagesFromDlc is passed as the callback that receives the DLC name.
	/// </summary>
	protected override void OnLateEnable()
	{
		base.OnLateEnable();
		if (base.RootControl != null)
		{
			this.SetupSwipe();
		}
		if (!this.ApplyShopImagesFromDlc("Shop"))
		{
			State.ar<StateGameLoadDlcs>().RequestDlc("Shop", new StateGameLoadDlcs.DlcFeedbackCallback(this.ApplyShopImagesFromDlc));
		}
	}

	public override void UpdateOrdered()
	{
		base.UpdateOrdered();
		// The swipe is not updated while a modal state disables this one or while the content
		// canvas is hidden. The current catalog still updates every frame.
		if (!this.IsDisabledByModalState && this.swipe != null && this.CanvasContent != null && this.CanvasContent.Visible)
		{
			this.swipe.Update();
		}
		if (this.CurrentCatalog != null)
		{
			this.CurrentCatalog.Update();
		}
	}

	/// <summary>
	/// Returns null when no product id matches.
	/// </summary>
	public IabManager.ProductEntry FindProduct(string o)
	{
		return this.products.Find((IabManager.ProductEntry product) => product.ProductId.Equals(o));
	}

	public bool HasProducts()
	{
		if (this.products == null)
		{
			return false;
		}
		return this.products.Count > 0;
	}

	public bool HasRealCurrencyArticles()
	{
		return this.shop.HasRealCurrencyArticles;
	}

	/// <summary>
	/// First maps the category to one defined in config. An existing catalog flagged IsReady is
	/// replaced by a new one, a missing one is created, and any other is reshown. If creation
	/// fails, the old pages stay hidden and SelectedCategory is unchanged. The dots UV width is the
	/// page count times 0.1, clamped to 1; for example, 4 pages give 0.4 and 12 pages give 1.
	/// </summary>
	public void SelectCategory(XmlShopCategory o)
	{
		o = this.ResolveCategory(o);
		ShopPageCatalog catalog = this.FindCatalog(o);
		if (this.CurrentCatalog != null)
		{
			this.CurrentCatalog.HidePages();
		}
		if (catalog != null && catalog.IsReady)
		{
			this.catalogs.Remove(catalog);
			catalog = this.CreateCatalog(o);
		}
		else if (catalog == null)
		{
			catalog = this.CreateCatalog(o);
		}
		else
		{
			catalog.ShowPages();
		}
		if (catalog == null)
		{
			return;
		}
		this.SelectedCategory = catalog.Catalog.Category;
		if (this.SelectedCategory == XmlShopCategory.BUNDLES)
		{
			State.ar<EconomyManager>().ClearEndedNewSales();
		}
		RadioButton radioButton = this.radioButtons.Find(new Predicate<RadioButton>(this.IsSelectedRadio));
		if (radioButton != null)
		{
			radioButton.B(true);
		}
		Rect rect = this.ImageDots.UvRect;
		rect.width = Mathf.Clamp01(this.CurrentCatalog.PageCount() * 0.1f);
		this.ImageDots.A(rect);
		// Passing null makes ShowArticleList open the catalog's first page.
		this.ShowArticleList(null);
		catalog.Update();
	}

	/// <summary>
	/// Also serves as the DLC request callback. The return value tells OnLateEnable whether a
	/// request is still needed.
	/// </summary>
	private bool ApplyShopImagesFromDlc(string str)
	{
		Magic_Application.DlcManager.LoadState loadState;
		// True only when the DLC manager is ready and the DLC is recorded with the LoadState
		// Loaded.
		bool flag = (!Magic_Application.DlcManager.Ready || !Magic_Application.DlcManager.LoadedDlcs.TryGetValue(str, out loadState) ? false : loadState == Magic_Application.DlcManager.LoadState.Loaded);
		if (flag)
		{
			ShopTextureSwitcher.LoadShopTextures(this, str);
		}
		global::Client.Logger.A(LogCat.DLC, string.Concat(base.GetType().FullName, "::ApplyShopImagesFromDlc() -> ", flag));
		return flag;
	}

	/// <summary>
	/// Returns true when the shop has no real-currency articles or products are already loaded.
	/// Otherwise it configures StateMultiMessage with connecting text (the ".Iphone" key on iPhone,
	/// ".Android" on every other platform), resumes the billing plugin and returns false. The build
	/// is then retried when products arrive.
	/// </summary>
	private bool CheckProductsAvailable()
	{
		if (!this.HasRealCurrencyArticles())
		{
			return true;
		}
		if (this.HasProducts())
		{
			return true;
		}
		this.aK<StateMultiMessage>();
		State.ar<StateMultiMessage>().Type = StateMultiMessage.MessageType.avh;
		State.ar<StateMultiMessage>().A(StateMultiMessage.MessageId.avi);
		State.ar<StateMultiMessage>().A(StateMultiMessage.Ic.avF);
		State.ar<StateMultiMessage>().A(StateMultiMessage.MessageCategory.avb);
		State.ar<StateMultiMessage>().J(global::Client.Localizer.C(string.Concat("StateGameShop.MessageConnecting", UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer ? ".Iphone" : ".Android")));
		State.ar<IabManager>().ResumePlugin();
		return false;
	}

	/// <summary>
	/// When server time is missing, a FriendDuelRequest is queued as an offline command and
	/// StateNetworkTransfer is opened. Its return is handled in HandleControlNode.
	/// </summary>
	private bool CheckServerTime()
	{
		if (State.ar<StateServerTimeManager>().Received)
		{
			return true;
		}
		State.ar<StateNetworkTransfer>().AddOfflineCommand(new FriendDuelRequest(this));
		this.aK<StateNetworkTransfer>();
		return false;
	}

	/// <summary>
	/// Falls back to the first configured catalog's category when the requested one is not in
	/// config, so config must list at least one catalog.
	/// </summary>
	private XmlShopCategory ResolveCategory(XmlShopCategory o)
	{
		XmlShopCategory xmlShopCategory;
		List<XmlShopCatalog> catalogs = AppConfigStore.GetSection<XmlShop>().Catalogs;
		if (catalogs.Find((XmlShopCatalog catalog) => catalog.Category == o) == null)
		{
			xmlShopCategory = catalogs[0].Category;
		}
		else
		{
			xmlShopCategory = o;
		}
		return xmlShopCategory;
	}

	/// <summary>
	/// Logs and returns null when the shop config has no catalog for the category; otherwise the
	/// new catalog is added to catalogs.
	/// </summary>
	private ShopPageCatalog CreateCatalog(XmlShopCategory o)
	{
		XmlShopCatalog xmlShopCatalog = this.shop.Catalogs.Find((XmlShopCatalog catalog) => catalog.Category == o);
		if (xmlShopCatalog == null)
		{
			global::Client.Logger.a(LogCat.IN_APP_PURCHASE, string.Concat("Cannot create catalog ", o, " because its not defined in the Shop.xml"), null);
			return null;
		}
		ShopPageCatalog pageCatalog = new ShopPageCatalog(this, xmlShopCatalog);
		this.catalogs.Add(pageCatalog);
		return pageCatalog;
	}

	private ShopPageCatalog FindCatalog(XmlShopCategory o)
	{
		return this.catalogs.Find((ShopPageCatalog catalog) => catalog.Catalog.Category == o);
	}

	/// <summary>
	/// Prefers the A() value of the parent's root control and falls back to the parent's type name.
	/// </summary>
	private string GetParentName()
	{
		Client.GuiLayout rootControl = ((State)base.Parent).RootControl;
		if (rootControl != null)
		{
			return rootControl.A();
		}
		return base.Parent.GetType().Name;
	}

	/// <summary>
	/// Does nothing before the swipe exists, but otherwise records o even when it is null. The dots
	/// canvas moves by half the part of the dots image the UV rect leaves uncovered. For example,
	/// width 200 and UV width 0.4 give 200 × 0.6 × 0.5 = 60 past dotsOrigin.
	/// </summary>
	private void ShowArticleList(ArticleList o)
	{
		if (this.swipe == null)
		{
			return;
		}
		this.currentArticleList = o;
		this.swipe.C();
		this.CanvasSwipe.Visible = true;
		this.CurrentCatalog.LayoutPages();
		this.swipe.A();
		float width = this.ImageDots.LocalRect.width * (1f - this.ImageDots.UvRect.width) * 0.5f;
		this.CanvasDots.C(this.dotsOrigin + width);
		if (o == null)
		{
			o = this.CurrentCatalog.FirstPage();
		}
		if (o != null)
		{
			this.swipe.a(o.GetCanvas());
		}
	}

	/// <summary>
	/// Layout tags are "restore" on iPhone or in the editor, then an edition-specific tag or
	/// "default". The restore canvas is shown only when real-currency articles exist. Page and
	/// swipe canvases start hidden until ShowArticleList shows the swipe.
	/// </summary>
	private void BuildLayout()
	{
		List<string> strs = new List<string>();
		if (UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer || UnityEngine.Application.isEditor)
		{
			strs.Add("restore");
		}
		XmlAppEdition edition = State.ar<GameArgumentsBase>().Edition;
		strs.Add(edition.Id == "CH_BRAVELOR_MAIN_MOBILE" ? "CH_BRAVELOR" : "default");
		base.A(GuiReader.A(this, "StateGameShop", strs));
		((Control)base.RootControl).LayoutChanged = new Action(this.RefreshCatalogState);
		this.InitializeMenuBarAppearance();
		if (this.CanvasRestore != null)
		{
			this.CanvasRestore.Visible = this.HasRealCurrencyArticles();
			this.ButtonRestore.OnAction = new Action<Button>(this.OnRestoreClicked);
		}
		this.radioButtons = this.CanvasContent.GetAllControlsByType<RadioButton>().ToList<RadioButton>();
		foreach (RadioButton radioButton in this.radioButtons)
		{
			string str = "ButtonRadio";
			// A radio id is "ButtonRadio" plus an enum name. For example, "ButtonRadioCOINS"
			// yields COINS. A suffix that is not an XmlShopCategory member makes Enum.Parse throw.
			string str1 = radioButton.Id.Substring(str.Length, radioButton.Id.Length - str.Length);
			XmlShopCategory xmlShopCategory = (XmlShopCategory)Enum.Parse(typeof(XmlShopCategory), str1);
			// Each lambda captures the loop-local xmlShopCategory, so each button posts its own
			// category. HandleMessage passes the CategoryMessage to SelectCategory.
			radioButton.OnAction = (Button o) => ControlNode.A(new StateGameShop.CategoryMessage()
			{
				Category = xmlShopCategory
			}, true);
		}
		this.CanvasPage.Visible = false;
		this.CanvasSwipe.Visible = false;
		Button buttonBack = this.ButtonBack;
		Action<Button> goBack = (Button button) => ControlNode.A(new StateLinkA(), true);
		buttonBack.OnAction = goBack;
	}

	/// <summary>
	/// The swipe controller is created once and kept until Exit. Reselecting the current category
	/// then lays out its pages into it.
	/// </summary>
	private void SetupSwipe()
	{
		if (this.swipe == null)
		{
			this.swipe = new SwipeController(this.CanvasSwipe, global::i.AppServices.iB.aYi, SwipeController.SwipeMode.Paged)
			{
				axs = false
			};
		}
		this.SelectCategory(this.SelectedCategory);
	}

	/// <summary>
	/// Removing the catalog before SelectCategory makes FindCatalog miss, so a fresh catalog is
	/// created for the same category.
	/// </summary>
	private void RebuildCatalog(ShopPageCatalog o)
	{
		XmlShopCategory category = o.Catalog.Category;
		o.HidePages();
		this.catalogs.Remove(o);
		this.SelectCategory(category);
	}

	private void InvalidateCatalogWithArticle(string o)
	{
		this.InvalidateCatalog(this.catalogs.Find((ShopPageCatalog catalog) => catalog.Catalog.HasArticle(o)));
	}

	/// <summary>
	/// A null catalog is ignored. A hidden one is only flagged IsReady and is rebuilt lazily on its
	/// next selection. A shown one is rebuilt now.
	/// </summary>
	private void InvalidateCatalog(ShopPageCatalog o)
	{
		if (o == null)
		{
			return;
		}
		if (!o.IsShown())
		{
			o.IsReady = true;
			return;
		}
		this.RebuildCatalog(o);
	}

	private bool IsSelectedCatalog(ShopPageCatalog o)
	{
		return o.Catalog.Category == this.SelectedCategory;
	}

	/// <summary>
	/// Builds the id the same way BuildLayout parses it, "ButtonRadio" plus the category name.
	/// </summary>
	private bool IsSelectedRadio(RadioButton o)
	{
		return o.Id.Equals(string.Concat("ButtonRadio", this.SelectedCategory));
	}

	private void OnRestoreClicked(Button o)
	{
		this.aK<StateIab>().RestorePurchases();
	}

	/// <summary>
	/// Posted by the radio buttons; HandleMessage turns it into a SelectCategory call.
	/// </summary>
	public class CategoryMessage
	{
		public XmlShopCategory Category;

		public CategoryMessage()
		{
		}
	}
}
