/*
 * Runs the in-game coin economy on top of the in-app billing inventory. It sorts shop items by
 * their parameters (avatar, booster, weatherman, outfit pack, bundle contents), quotes coin prices
 * from the economy config including sale discounts, and grants items and one-time bonuses as
 * transfers in the IabManager inventory. Events arrive through HandleMessage: the first server
 * time change starts a one-time sale scan, purchase events tag, track and sync, and sale start or
 * end events refresh the badge of every registered state. Once the inventory is initialized,
 * UpdateOrdered polls the tracked articles every tick to detect sale transitions. Setting
 * InventoryInitialized queues the server sync chain that FillInventoryOnServer builds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Xml.XPath;
using System.Xml.Serialization;
using System.Text;
using Magic.Gui.Unity.Controls;
using Magic.Game.Common.User;
using Client;
using BuildConfiguration;
using Game2;
using AchievementsAndAds;
using App.Automation;

public class EconomyManager : EconomyManagerBase {
    // inventory keys
    // player personality (item || activator)
    public const string REWARD_PREFIX = "r";

    // cut points
    public const string BONUS_FB_CONNECT = "bfc";
    public const string BONUS_FB_POST = "bfp";
    public const string BONUS_ONLINE_USER = "bo";

    // cut points
    public const string ITEM_COINS = "c";
    public const string ITEM_TOTAL_RACE_METERS = "tm";

    // special in-app items
    public const string ITEM_SKIANALYZER = "SkiAnalyzer";
    public const string ITEM_XP_BOOSTER_PREFIX = "XpBooster";
    public const string ITEM_OUTFIT_PACK_PREFIX = "OutfitPack";

    // special in-app item aliases
    public const string ALIAS_STARTERPACK = "Starter";
    public const string ALIAS_REALCURRENCYPURCHASECOUNT = "RealCurrencyPurchaseCount";


    // special in-app item parameter values
    public const string PARAM_AVATAR = "avatar";
    public const string PARAM_WEATHERMAN = "weatherman";
    public const string PARAM_BOOSTER = "booster";
    public const string PARAM_OUTFITPACK = "outfitpack";

    // in-app item quantity parameter
    public const string PARAM_ITEM = "items";

    // article parameter
    public const string PARAM_CONTAINS = "contains";

    /// <summary>
    /// Returns END for any id that IsItemAvatar does not know, and also for avatar ids whose first
    /// three characters match none of the cases below. The prefix check is case-sensitive even
    /// though the avatar lookup ignores case, so "boots01" is found as an avatar but still yields
    /// END.
    /// </summary>
    public CustomAvatar.FeatureId FindFeatureId(string pItemId) {
        if (!this.IsItemAvatar(pItemId)) return CustomAvatar.FeatureId.END;

        string prefix = pItemId.Substring(0, 3);

        if (prefix.Equals("Boo")) {
            return CustomAvatar.FeatureId.Boots;
        } else if (prefix.Equals("Dre")) {
            return CustomAvatar.FeatureId.Dress;
        } else if (prefix.Equals("Glo")) {
            return CustomAvatar.FeatureId.Gloves;
        } else if (prefix.Equals("Gog")) {
            return CustomAvatar.FeatureId.Goggles;
        } else if (prefix.Equals("Hlm")) {
            return CustomAvatar.FeatureId.Helmet;
        } else if (prefix.Equals("SSB")) {
            return CustomAvatar.FeatureId.SkiSticksBindings;
        }

        return CustomAvatar.FeatureId.END;
    }

    /// <summary>
    /// Created in Initialize and read by OnControlNodeAdded and HandleMessage, so Initialize must
    /// run before a StateMultiMessage control is added.
    /// </summary>
    private Weatherman mWeatherman;
    public Weatherman Weatherman { get { return this.mWeatherman; } }

    private Button mButtonReset;
    private string mThousandsSeparator;
    private Magic.Gui.Unity.Controls.Canvas mCanvasEconomy;
    private IabManager mInAppFacade;

    private bool showDebugStuff = false;
    /// <summary>
    /// Backing flag for InventoryInitialized. GetCoinBalance, GetBonusCoins and UpdateOrdered
    /// return early while it is false.
    /// </summary>
    private bool mInventoryInitialized = false;

    private XmlEconomy mEconomy;
    private List<XmlInAppItem> mActivatorItems;
    private List<XmlInAppItem> mWeathermen;
    private List<XmlInAppItem> mBoosterItems;
    private List<XmlInAppItem> mOutfitPackItems;

    /// <summary>
    /// Counts avatar items the player can still get. It takes the cached avatar list, drops each
    /// item already in the inventory, then subtracts the avatar slots bought through bundles.
    /// Example: 8 avatar items with 3 owned leaves 5; one bought bundle carrying items=2 takes away
    /// 2, giving 3. The result can go below zero.
    /// </summary>
    public int GetAvailableAvatarCount() {
        List<XmlInAppItem> avatarItems = this.AvailableAvatarItems.ToList();
        IabManager lIabManager = Magic.State.GetIM<IabManager>();

        // drop the items the player already owns
        avatarItems.RemoveAll(delegate(XmlInAppItem pItem) { return lIabManager.Inventory.HasItem(pItem.Id); });

        // Works on a copy made by ToList, so the cached AvailableAvatarItems list is never
        // shortened.
        int items = avatarItems.Count;

        items -= CountOwnedItems(PARAM_AVATAR);

        return items;
    }

    public bool IsBoosterItemId(string pItemId) {
        // Exact, case-sensitive id match against the cached booster list built from shop catalogs.
        return this.AvailableBoosterItems.Find(delegate(XmlInAppItem pItem) { return pItem.Id.Equals(pItemId); }) != null;
    }

    public bool IsBonusItem(string pItemId) {
        // All three bonus keys are matched ignoring case under the current culture, so "BFC" also
        // counts.
        return pItemId.Equals(BONUS_FB_CONNECT, StringComparison.CurrentCultureIgnoreCase) || pItemId.Equals(BONUS_ONLINE_USER, StringComparison.CurrentCultureIgnoreCase) || pItemId.Equals(BONUS_FB_POST, StringComparison.CurrentCultureIgnoreCase);
    }

    /// <summary>
    /// Treats pItemId as a product alias and not a product id. It finds the first billing product
    /// whose alias matches exactly, then asks the inventory whether that product id was purchased.
    /// It returns false if the inventory is not ready or no product has that alias.
    /// </summary>
    public bool IsProductOwned(string pItemId) {
        InAppInventory lInventory = this.GetIabManager().Inventory;
        if (lInventory == null) return false;

        List<XmlInAppProduct> lProducts = AppConfigStore.GetSection<XmlInAppBilling>().GetProducts();

        XmlInAppProduct product = lProducts.Find(delegate(XmlInAppProduct pProduct) { return pProduct.Alias.Equals(pItemId); });

        return (product != null) ? lInventory.HasPurchase(product.Id) : false;
    }

    // is article a booster
    public bool IsBoosterArticle(XmlInAppArticle pArticle) {
        // These three article checks only test whether the parameter key is present; its value is
        // ignored.
        if (pArticle == null) return false;
        return pArticle.HasParameter(PARAM_BOOSTER);
    }

    // is article an outfit pack
    public bool IsOutfitPackArticle(XmlInAppArticle pArticle) {
        if (pArticle == null) return false;
        return pArticle.HasParameter(PARAM_OUTFITPACK);
    }

    public bool IsWeathermanArticle(XmlInAppArticle pArticle) {
        if (pArticle == null) return false;
        return pArticle.HasParameter(PARAM_WEATHERMAN);
    }

    /// <summary>
    /// Computed once and cached. The culture is built from the edition's default culture and the
    /// user's chosen language, and its currency group separator is used. A later language change
    /// does not update the cached value.
    /// </summary>
    private string GetThousandsSeparator {
        get {
            if (this.mThousandsSeparator != null) return this.mThousandsSeparator;

            string lUserCulture = Magic.State.GetIM<UserConfigManager>().Config.Language;
            string lDefaultCulture = Magic.State.GetIM<GameArgumentsBase>().Edition.Culture;
            CultureInfo lFormat = LocaleUtility.CreateCulture(lDefaultCulture, lUserCulture);
            this.mThousandsSeparator = lFormat.NumberFormat.CurrencyGroupSeparator;

            return this.mThousandsSeparator;
        }
    }

    /// <summary>
    /// Resolves the IabManager once and keeps it in mInAppFacade for all later calls.
    /// </summary>
    private IabManager GetIabManager() {
        if (this.mInAppFacade != null) return this.mInAppFacade;

        this.mInAppFacade = Magic.State.GetIM<IabManager>();

        return this.mInAppFacade;
    }

    //--- special store handling ---
    private List<global::State> mStatesNeedingSaleUpdate = new List<global::State>();
    /// <summary>
    /// Sales found by Initialize_SaleData. Public so other code can read or change it; UpdateState
    /// shows only the entries that are running at the current server time.
    /// </summary>
    public List<XmlInAppSale> mNewSales = new List<XmlInAppSale>();
    public int NewOverallSaleCount {
        get { return this.mNewSales.Count; }
    }
    public int NewRunningSaleCount {
        // Evaluated again on every read against the current server time, so each read filters the
        // whole list.
        get { return this.mNewSales.FindAll(delegate(XmlInAppSale sale) { return EconomyManager.SaleRunning(sale); }).Count; }
    }

	/// <summary>
	/// Adds the state once even if registered again, then refreshes its sale badge right away, so a
	/// newly shown screen does not wait for the next sale event.
	/// </summary>
	public void RegisterState(global::State pState) {
        if (!this.mStatesNeedingSaleUpdate.Contains(pState)) {
            this.mStatesNeedingSaleUpdate.Add(pState);
        }
        this.UpdateState(pState);
    }

    public void ClearEndedNewSales() {
        // After trimming the list, every registered state is redrawn so the badge counts follow
        // the change.
        this.mNewSales.RemoveAll(delegate(XmlInAppSale sale) { return Magic.State.GetIM<StateServerTimeManager>().ServerTimeUtc >= sale.StartDateUtc; });
        this.UpdateStatesWithSales();
    }

    private void UpdateStatesWithSales() {
        foreach (global::State state in this.mStatesNeedingSaleUpdate) {
            this.UpdateState(state);
        }
    }

    /// <summary>
    /// Turning the flag on queues FillInventoryOnServer as a sync action, and turning it off
    /// removes that action. Setting the same value twice returns early, so the action is never
    /// queued twice.
    /// </summary>
    public override bool InventoryInitialized {
		get {
			return this.mInventoryInitialized;
		}
		set {
			if (value == this.mInventoryInitialized) return;

			StateQueueManager lQueueManager = Magic.State.GetIM<StateQueueManager>();

			
			this.mInventoryInitialized = value;

			if (this.mInventoryInitialized) {
				// attach a sync to the queue
				lQueueManager.QueueSyncAction(FillInventoryOnServer);
            } else {
                // remove sync if any
                lQueueManager.RemoveSyncAction(FillInventoryOnServer);
            }
		}
	}

    public override void ReportInventoryError(string pInventoryModification) {
    }

    /// <summary>
    /// Formats a coin amount with the cached culture separator, for example 12500 as "12,500" with
    /// a comma separator, or "+ 12,500" when pShowPlus is set.
    /// </summary>
    public override string GetItemPrice(int pNumber, bool pShowPlus = false) {
        string lString = GetLocalizedNumberString((double)pNumber, GetThousandsSeparator);
        if (pShowPlus) return "+ " + lString;

        return lString;
    }

    /// <summary>
    /// Recursively splits off the lowest three digits and pads them with zeros. Example with ",":
    /// 1005 gives thousands 1 and rest "5" padded to "005", so "1,005". For 1234567 the rest is
    /// "567" and the recursion on 1234 gives "1,234", so "1,234,567". Any value under 1000,
    /// negatives included, is returned as a plain truncated integer.
    /// </summary>
    private string GetLocalizedNumberString(double pNumber, string pSeparator) {
        if (pNumber < 1000d) return string.Empty + (int)pNumber;

        double lThousands = Math.Floor(pNumber / 1000d);
        string lRest = string.Empty + (int)(pNumber - lThousands * 1000d);
        while (lRest.Length < 3) {
            lRest = "0" + lRest;
        }

        return string.Empty + GetLocalizedNumberString(lThousands, pSeparator) + pSeparator + lRest;
    }

    //--- special item handling ---

    public List<XmlInAppItem> PurchaseableBoosterItems {
        get {
            // Returns a new filtered copy on each read, so callers may change it freely. Items
            // without a price are dropped; GetItemPrice logs an error for each of them on every
            // read.
            List<XmlInAppItem> booster = this.AvailableBoosterItems.ToList();

            // find all lock articles
            booster.RemoveAll(delegate(XmlInAppItem pItem) {
                XmlUnlockArticle unlockArticle;
                // Items locked for the shop by the unlocks config are removed; the out parameter
                // is not used here.
                return AppConfigStore.GetSection<XmlUnlocks>().IsShopArticleLocked(pItem.Id, out unlockArticle);
            });

            // kick all items with no valuation
            booster.RemoveAll(delegate(XmlInAppItem pItem) { return this.GetItemPrice(pItem.Id).Coins == 0; });

            return booster;
        }
    }

    /// <summary>
    /// Built once from every shop catalog article whose item carries the booster parameter, then
    /// cached. An item listed in several catalogs appears more than once.
    /// </summary>
    public List<XmlInAppItem> AvailableBoosterItems {
        get {
            if (mBoosterItems == null) {
                XmlShop lXmlShop = AppConfigStore.GetSection<XmlShop>();
                this.mBoosterItems = new List<XmlInAppItem>();
                foreach (XmlShopCatalog lCatalog in lXmlShop.Catalogs) {
                    this.mBoosterItems.AddRange(from tArticle in lCatalog.ArticleList where tArticle.Item != null && tArticle.Item.HasParameter(PARAM_BOOSTER) select tArticle.Item);
                }
            }

            return this.mBoosterItems;
        }
    }

    /// <summary>
    /// Same lazy, cached build as the booster list, keyed on the outfit pack parameter.
    /// </summary>
    public List<XmlInAppItem> AvailableOutfitPackItems {
        get {
            if (mOutfitPackItems == null) {
                XmlShop lXmlShop = AppConfigStore.GetSection<XmlShop>();
                this.mOutfitPackItems = new List<XmlInAppItem>();
                foreach (XmlShopCatalog lCatalog in lXmlShop.Catalogs) {
                    this.mOutfitPackItems.AddRange(from tArticle in lCatalog.ArticleList where tArticle.Item != null && tArticle.Item.HasParameter(PARAM_OUTFITPACK) select tArticle.Item);
                }
            }

            return this.mOutfitPackItems;
        }
    }

    //--- avatar handling ---
    public static int CountOwnedItems(string pArticleId) {
        // Multiplies, for each billing article whose contains parameter equals pArticleId, the
        // number of times it sits in the inventory by its clamped items parameter. Example: an
        // avatar bundle held twice with items=3 counts 6. Static, so it resolves the IabManager on
        // every call.
        List<XmlInAppArticle> lArticles = AppConfigStore.GetSection<XmlInAppBilling>().GetArticles().FindAll(delegate(XmlInAppArticle lArticle) { return EconomyManager.MatchesContainsParameter(lArticle, pArticleId); });
        int count = 0;

        foreach (XmlInAppArticle article in lArticles) {
            // check if this bundle has been bought already
            int inventory = Magic.State.GetIM<IabManager>().Inventory.GetItems().Get(article.Id);

            // The inventory count is read first, but articles without an items parameter add
            // nothing.
            if (!article.HasParameter(PARAM_ITEM)) continue;

            int activatorItems = inventory * Logger.ToIntClamped(article.Parameters[PARAM_ITEM], 0, 10);
            count += activatorItems;
        }

        return count;
    }

    /// <summary>
    /// Only the avatar category can be unavailable, when no avatar slots remain. Every other id is
    /// always reported as available.
    /// </summary>
    public bool IsCategoryAvailable(string pArticleId) {
        if (pArticleId == PARAM_AVATAR) {
            if (GetAvailableAvatarCount() <= 0) {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Returns true for null, for articles that are not avatar bundles, and for avatar bundles
    /// without an items count. Example: 2 avatars still available and a bundle granting 3 gives 2 -
    /// 3 &lt; 0, so false.
    /// </summary>
    public bool CanAffordAvatarArticle(XmlInAppArticle pArticle) {
        if (pArticle == null) return true;

        if (EconomyManager.IsAvatarArticle(pArticle)) {
            if (pArticle.HasParameter(PARAM_ITEM)) {
                int numItems = Logger.ToIntClamped(pArticle.Parameters[PARAM_ITEM], 0, 10);

                int numLocalItems = GetAvailableAvatarCount();

                if ((numLocalItems - numItems) < 0) return false;
            }
        }

        return true;
    }

    //--- bundle handling ---
    public static bool MatchesContainsParameter(XmlInAppArticle pArticle, string pTag) {
        // Requires the key to be present before indexing Parameters, and compares the value with
        // ordinal string equality.
        return pArticle.HasParameter(PARAM_CONTAINS) && pArticle.Parameters[PARAM_CONTAINS] == pTag;
    }

    public static bool IsAvatarArticle(XmlInAppArticle pArticle) {
        return MatchesContainsParameter(pArticle, PARAM_AVATAR);
    }

    /// <summary>
    /// Drawn from the billing items and not from the shop catalogs, then cached after the first
    /// read; later config reloads do not refresh it.
    /// </summary>
    public List<XmlInAppItem> AvailableAvatarItems {
        get {
            if (mActivatorItems == null) {
                this.mActivatorItems = (from item in AppConfigStore.GetSection<XmlInAppBilling>().GetItems() where item.HasParameter(PARAM_AVATAR) select item).ToList();
            }

            return this.mActivatorItems;
        }
    }

    /// <summary>
    /// Unlike the booster and outfit pack lists, this one is rebuilt from the shop catalogs on
    /// every read and replaces mWeathermen each time.
    /// </summary>
    public List<XmlInAppItem> AvailableWeathermen {
        get {
            XmlShop lXmlShop = AppConfigStore.GetSection<XmlShop>();
            this.mWeathermen = new List<XmlInAppItem>();
            foreach (XmlShopCatalog lCatalog in lXmlShop.Catalogs) {
                this.mWeathermen.AddRange(from tArticle in lCatalog.ArticleList where tArticle.Item != null && tArticle.Item.HasParameter(PARAM_WEATHERMAN) select tArticle.Item);
            }

            return this.mWeathermen;
        }
    }

    /// <summary>
    /// Case-insensitive under the current culture, unlike IsBoosterItemId.
    /// </summary>
    public bool IsItemAvatar(string pItemId) {
        return this.AvailableAvatarItems.Find(delegate(XmlInAppItem pItem) { return pItem.Id.Equals(pItemId, StringComparison.CurrentCultureIgnoreCase); }) != null;
    }

	/// <summary>
	/// Loads the economy section lazily if Initialize has not set it yet, then returns the initial
	/// inventory defined there.
	/// </summary>
	public override InAppInventoryItems GetInventory ()
	{
		if (mEconomy == null)
		{
			mEconomy = AppConfigStore.GetSection<XmlEconomy>();
		}

		return mEconomy.GetInitialInventoryItems ();
	}

    /// <summary>
    /// Fills the localized template by replacing the %title%, %weather% and %track% placeholders.
    /// The weather name comes from casting WeatherId to the Weather enum and localizing its name. A
    /// StateMessage control must already exist, since its text is written directly.
    /// </summary>
    public void ShowWeatherChangedMessage(XmlTrackActivatorEntry pTrack, XmlInAppArticle pArticle) {
        string lArticleTitle = Localizer.GetString("StateGameShop.TextTitle." + pArticle.Id);
        string lWeatherType = Localizer.GetString(((Weather)pTrack.WeatherId).ToString());
        string lTrackName = Localizer.GetString(pTrack.TrackName);

        string lMessage = Localizer.GetString("EconomyManager.WeatherChangedMessage");
        lMessage = lMessage.Replace("%title%", lArticleTitle);
        lMessage = lMessage.Replace("%weather%", lWeatherType);
        lMessage = lMessage.Replace("%track%", lTrackName);
        GetControlById<StateMessage>().Text.Text = lMessage;
    }

    public override void OnControlNodeAdded(ControlNode pObserver) {
        base.OnControlNodeAdded(pObserver);
        // Showing a multi-message control is the point where the weatherman may push its weather
        // state message.
        if (pObserver is StateMultiMessage) {
            mWeatherman.TriggerWeatherStateMessage();
        }
    }

    /// <summary>
    /// Null until Initialize_SaleData runs. HandleMessage, UpdateTrackedSales and
    /// GetUnownedTrackedArticles use that null as the sign that sale data is not loaded yet.
    /// </summary>
    private List<SaleTrackedArticle> mExternalItemPrices;

    // called from parent class
    public override void Initialize() {
        // Loads the economy section that GetItemPrice and GetBonusCoins read without null checks,
        // so pricing before this call fails.
        base.Initialize();

        mEconomy = AppConfigStore.GetSection<XmlEconomy>();

        mWeatherman = new Weatherman();
    }

    /// <summary>
    /// Leaves the state alone unless it has transitioned, the edition has in-app billing, and it
    /// has a root control with a "CanvasNewSales" canvas. The canvas shows only while at least one
    /// new sale is running, and its "LabelNewSales" label, if present, shows that count.
    /// </summary>
    public void UpdateState(global::State pState) {
        if (!pState.IsTransitioned) return;

        if (!((XmlGameEdition)Magic.State.GetIM<GameArgumentsBase>().Edition).InAppBilling) return;

        if (pState.RootControl == null) return;

        // get Canvas by ID
        Magic.Gui.Unity.Controls.Canvas lCanvasSale = pState.RootControl.GetControlById<Magic.Gui.Unity.Controls.Canvas>("CanvasNewSales");
        if (lCanvasSale == null) return;
        
        // canvas is active while a sale is running
        lCanvasSale.Active = this.NewRunningSaleCount > 0;    
        
        
        // get Label by ID
        Magic.Gui.Unity.Controls.Label lLabel = lCanvasSale.GetControlById<Magic.Gui.Unity.Controls.Label>("LabelNewSales");
        
        // if label found set text
        if (lLabel == null) return;
        lLabel.Text = "" + this.NewRunningSaleCount;

	}

    /// <summary>
    /// Runs once, on the first server time change. It keeps the billing articles that have sales
    /// and also appear in a shop catalog, wraps each in a SaleTrackedArticle for tick polling, and
    /// collects sales that are not forever and are running or upcoming into mNewSales, depending on
    /// the seen check. Every sale is then recorded in the user config by article id and start
    /// timestamp, the config is saved, and SalesRefreshedEvent is posted.
    /// </summary>
    private void Initialize_SaleData() {
        XmlInAppBilling lBilling = AppConfigStore.GetSection<XmlInAppBilling>();
        this.mExternalItemPrices = new List<SaleTrackedArticle>();

        // collects all available articles with sales (only these have sale capability)
        List<XmlInAppArticle> lArticles = lBilling.GetArticles().FindAll(delegate (XmlInAppArticle tArticle) { return tArticle.SaleDefinition.Sales != null && tArticle.SaleDefinition.Sales.Length > 0; }).ToList();

        // collects all articles available in the shop
        List<XmlShopCatalog> shopCatalog = AppConfigStore.GetSection<XmlShop>().Catalogs;
        List<XmlShopArticle> articleList = new List<XmlShopArticle>();
        
        foreach (XmlShopCatalog catalog in shopCatalog) {
            articleList.AddRange(catalog.ArticleList);
        }

        // Matches articles to shop entries by id; billing articles missing from every catalog are
        // dropped and are never tracked.
        lArticles.RemoveAll(delegate (XmlInAppArticle article) { return articleList.Find(delegate (XmlShopArticle x) { return x.Id == article.Id; }) == null; });
        
        XmlGameUserConfig lConfig = Magic.State.GetIM<UserConfigManager>().Config as XmlGameUserConfig;
        // The server time is read once, so all sales in this pass are judged against the same
        // instant.
        DateTime time = Magic.State.GetIM<StateServerTimeManager>().CurrentServerTimeUtc;
        XmlGameUserConfig.ConfigSales sales = lConfig.Sales;

        foreach (XmlInAppArticle article in lArticles) {
            this.mExternalItemPrices.Add(new SaleTrackedArticle(article));
            foreach (XmlInAppSale sale in article.SaleDefinition.Sales) {
                bool flag = !sale.IsForever() && (sale.IsRunning(time) || sale.StartsInFuture(time));

                if (flag && !this.CheckSaleNotSeen(article.Id, sale)) {
                    this.mNewSales.Add(sale);
                }

                // The record is appended for each sale, whether or not an equal entry already
                // exists.
                sales.Data.Add(new XmlGameUserConfig.ConfigSaleData { ArticleId = article.Id, Start = sale.StartTimestampUtc });
            }
        }

        lConfig.Sales = sales;
        Magic.State.GetIM<UserConfigManager>().SaveConfig();

        NotificationCenter.postNotification(new SalesRefreshedEvent());
     }

    /// <summary>
    /// Looks for a stored record with the same article id and the same start timestamp; a sale that
    /// was moved to a new start time does not match its old record.
    /// </summary>
    private bool CheckSaleNotSeen(string id, XmlInAppSale sale) {
        XmlGameUserConfig lConfig = Magic.State.GetIM<UserConfigManager>().Config as XmlGameUserConfig;
        return lConfig.Sales.Data.Find(delegate (XmlGameUserConfig.ConfigSaleData data) { return ((data.ArticleId.Equals(id)) && (data.Start == sale.StartTimestampUtc)); }) != null;
    }

    /// <summary>
    /// Finds the first billing article with the real-currency-purchase alias and records a transfer
    /// of price 0 from the "realcurrencypurchase" key into one unit of that article. Returns
    /// whether such an article exists; the callers here ignore the result.
    /// </summary>
    private bool FirstArticleHasRealCurrencyPurchaseTag()
    {
        // return first or default article with alias
        XmlInAppArticle article = AppConfigStore.GetSection<XmlInAppBilling>().GetArticles().FirstOrDefault(delegate(XmlInAppArticle tArticle) { return (tArticle.Alias.Equals(ALIAS_REALCURRENCYPURCHASECOUNT)); });
        
        // check if article is valid
        if (article != null) {
            // set a counter with zero items
            this.GetIabManager().Inventory.TransferItem("realcurrencypurchase", 0, article.Id, 1, true);

            // article found and counter was set
            return true;
        } 

        // article was NOT set
        return false;
	}

    // called from parent class
    public override void HandleMessage(object pSender, ref bool pHandled) {
        // Base handling runs first, and then the weatherman sees every message before this class
        // looks at its type.
        base.HandleMessage(pSender, ref pHandled);

		if (Weatherman != null) {
			Weatherman.OnNotification (pSender);
		}

        if (pSender is LiveAssetManager.ArchiveLoadedMessage) {
            // A newly loaded live asset archive may replace config sections, so the economy
            // section is fetched again.
            mEconomy = AppConfigStore.GetSection<XmlEconomy>();
        } else if (pSender is StateGameDebugMenu.EconomyState) {
            ShowDebugMenu();
        } else if (pSender is IabManager.RestoredPurchasesEvent) {
            IabManager.RestoredPurchasesEvent liadHandlingEcharge = pSender as IabManager.RestoredPurchasesEvent;
            
            // The purchase tag is recorded only when the restore brought back at least one
            // purchase, but a sync runs either way.
            if (liadHandlingEcharge.Purchases.Count > 0) {
                this.FirstArticleHasRealCurrencyPurchaseTag();
            }

            Magic.State.GetIM<StateQueueManager>().PerformSync();
        } else if (pSender is IabManager.PurchaseResponse) {
            // Each completed purchase records the tag, reports the deposit and purchase to both
            // tracking services, then syncs the inventory.
            this.FirstArticleHasRealCurrencyPurchaseTag();
            Magic.State.GetIM<HasOffers>().TrackFirstDeposit(0);
            Magic.State.GetIM<HasOffers>().TrackPurchase();
            Magic.State.GetIM<FbPluginManager>().TrackFirstDeposit(0);
            Magic.State.GetIM<FbPluginManager>().TrackPurchase();
            Magic.State.GetIM<StateQueueManager>().PerformSync();
        } else if (pSender is StateServerTimeManager.ServerTimeChanged) {
            // The sale scan needs a trusted server time, so it waits for the first time update and
            // is not repeated afterwards.
            if (this.mExternalItemPrices == null) {
                Initialize_SaleData();
            }
        } else if (pSender is SaleStartedEvent) {
            UpdateStatesWithSales();
        } else if (pSender is SaleEndedEvent) {
            UpdateStatesWithSales();
        }
    }
    
    //--- achievement handling ---
    public override int GetItemCount(AchievementKey pAchievementLogic) {
        // A null logic is logged and yields 0. Otherwise the count is whatever XP the XpManager
        // grants for the achievement.
        if (pAchievementLogic == null) {
            Logger.Log(LogCat.ACHIEVEMENTS, "Can't redeem achievement because logic not found");
            return 0;
        }

        return Magic.State.GetIM<XpManager>().GrantAchievementXp(pAchievementLogic);
    }

    public override string GetEditionId() {
        return string.Empty;

    }

    /// <summary>
    /// Every tick it draws the debug clock panel when enabled, then polls sales for transitions,
    /// but only after the inventory is initialized.
    /// </summary>
    public override void UpdateOrdered() {
        base.UpdateOrdered();

        if (showDebugStuff) {
            this.DebugStuff();
        }

        if (!this.InventoryInitialized) return;

        this.UpdateTrackedSales();
    }

    /// <summary>
    /// Pays the current coin price for pItem through a coin transfer. For bundles it also adds each
    /// part: consumables always, other parts only if not owned yet, each as a zero-cost transfer
    /// sourced from the bundle id. Any failed transfer makes the result false, and then no grant
    /// event or sync happens; transfers that already succeeded stay recorded.
    /// </summary>
    public bool GrantItem(XmlInAppItem pItem, int pQuantity, string pSource) {
        // calculate before add item so we make sure we get the right price
        int priceInCoins = GetItemPrice(pItem.Id).Coins;

        // add local sale
        bool virtualSale = this.GetIabManager().Inventory.TransferItem(ITEM_COINS, priceInCoins, pItem.Id, pQuantity, true);

        // add valuation items
        if (pItem.IsBundle()) {
            foreach (XmlItemRef item in pItem.ItemRefs) {
                bool addItem = item.Item.Type == XmlInAppArticle.InAppType.CONSUMABLE || this.GetIabManager().Inventory.GetItems().Get(item.Item.Id) == 0;
                if (addItem) {
                    virtualSale &= this.GetIabManager().Inventory.TransferItem(pItem.Id, 0, item.Item.Id, item.Quantity, true);
                }
            }
        }

        if (virtualSale) {
            IabManager.ItemGrant buyEvent = new IabManager.ItemGrant();
            buyEvent.Item = pItem;
            // The event's Quantity field holds the coin price, not pQuantity.
            buyEvent.Quantity = priceInCoins;
            buyEvent.ProductId = pSource;

            NotificationCenter.postNotification(buyEvent);
            Magic.State.GetIM<StateQueueManager>().PerformSync();
            
            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns 0 until the inventory is initialized, so callers cannot tell that state apart from
    /// an empty balance.
    /// </summary>
    public int GetCoinBalance() {
        if (!this.InventoryInitialized) return 0;

        return this.GetIabManager().Inventory.GetItems().Get(ITEM_COINS);
    }

    /// <summary>
    /// A bonus is paid only once: a positive inventory count under the bonus id means it was
    /// already given. Otherwise the coin amount comes from the first matching entry in the economy
    /// config, and 0 is returned when none exists.
    /// </summary>
    protected int GetBonusCoins(string pItemId, bool pVerbose = true) {
        if (!this.InventoryInitialized) return 0;

        // check if bonus has already been given
        if (this.GetIabManager().Inventory.GetItems().Get(pItemId) > 0) return 0;

        // search for bonus
        XmlEconomyBonus bonus = this.mEconomy.Boni.FirstOrDefault(delegate(XmlEconomyBonus value) { return value.Id == pItemId; });

        // check if we got the bonus
        if (bonus == null) {
            // don't display error
            if (pVerbose) {
                // The error is written only when pVerbose is set; both callers here pass true.
                Logger.LogError(string.Format("bonus for item '{0}' not found", pItemId));
            }
            return 0;
        }

        return bonus.Coins;
    }

    /// <summary>
    /// Builds a fresh snapshot of the same article, which reads the active sale at the current
    /// server time, and compares it with the previous snapshot. Only the change between no sale and
    /// some sale fires an event, so moving straight from one sale to the next fires nothing.
    /// </summary>
    private SaleTrackedArticle UpdateSaleGroup(SaleTrackedArticle pSaleGroup) {
        SaleTrackedArticle lResult = new SaleTrackedArticle(pSaleGroup.Article);

        bool lSaleEnded = pSaleGroup.ActiveSale != null && lResult.ActiveSale == null;
        if (lSaleEnded) {
            Logger.Log(LogCat.IN_APP_PURCHASE, "SaleEndedEvent: " + lResult.Article.Id);
            NotificationCenter.postNotification(new SaleEndedEvent { Article = lResult });
        }

        bool lSaleStarted = pSaleGroup.ActiveSale == null && lResult.ActiveSale != null;
        if (lSaleStarted) {
            Logger.Log(LogCat.IN_APP_PURCHASE, "SaleStartedEvent: " + lResult.Article.Id);
            NotificationCenter.postNotification(new SaleStartedEvent { Article = lResult });
        }

        return lResult;
    }

    /// <summary>
    /// Replaces each entry in place with its new snapshot. Events posted during the loop are
    /// handled by HandleMessage, which only refreshes state badges and does not change this list.
    /// </summary>
    public void UpdateTrackedSales() {
        if (this.mExternalItemPrices == null) return;
        for (int i = this.mExternalItemPrices.Count - 1; i >= 0; i--) {
            SaleTrackedArticle iItem = this.mExternalItemPrices[i];

            this.mExternalItemPrices[i] = this.UpdateSaleGroup(iItem);
        }
    }

	/// <summary>
	/// Returns an empty list before sale data is loaded, otherwise the tracked articles whose id
	/// the inventory has no purchase for, in tracking order.
	/// </summary>
	public List<EconomyManager.SaleTrackedArticle> GetUnownedTrackedArticles() {
        List<EconomyManager.SaleTrackedArticle> lResult = new List<EconomyManager.SaleTrackedArticle>();

        if (this.mExternalItemPrices != null && this.mExternalItemPrices.Count > 0) {
            lResult = new List<SaleTrackedArticle>();
            InAppInventory lInventory = this.GetIabManager().Inventory;
            foreach (SaleTrackedArticle iItem in this.mExternalItemPrices) {
                if (!lInventory.HasPurchase(iItem.Article.Id)) {
                    lResult.Add(iItem);
                }
            }
        }

        return lResult;
    }

    /// <summary>
    /// Picks the first sale, in definition order, that is running at the current server time.
    /// Returns null for a null article or an article without sales.
    /// </summary>
    public XmlInAppSale GetActiveSale(XmlInAppArticle pArticle) {
        if (pArticle == null) return null;

        XmlInAppSale[] lSales = pArticle.SaleDefinition.Sales;

        if (lSales == null || lSales.Length == 0) return null;

        DateTime lTime = Magic.State.GetIM<StateServerTimeManager>().CurrentServerTimeUtc;
        return (from tSale in lSales where tSale.IsRunning(lTime) select tSale).FirstOrDefault();
    }

    /// <summary>
    /// Total hours may exceed 24, for example 26 h 5 min 3 s gives "26h 05m 03s". A span of at
    /// least one whole negative hour returns all zeros.
    /// </summary>
    public string FormatHoursMinutesSeconds(TimeSpan pTimeSpan) {
        int hours = (int)pTimeSpan.TotalHours;
        if (hours < 0) return "00h 00m 00s";

        return hours.ToString("00") + "h " + pTimeSpan.Minutes.ToString("00") + "m " + pTimeSpan.Seconds.ToString("00") + "s";
    }

    /// <summary>
    /// Days are shown only when at least one full day is left: 1 d 2 h 3 min 4 s gives "01d 02h 03m
    /// 04s", while 2 h 3 min 4 s gives "02h 03m 04s".
    /// </summary>
    public string FormatDaysHoursMinutesSeconds(TimeSpan pTimeSpan) {
        int hours = (int)pTimeSpan.TotalHours;
        if (hours < 0) return "00h 00m 00s";

        StringBuilder builder = new StringBuilder();

        if (pTimeSpan.Days > 0) {
            builder.Append(pTimeSpan.Days.ToString("00") + "d ");
        }

        builder.Append(pTimeSpan.Hours.ToString("00") + "h ");
        builder.Append(pTimeSpan.Minutes.ToString("00") + "m ");
        builder.Append(pTimeSpan.Seconds.ToString("00") + "s");

        return builder.ToString();
    }

    /// <summary>
    /// A null sale gives zero; otherwise the countdown is measured from the current server time.
    /// </summary>
    public TimeSpan GetSaleCountdown(XmlInAppSale pSale) {
        if (pSale == null) return TimeSpan.Zero;
        return pSale.GetCountdown(Magic.State.GetIM<StateServerTimeManager>().CurrentServerTimeUtc);
    }

    public int GetBundlePrice(XmlInAppItem pItem) {
        if (pItem == null || !pItem.IsBundle()) return 0;

        int lPrice = this.SumBundleItemPrices(pItem);

        return lPrice;
    }

    /// <summary>
    /// Sums price times quantity over the bundle parts using GetItemPrice, so a part's own sale or
    /// bundle pricing applies. Example: 2 of a 50-coin part plus 1 of a 30-coin part gives 130. Any
    /// part priced 0 makes the whole result 0 and logs an error.
    /// </summary>
    public int SumBundleItemPrices(XmlInAppItem pItem) {
        if (pItem == null || !pItem.IsBundle()) return 0;

        int lSum = 0;

        foreach (XmlItemRef tItemRef in pItem.ItemRefs) {
            // assume that bundle only contains one product
            int lProductPrice = this.GetItemPrice(tItemRef.Id).Coins;

            if (lProductPrice == 0) {
                Logger.LogError("can not calc bundle price for bundle " + pItem.Id + " because item " + tItemRef.Id + " has no price defined");
                return 0;
            }

            lSum += (lProductPrice * tItemRef.Quantity);
        }

        return lSum;
    }

    /// <summary>
    /// Recovers the undiscounted price from a discounted one and a percent discount: 80 at 20
    /// percent gives 80 / 0.8 = 100. The discount must stay below 100.
    /// </summary>
    private int CalcPriceFromDiscountAndDiscountedPrice(int pPrice, int pDiscount) {
        float discountFactor = 1 - pDiscount * 0.01f;
        return UnityEngine.Mathf.RoundToInt(pPrice / discountFactor);
    }

    /// <summary>
    /// Three paths. A bundle with a listed price keeps that price as Coins and, during a sale with
    /// a badge, puts the recovered original price in DiscountAmount. A bundle without a listed
    /// price is priced from its parts, and during a sale Coins takes the discounted sum and
    /// DiscountAmount the original sum. Other items use the listed price only, and sales are not
    /// applied. Without any price an empty quote with zero coins is returned and an error is
    /// logged.
    /// </summary>
    public PriceQuote GetItemPrice(string pId) {
        //itemPrice
        XmlEconomyPrice lPrice = this.mEconomy.Prices.FirstOrDefault(delegate (XmlEconomyPrice pXmlEconomyPrice) { return pXmlEconomyPrice.Id == pId; });
        
        // The item lookup uses exact case-sensitive id equality.
        XmlInAppBilling lBilling = AppConfigStore.GetSection<XmlInAppBilling>();
        XmlInAppItem lItem = (from tItem in lBilling.GetItems() where tItem.Id.Equals(pId) select tItem).FirstOrDefault();
        PriceQuote lResult = new PriceQuote();

        // Resolved even for non-bundles, but only used on the bundle paths.
        XmlInAppSale lCurrentSale = this.GetActiveSale((XmlInAppArticle)lItem);
        if (lItem != null && lItem.IsBundle()) {
            if (lPrice != null) {
                lResult.Coins = lPrice.Coins;
                if (lCurrentSale != null && lCurrentSale.DiscountBadge > 0) {
                    lResult.DiscountAmount = CalcPriceFromDiscountAndDiscountedPrice(lPrice.Coins, lCurrentSale.DiscountBadge);
                }
                return lResult;
            } else {
                int lItemPrice = this.GetBundlePrice(lItem);
                // A bundle whose parts cannot all be priced falls through to the listed-price
                // lookup, which then logs that no price was found.
                if (lItemPrice > 0) {
                    int lNewPrice = lItemPrice;
                    int lDiscountedPrice = 0;
                    if (lCurrentSale != null) {
                        lNewPrice = lCurrentSale.ApplyDiscount(lItemPrice);
                        lDiscountedPrice = lItemPrice;
                    }
                    lResult.DiscountAmount = lDiscountedPrice;
                    lResult.Coins = lNewPrice;
                    return lResult;
                }
            }
        }

        if (lPrice == null) {
            Logger.LogError(LogCat.ECONOMY, string.Format("price for item '{0}' not found", pId));
            return lResult;
        }

        lResult.Coins = lPrice.Coins;
        return lResult;
    }

    public void ClearDebugState() {
    }

    public int GetBonusCoinsForItem(string pItemId) {
        return GetBonusCoins(pItemId, true);
    }

    public int GrantBonusForItem(string pItemId) {
        return ApplyBonus(pItemId);
    }

    public void SetDebugClockEnabled(bool pEnabled) {
        showDebugStuff = pEnabled;
    }

    /// <summary>
    /// Marks the bonus as given by setting its inventory count to 1 and then credits the coins, so
    /// GetBonusCoins returns 0 for this id afterwards. A bonus worth 0 or already given changes
    /// nothing.
    /// </summary>
    private int ApplyBonus(string pItemId) {
        int bonus = GetBonusCoins(pItemId, true);
        if (bonus == 0) return 0;

        // mark bonus as given and add the coins
        this.GetIabManager().Inventory.GetItems().Set(pItemId, 1);
        this.GetIabManager().Inventory.TransferItem(pItemId, 0, ITEM_COINS, bonus, true);

        return bonus;
    }

    #region Debugging

    private float mGoingBackSeconds;
    /// <summary>
    /// Slider position in the range -1 to 1; 0.5 maps to real time in GetDebugTimeFactor.
    /// </summary>
    private float mEconomyTimeFactor = 0.5f;
    /// <summary>
    /// Factor derived from the slider position and shown in the debug text.
    /// </summary>
    private float economyTimeFactor = 1f;

    private Text mTimeFactorText = null;
    private Slider mTimeFactorSlider = null;

    /// <summary>
    /// Without the debug clock feature flag this is the local wall clock; with it, the clock is
    /// shifted by mGoingBackSeconds.
    /// </summary>
    private DateTime GetDesiredTime() {
        if (!Logger.IsFeatureEnabled(RuntimeFlags.FeatureToggles.EconomyDebugClock)) {
            return DateTime.Now;
        }

        return DateTime.Now.AddSeconds(mGoingBackSeconds);
    }

    /// <summary>
    /// Maps the slider to a factor from -1000 to 1000. Within 0.05 of 0.5 it snaps to 1. From 0 to
    /// 0.5 it follows 2^(2x) - 1, so 0 gives 0 and 0.5 gives 1. Above 0.5 it grows as e^((x - 0.5)
    /// * 2 * ln 1001) - 1, so 1 gives 1000. Below 0 it mirrors that curve, so -1 gives -1000. The
    /// pieces meet at 0 and at 0.5.
    /// </summary>
    private float GetDebugTimeFactor() {
        if (Math.Abs(mEconomyTimeFactor - 0.5) < 0.05) {
            return 1;
        }

        float kHigh = 1000;

        double kZ = Math.Log(kHigh + 1);

        if (mEconomyTimeFactor < 0) {
            return (float)-(Math.Exp(-mEconomyTimeFactor * kZ) - 1);
        }
        if (mEconomyTimeFactor < 0.5) {
            return (float)(Math.Exp(mEconomyTimeFactor * 2 * Math.Log(2)) - 1);
        }
        return (float)(Math.Exp((mEconomyTimeFactor - 0.5) * 2 * kZ) - 1);
    }

    /// <summary>
    /// Toggles the debug panel and binds its text, slider and reset button from the debug menu's
    /// economy canvas, so DebugStuff can write to them on the following ticks.
    /// </summary>
    private void ShowDebugMenu() {
        showDebugStuff = !showDebugStuff;

        mCanvasEconomy = Magic.State.GetIM<StateGameDebugMenu>().CanvasEconomy;

        mTimeFactorText = mCanvasEconomy.GetControlById<Text>("Text1");
        mTimeFactorSlider = mCanvasEconomy.GetControlById<Slider>("Slider1");
        mButtonReset = mCanvasEconomy.GetControlById<Button>("ButtonReset");
        mButtonReset.Text = "Reset and Wipe Inventory";
        mButtonReset.Click = delegate(Button pButton) { Reset(); };
    }

    /// <summary>
    /// Rewrites the clock label each tick and sets the slider range back to -1 to 1. The change
    /// handler is assigned again every tick and stores the slider value and its derived factor.
    /// </summary>
    private void DebugStuff() {
        if (!showDebugStuff) return;

        DateTime time = GetDesiredTime();
        string text = "time " + time.ToShortDateString() + " " + time.ToLongTimeString() + " - ";

        if (economyTimeFactor < 0) {
            text += "running backward " + economyTimeFactor;
        } else if (economyTimeFactor < 1) {
            text += "slow down " + economyTimeFactor;
        } else if (economyTimeFactor == 1) {
            text += "realtime";
        } else if (economyTimeFactor > 1) {
            text += ("fast forward " + economyTimeFactor);
        }

        mTimeFactorText.Text = text;

        mTimeFactorSlider.Min = -1;
        mTimeFactorSlider.Max = 1;
        mTimeFactorSlider.Value = mEconomyTimeFactor;
        mTimeFactorSlider.Change = delegate(Slider pSlider) {
            mEconomyTimeFactor = mTimeFactorSlider.Value;
            economyTimeFactor = GetDebugTimeFactor();
        };
    }
    #endregion

    #region Inventory Debugging

    /// <summary>
    /// Does nothing while the economy init state is transitioned. Otherwise it resets the
    /// inventory, clears the device registration flag and saves the config, then switches to the
    /// inventory modification state with a fixed modification string.
    /// </summary>
    private void Reset() {

        StateInitEconomy lStateInitEconomy = Magic.State.GetIM<StateInitEconomy>();
        if (lStateInitEconomy.IsTransitioned) {
            Logger.Log("0");
            return;
        }

        Magic.State.GetIM<Game>().IabManager.ResetInventory();

        XmlUserConfig lUserConfig = Magic.State.GetIM<UserConfigManager>().Config;
        lUserConfig.InstallationDeviceRegistered = false;

        Magic.State.GetIM<UserConfigManager>().SaveConfig();

        StateApplyInventoryModification lState = Magic.State.GetIM<StateApplyInventoryModification>();
        lState.InventoryModification = "*,1,";
        this.SwitchToState(lState);
    }
    #endregion

    #region SetInventoryOnserver

    /// <summary>
    /// The order is kept on purpose: fetch the server inventory first unless local changes exist,
    /// then send virtual purchases and real purchases, then push the local inventory if it changed,
    /// and finally broadcast that the sync finished. Each step skips itself when it has nothing to
    /// do.
    /// </summary>
    private void FillInventoryOnServer(StateQueueManager pStateQueueManager) {
        AddGetInventoryFromServerSyncActionNow(pStateQueueManager);
        AddSendVirtualPurchasesSyncAction(pStateQueueManager);
        AddSendPurchaseSyncAction(pStateQueueManager);
        AddSetInventorySyncAction(pStateQueueManager);
        AddInventorySentToServerSyncAction(pStateQueueManager);
    }

    private void AddSendPurchaseSyncAction(StateQueueManager pStateQueueManager) {
        IabManager lIabManager = Magic.State.GetIM<IabManager>();
        if (lIabManager.Inventory == null || lIabManager.Inventory.GetPurchases().Count == 0) {
            Logger.Log(LogCat.ECONOMY, "skipping adding SyncActionSendPurchases, because empty inventory");
            return;
        }

        StateSendPurchases lStateSendPurchases = Magic.State.GetIM<StateSendPurchases>();
        pStateQueueManager.QueueSyncAction(lStateSendPurchases);
    }

    private void AddInventorySentToServerSyncAction(StateQueueManager pStateQueueManager) {
        pStateQueueManager.QueueSyncAction(Magic.State.GetIM<EconomyManager.StateBroadcastInvSync>());
    }

    private void AddGetInventoryFromServerSyncActionNow(StateQueueManager pStateQueueManager) {
        // Any pending change means the local copy is newer, and fetching now would overwrite it.
        if (Magic.State.GetIM<IabManager>().Inventory.HasChanges) {
            Logger.Log(LogCat.ECONOMY, "skipping adding GetInventoryFromServer, because we already have it");
            return;
        }

        pStateQueueManager.QueueSyncAction(Magic.State.GetIM<StateGetInventory>());
    }

    private void AddSendVirtualPurchasesSyncAction(StateQueueManager pStateQueueManager) {
        IabManager lIabManager = Magic.State.GetIM<IabManager>();
        if (lIabManager.Inventory == null || lIabManager.Inventory.GetTransfers().Count == 0) {
            Logger.Log(LogCat.ECONOMY, "skipping adding SyncActionSendVirtualPurchases, because empty inventory");
            return;
        }

        StateSendVirtualPurchases lStateSendVirtualPurchases = Magic.State.GetIM<StateSendVirtualPurchases>();
        pStateQueueManager.QueueSyncAction(lStateSendVirtualPurchases);
    }

    private void AddSetInventorySyncAction(StateQueueManager pStateQueueManager) {
        if (this.GetIabManager() == null || this.GetIabManager().Inventory == null) {
            Logger.Log(LogCat.ECONOMY, "skipping adding SyncActionSetInventory, because inventory is null.");
            return;
        }

        // Only locally changed item counts are pushed; an unchanged inventory skips the upload.
        if (this.GetIabManager().Inventory.GetItems().HasLocalChanges) {
            pStateQueueManager.QueueSyncAction(Magic.State.GetIM<StateSetInventory>());
        } else {
            Logger.Log(LogCat.ECONOMY, "skipping SyncActionSetInventory, because inventory is clean");
        }
    }

    #endregion

    #region special article decider methods
    private static bool SaleRunning(XmlInAppSale sale) {
        // Evaluated against the current server time on every call; used by NewRunningSaleCount.
        return sale.IsRunning(Magic.State.GetIM<StateServerTimeManager>().CurrentServerTimeUtc) == true;
    }

    #endregion 

    public class BonusPayload {
        public string Label;
    }

    public class SalesRefreshedEvent {
    }

    public class SaleStartedEvent {
        public SaleTrackedArticle Article;
    }

    public class SaleEndedEvent {
        public SaleTrackedArticle Article;
    }

    /// <summary>
    /// A snapshot of an article together with the sale running when the snapshot was built; it is
    /// not updated later. UpdateSaleGroup replaces it with a fresh snapshot and compares the two.
    /// Cz returns Article.
    /// </summary>
    public class SaleTrackedArticle {
        public XmlInAppArticle Article;
        public XmlInAppSale ActiveSale;
        public XmlInAppArticle Cz => Article;

        public SaleTrackedArticle(XmlInAppArticle pArticle) {
            Article = pArticle;
            // Resolves the EconomyManager through Magic.State, so that instance must be registered
            // before any snapshot is made.
            EconomyManager lEconomyManager = Magic.State.GetIM<EconomyManager>();
            ActiveSale = lEconomyManager.GetActiveSale(pArticle);
        }
    }

    /// <summary>
    /// Coins is the amount to pay. During a sale, DiscountAmount holds the price before the
    /// discount, and otherwise 0. Both ca and Price return Coins.
    /// </summary>
    public class PriceQuote {
        public int Coins;
        public int DiscountAmount;
        public int ca => Coins;
        public int Price => Coins;
    }

    /// <summary>
    /// Last step of the sync chain: it posts a billing context notification and finishes at once,
    /// without waiting for anything.
    /// </summary>
    public class StateBroadcastInvSync : Magic.Game.Common.User.State {
        public override void OnEnter() {
            base.OnEnter();
            NotificationCenter.postNotification(new IabManager.BillingContext());
            this.Finish();
        }
    }

    public enum EconomyLevel : int {
        Invalid = -1,
        None = 0,
        Primary = 1,
        Secondary = 2,
        Tertiary = 3,
        Quaternary = 4,
        Quinary = 5,
        Senary = 6,
    }
}
