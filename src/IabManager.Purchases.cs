/*
 * Runs the shared side of in-app billing: the plugin's string-array callbacks arrive here, become
 * Purchase objects checked against productList, are recorded in the per-profile InAppInventory,
 * and are then announced through FireEvent. Product data must be loaded through RefreshProducts
 * before purchases can be created, because CreatePurchaseFromParams rejects product IDs missing
 * from productList. The Inventory property reloads the inventory whenever the current profile's
 * nickname changes. GrantPendingPurchases runs after setup, new purchases and open-purchase lists,
 * so redeemable purchases are redeemed whichever of those paths delivered them.
 */
using System;
using System.Collections.Generic;
using System.Text;

using ProtoBuf;

using BuildConfiguration;
using Client;
using Game2;
using Magic.Game.Common.Profile;
using Testing;

public abstract partial class IabManager : State, IBillingListener
{
    /// <summary>
    /// SUCCESS is the zero value, so a ResultMessage whose Result is never set reports success.
    /// </summary>
    public enum IabResult
    {
        SUCCESS = 0,
        ERROR_GENERAL,
        ERROR_INITIALIZING_FAILED,
        ERROR_ITEM_ALREADY_OWNED,
        ERROR_PAYMENT_DISABLED,
        ERROR_PAYMENT_NOT_AVAILABLE,
        ERROR_ITEMS_ALREADY_RECEIVED,
        ERROR_PURCHASE_NOT_VERIFIED,
        ERROR_CONSUME,
        ERROR_GET_PRODUCTS
    }

    public enum PurchaseState
    {
        NOT_REDEEMED,
        REDEEMED
    }

    /// <summary>
    /// Only the numbered fields go through protobuf; the cached _product is rebuilt lazily after
    /// deserialization.
    /// </summary>
    [ProtoContract]
    public class Purchase
    {
        [ProtoMember(1)] public string Token;
        [ProtoMember(2)] public XmlInAppArticle.InAppType Type;
        [ProtoMember(3)] public string ProductId;
        [ProtoMember(4)] public PurchaseState State;
        [ProtoMember(5)] public string Payload;
        public string aUw => ProductId;
        public bool B() => IsConsumable();
        private XmlInAppProduct _product;

        public Purchase()
        {
        }

        /// <summary>
        /// The JSON argument goes into Token and the signature into Payload; Type keeps its default
        /// until CreatePurchaseFromParams sets it from the catalog.
        /// </summary>
        public Purchase(string productId, string JSON, string signature)
        {
            this.ProductId = productId;
            this.Token = JSON;
            this.Payload = signature;
            this.State = PurchaseState.NOT_REDEEMED;
        }

        public XmlInAppProduct GetCatalogProduct()
        {
            // A missing catalog entry is not cached, so a lookup that failed runs again on every
            // call.
            if (this._product == null)
            {
                var allInAppProducts = AppConfigStore.GetSection<XmlInAppBilling>().GetProducts();
                this._product = allInAppProducts.Find(x => x.Id == ProductId);
            }

            return this._product;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            // The exact type check means an instance of a derived type never equals a Purchase.
            if (obj.GetType() != typeof(Purchase))
            {
                return false;
            }
            return this.IsSamePurchase((Purchase) obj);
        }

        /// <summary>
        /// Hashes the same four fields that IsSamePurchase compares, so equal purchases get equal
        /// hashes; State is left out of both, so redeemed and unredeemed copies count as equal.
        /// unchecked lets the multiplications wrap.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                int hashCode = (ProductId != null) ? ProductId.GetHashCode() : 0;
                hashCode = (hashCode * 397) ^ (Payload != null ? Payload.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Token != null ? Token.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ Type.GetHashCode();
                return hashCode;
            }
        }

        public override string ToString()
        {
            return this.ProductId + " - " + this.Token + " - " + this.Payload + " - " + this.Type;
        }

        public bool IsSamePurchase(Purchase other)
        {
            if (ReferenceEquals(null, other))
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            // The static Equals treats two null strings as equal and boxes the Type enums for
            // comparison.
            return Equals(other.ProductId, this.ProductId) && Equals(other.Payload, this.Payload) && Equals(other.Token, this.Token) &&
                Equals(other.Type, this.Type);
        }

        public bool IsBundleProduct()
        {
            return (this.GetCatalogProduct() != null) && this.GetCatalogProduct().IsBundle();
        }

        /// <summary>
        /// Uses the stored Type, not the catalog, so it also works for a purchase whose product is
        /// missing from the catalog.
        /// </summary>
        public bool IsConsumable()
        {
            return this.Type == XmlInAppArticle.InAppType.CONSUMABLE;
        }
    }

    public class ProductEntry
    {
        public string Price;
        public bool Owned;
        public string Description;
        public int Quantity;
        public string ProductId;
        public string Sku;
        private XmlInAppProduct _product;

        public ProductEntry()
        {
        }

        /// <summary>
        /// Like Purchase's lookup, but it logs every time the product is missing, because the null
        /// result is not cached.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public XmlInAppProduct GetCatalogProduct()
        {
            if (this._product == null)
            {
                var allInAppProducts = AppConfigStore.GetSection<XmlInAppBilling>().GetProducts();
                this._product = allInAppProducts.Find(x => x.Id == ProductId);
                if (this._product == null)
                {
                    Logger.Info(LogCat.IN_APP_PURCHASE, "Creating InAppProduct: could not find XML entry for product " + ProductId);
                }
            }

            return this._product;
        }

        public override string ToString()
        {
            if (this.GetCatalogProduct() != null)
            {
                return ProductId + " - " + this.GetCatalogProduct().Type + " - " + this.Description + " - " + this.Quantity + " - " + this.Sku + " - " + this.Price + " - " + this.Owned;
            }

            // Products missing from the catalog print as an empty string.
            return String.Empty;
        }

        public bool IsBundleProduct()
        {
            if (this.GetCatalogProduct() == null)
            {
                return false;
            }

            return this.GetCatalogProduct().IsBundle();
        }

        /// <summary>
        /// Unlike Purchase.IsConsumable this reads the catalog type, and it returns false when the
        /// catalog has no entry.
        /// </summary>
        public bool IsConsumable()
        {
            if (this.GetCatalogProduct() == null)
            {
                return false;
            }

            return this.GetCatalogProduct().Type == XmlInAppArticle.InAppType.CONSUMABLE;
        }
    }

    /// <summary>
    /// The request starts as soon as the task is built; callers poll Update until Result leaves
    /// IN_PROGRESS.
    /// </summary>
    public class RedeemTask
    {
        public Purchase Purchase;
        public RedeemResult Result;
        public XmlInAppVoucher Voucher;
        public UnityEngine.WWW Request;

        public RedeemTask(string url, Purchase purchase)
        {
            this.Request = new UnityEngine.WWW(url);
            this.Purchase = purchase;
            this.Result = RedeemResult.IN_PROGRESS;
        }

        public void Update()
        {
            if ((this.Request != null) && (this.Request.isDone))
            {
                // A null error means the transfer succeeded, and the body is then parsed as
                // voucher XML; a body that does not parse gives ERROR_XML, not a connection error.
                if (this.Request.error == null)
                {
                    Logger.Info(LogCat.IN_APP_PURCHASE, "27");
                    this.Voucher = (XmlInAppVoucher) XmlTools.LoadXmlFromString(this.Request.text, null, true, null);
                    if (this.Voucher == null)
                    {
                        Logger.Info(LogCat.IN_APP_PURCHASE, "InAppRedeem: error reading voucher xml from redeem: " + this.Request.text);
                        this.Result = RedeemResult.ERROR_XML;
                    }
                    else
                    {
                        this.Result = RedeemResult.SUCCESS;
                    }
                }
                else
                {
                    Logger.Info(LogCat.IN_APP_PURCHASE, "28" + this.Request.error + ")");
                    this.Result = RedeemResult.ERROR_CONNECTION;
                }

                // Dropping the finished request turns later Update calls into no-ops, so Result
                // and Voucher stay fixed.
                this.Request = null;
            }
        }

        public enum RedeemResult
        {
            IN_PROGRESS,
            SUCCESS,
            ERROR_XML,
            ERROR_CONNECTION
        }
    }

    public class BillingContext
    {
        public BillingContext()
        {
        }
    }

    public class InventoryUpdate
    {
        public InAppInventory.TransferRecord Record;

        public InventoryUpdate()
        {
        }
    }

    public class PurchaseResponse
    {
        public Purchase Purchase;

        public PurchaseResponse()
        {
        }
    }

    public class PurchaseEvent
    {
        public Purchase Purchase;

        public PurchaseEvent()
        {
        }
    }

    public class ProductListEvent
    {
        public List<ProductEntry> Products2;

        public ProductListEvent()
        {
        }
    }

    public class RestoredPurchasesEvent
    {
        public List<Purchase> Purchases;

        public RestoredPurchasesEvent()
        {
        }
    }

    public class ItemGrant
    {
        public XmlInAppItem Item;
        public int Quantity;
        public string ProductId;

        public ItemGrant()
        {
        }
    }

    public class ConsumeEvent
    {
        public string Reason;

        public ConsumeEvent()
        {
        }
    }

    public class ResultMessage
    {
        public IabResult Result;

        [System.Runtime.CompilerServices.SpecialName]
        public bool IsFailure()
        {
            return !this.IsSuccess();
        }

        [System.Runtime.CompilerServices.SpecialName]
        public bool IsSuccess()
        {
            return this.Result == IabResult.SUCCESS;
        }
    }

    /// <summary>
    /// Null until LoadInventory runs; other code reads it through Inventory, which swaps it out
    /// when the profile changes.
    /// </summary>
    protected InAppInventory CurrentInventory;
    protected IBillingPlugin BillingPlugin;
    protected Purchase LastPurchase;
    /// <summary>
    /// Builds one entry from a product JSON already decoded from base64; returning null makes
    /// ParseProductList skip that product.
    /// </summary>
    protected abstract ProductEntry CreateProduct(string json);

    /// <summary>
    /// RefreshProducts replaces this list wholesale, and purchase creation and ownership flags look
    /// up entries in it by ProductId.
    /// </summary>
    protected List<ProductEntry> productList = new List<ProductEntry>();

    protected IabManager()
    {
    }

    public InAppInventory Inventory
    {
        get
        {
            if (this.CurrentInventory != null)
            {
                string playerNickname = State.Get<ProfileManager>().CurrentProfile.Player.Nickname;
                // Nicknames are compared ignoring case under the current culture; on a mismatch
                // the old inventory is saved before the current profile's inventory replaces it,
                // so no data is lost.
                bool profileChanged = !playerNickname.Equals(this.CurrentInventory.GetNickname(), StringComparison.CurrentCultureIgnoreCase);
                if (profileChanged)
                {
                    Logger.Info(LogCat.IN_APP_PURCHASE, "inventory profile changed");
                    this.CurrentInventory.Save();
                    this.LoadInventory();
                }
            }

            return this.CurrentInventory;
        }
    }

    public List<ProductEntry> Products
    {
        get
        {
            return this.productList;
        }
    }

    public string GetServerBaseUrl()
    {
        GameArgumentsBase gameArguments = State.Get<GameArgumentsBase>();
        string walletUrl = gameArguments.GetValue(GameArgumentKey.WALLET_URL);
        // Exactly one slash is added when missing, so base + path joins correctly; a value that
        // already ends in "/" is returned unchanged.
        if (!walletUrl.EndsWith("/"))
        {
            walletUrl += "/";
        }

        return walletUrl;
    }

    public virtual bool HandlePurchaseResponse(string[] fields)
    {
        Logger.Info(LogCat.IN_APP_PURCHASE, "On response Purchase");
        // fields[1..3] carry product ID, token and signature; LastPurchase is assigned even when
        // the product is unknown.
        bool success = this.CreatePurchaseFromArgs(fields, out LastPurchase);
        if (!success)
        {
            this.ReportResult(IabResult.ERROR_GENERAL);
            return false;
        }

        // Recording comes before GrantPendingPurchases so the new purchase can be redeemed in the
        // same call; ApplyPurchase's result is not checked, so a duplicate still triggers the
        // refresh and the event.
        this.ApplyPurchase(LastPurchase, true);

        this.GrantPendingPurchases();
        this.RefreshPlugin();

        FireEvent(new PurchaseResponse()
        {
            Purchase = LastPurchase
        }, true);
        return true;
    }

    public void RefreshProducts(string[] fields)
    {
        var products = this.ParseProductList(fields);
        // The list must be replaced before MarkBundlesDelayedRedeem, which scans productList for
        // owned bundles.
        this.productList = products;
        this.MarkBundlesDelayedRedeem();
        this.Inventory.AddPurchasesFromStore(products);
        FireEvent(new ProductListEvent()
        {
            Products2 = products
        }, true);
    }

    public void OnSetupResponse(string[] fields)
    {
    }

    public void HandleOpenPurchases(string[] fields)
    {
        var purchases = this.GetInventory(fields);
        // Computed before filtering, so the plugin is refreshed whenever any purchase was parsed,
        // even if the filter removes them all.
        bool hasPurchases = purchases.Count > 0;

        //Filter all non redeemed consumables from inventory...
        purchases = FilterNonRedeemedConsumables(purchases);

        Logger.Info(LogCat.IN_APP_PURCHASE, "open purchases: " + purchases.Count + " non redeemed consumables from inventory");
        if (purchases.Count > 0)
        {
            this.Inventory.AddPurchasesFromStore(purchases);
        }

        if (hasPurchases)
        {
            this.RefreshPlugin();
        }

        this.GrantPendingPurchases();
    }

    public void ReportSetupResult(string[] fields)
    {
        // A default ResultMessage carries SUCCESS, so setup is always reported as successful
        // whatever the fields hold.
        FireEvent(new ResultMessage(), true);
    }

    public void HandleRestoredPurchases(string[] fields)
    {
        var purchases = this.GetRestored(fields);
        Logger.Info(LogCat.IN_APP_PURCHASE, purchases.Count + " restored purchases");
        if (purchases.Count > 0)
        {
            foreach (var purchase in purchases)
            {
                // finished is false, so the consumable items of a restored bundle are not granted
                // again; only missing non-consumables are added.
                this.ApplyPurchase(purchase, false);
            }
        }

        FireEvent(new RestoredPurchasesEvent()
        {
            Purchases = purchases
        }, true);
    }

    public void HandleErrorResponse(string[] fields)
    {
        // fields[1] holds the error code, so fields needs at least two entries; codes not listed
        // here map to ERROR_GENERAL.
        string error = fields[1];
        switch (error)
        {
            case "init":
            {
                this.ReportResult(IabResult.ERROR_INITIALIZING_FAILED);
                return;
            }
            case "itemalreadyowned":
            {
                this.ReportResult(IabResult.ERROR_ITEM_ALREADY_OWNED);
                return;
            }
            case "paymentdisabled":
            {
                this.ReportResult(IabResult.ERROR_PAYMENT_DISABLED);
                return;
            }
            case "paymentnotavailable":
            {
                this.ReportResult(IabResult.ERROR_PAYMENT_NOT_AVAILABLE);
                return;
            }
            case "itemsalreadyreceived":
            {
                this.ReportResult(IabResult.ERROR_ITEMS_ALREADY_RECEIVED);
                return;
            }
            case "consume":
            {
                this.ReportResult(IabResult.ERROR_CONSUME);
                return;
            }
            case "products":
            {
                this.ReportResult(IabResult.ERROR_GET_PRODUCTS);
                return;
            }
        }

        this.ReportResult(IabResult.ERROR_GENERAL);
    }

    public override void HandleNotification(object ev, ref bool handled)
    {
        base.HandleNotification(ev, ref handled);

        if (ev is PurchaseEvent)
        {
            PurchaseEvent evt = ev as PurchaseEvent;
            this.OnPurchaseEvent(evt);
        }
        else if (ev is ProfileManager.ProfileChangedEvent)
        {
            var evt = ev as ProfileManager.ProfileChangedEvent;
            // On a profile change the current inventory is renamed to the new nickname rather than
            // reloaded.
            if (evt.Changed)
            {
                var profile = State.Get<ProfileManager>().CurrentProfile;
                this.CurrentInventory.RenameInventory(profile.Player.Nickname);
            }
        }
    }

    public override void UpdateOrdered()
    {
        base.UpdateOrdered();
    }

    protected bool ApplyPurchase(Purchase purchase, bool finished)
    {
        ProductEntry productResult;
        // AddPurchase returning false means the purchase was already recorded; the method then
        // exits without marking ownership or granting bundle contents.
        if (!this.Inventory.AddPurchase(purchase, true))
        {
            Logger.Info(LogCat.IN_APP_PURCHASE, "could not add " + purchase + " to invenotry because it already exists");
            return false;
        }

        productResult = this.productList.Find(x => x.ProductId.Equals(purchase.ProductId));
        // Only non-consumables set Owned, and only those go on to grant bundle contents; finished
        // decides whether consumable bundle items are included.
        if (!purchase.IsConsumable())
        {
            productResult.Owned = true;
            if (productResult.IsBundleProduct())
            {
                this.AddBundleContents(productResult, finished);
            }
        }

        return true;
    }

    public void RefreshPlugin()
    {
        this.BillingPlugin.Refresh();
    }

    protected bool CreatePurchaseFromParams(string productId, string JSON, string signature, out Purchase purchase)
    {
        ProductEntry product;

        // purchase is always assigned, even when false is returned, so callers must check the
        // result before using it.
        purchase = new Purchase(productId, JSON, signature);
        product = this.productList.Find(x => x.ProductId.Equals(productId));
        if (product == null)
        {
            Logger.Info(LogCat.IN_APP_PURCHASE, "CreatePurchaseFromParams: could not find currently bought product '" + purchase.ProductId + "' in ProductList");
            return false;
        }

        // Type comes from the catalog entry of the listed product, which makes the new purchase's
        // IsConsumable match its catalog type.
        purchase.Type = product.GetCatalogProduct().Type;

        return true;
    }

    protected bool CreatePurchaseFromArgs(string[] fields, out Purchase purchase)
    {
        // fields[0] is not read here; the purchase data starts at index 1.
        string productId = fields[1];
        string JSON = fields[2];
        string signature = fields[3];

        return this.CreatePurchaseFromParams(productId, JSON, signature, out purchase);
    }

    public virtual void ResetInventory()
    {
        if (this.Inventory != null)
        {
            this.Inventory.Clear2();
        }

        // Saving an empty string clears the stored inventory in the profile, even when no
        // in-memory inventory existed to clear.
        this.SaveInventory(string.Empty);
    }

    protected void ReportResult(IabResult result)
    {
        FireEvent(new ResultMessage()
        {
            Result = result
        }, true);
    }

    public void ResumePlugin()
    {
        this.BillingPlugin.Resume();
    }

    public virtual void Initialize()
    {
        // The inventory is loaded before the plugin starts, so any callback the plugin raises has
        // an inventory to write into.
        this.CheckPluginInitialization();
        this.BillingPlugin.Initialize(this);
        this.GrantPendingPurchases();
    }

    public virtual void ConsumeProduct(string product)
    {
        this.BillingPlugin.Consume(product);
    }

    public void LoadInventory()
    {
        this.CurrentInventory = InAppInventory.Load(this, State.Get<ProfileManager>().CurrentProfile);
        Logger.Info(LogCat.IN_APP_PURCHASE, "reloading inventory for player: " + State.Get<ProfileManager>().CurrentProfile.Player.Nickname);
    }

    public virtual void OnInitializeResponse(string[] fields)
    {
    }

    public void SetPluginKey(string key)
    {
        this.BillingPlugin.SetKey(key);
    }

    protected virtual List<ProductEntry> ParseProductList(string[] fields)
    {
        var products = new List<ProductEntry>();
        // Index 0 is skipped; each later field is base64 of UTF-8 JSON, and empty fields are
        // ignored.
        for (int i = 1; i < fields.Length; i++)
        {
            string s = fields[i];
            if (string.IsNullOrEmpty(s))
            {
                continue;
            }

            string json = Encoding.UTF8.GetString(Convert.FromBase64String(s));
            var productResult = CreateProduct(json);
            if (productResult != null)
            {
                products.Add(productResult);
            }
        }
        return products;
    }

    /// <summary>
    /// Redeems every purchase the inventory reports as redeemable; an empty result does nothing.
    /// </summary>
    public void GrantPendingPurchases()
    {
        List<Purchase> pending = this.Inventory.FindRedeemablePurchases();
        foreach (Purchase purchase in pending)
        {
            this.Inventory.RedeemPurchase(purchase);
        }
    }

    public void ResetPlugin()
    {
        this.BillingPlugin.Reset();
    }

    public virtual void SendPluginMessage(string name, string value)
    {
        this.BillingPlugin.Send(name, value);
    }

    public void SaveInventory(string inventory)
    {
        if (this.CurrentInventory == null)
        {
            return;
        }

        // The inventory string is stored in the profile that matches the inventory's nickname,
        // which may differ from the current profile, and then all profiles are saved.
        XmlProfile profile = State.Get<ProfileManager>().GetXMLProfileByNickName(this.CurrentInventory.GetNickname());
        if (profile != null)
        {
            profile.Inventory = inventory;
            State.Get<ProfileManager>().Save();
        }
        else
        {
            Logger.Info(LogCat.IN_APP_PURCHASE, "IabManager: can't save inventory, because no profile with nickname " + this.CurrentInventory.GetNickname() + " was found");
        }
    }

    public void ClosePlugin()
    {
        this.BillingPlugin.Close();
    }

    /// <summary>
    /// Splits on ';' unless the previous character is a backslash, then turns "\;" back into ";".
    /// For example "a;b\;c;d" gives "a", "b;c" and "d". A trailing ';' adds no empty element, while
    /// a leading one adds an empty first element.
    /// </summary>
    protected List<string> SplitEscaped(string strIn)
    {
        var strOut = new List<string>();
        int lastReadPos = 0;
        for (int i = 0; i < strIn.Length; i++)
        {
            char c = strIn[i];
            bool escapedChar = false;
            if (i > 0)
            {
                escapedChar = strIn[i - 1].Equals('\\');
            }

            if ((c == ';') && (!escapedChar))
            {
                string part = strIn.Substring(lastReadPos, i - lastReadPos);
                part = part.Replace("\\;", ";");
                strOut.Add(part);
                lastReadPos = i + 1;
            }
        }

        // Collects the text after the last separator; an empty input returns an empty list.
        if (lastReadPos < strIn.Length)
        {
            string part = strIn.Substring(lastReadPos, strIn.Length - lastReadPos);
            part = part.Replace("\\;", ";");
            strOut.Add(part);
        }

        return strOut;
    }

    private void AddBundleContents(ProductEntry bundle, bool finished, bool shouldSaveInventory = true)
    {
        List<XmlProductRef> products = AppConfigStore.GetSection<XmlInAppBilling>().GetProductRefsForProductBundle(bundle.ProductId);
        if (products.Count > 0)
        {
            foreach (XmlProductRef product in products)
            {
                // A product from the bundle is transferred only when the inventory holds none of
                // it, so running this again for an owned bundle adds no duplicates.
                if (this.Inventory.GetItems().Get(product.Product.Id) == 0)
                {
                    Logger.Info(LogCat.IN_APP_PURCHASE, "adding product from bundle: " + product.Product.Id);
                    this.Inventory.TransferItem(bundle.ProductId, 0, product.Product.Id, product.Quantity, false);
                }

                var productResult = this.productList.Find(x => x.ProductId.Equals(x.ProductId));
                if (productResult != null)
                {
                    productResult.Owned = true;
                }
            }
        }

        List<XmlItemRef> itemRefs = AppConfigStore.GetSection<XmlInAppBilling>().GetItemRefsForProductBundle(bundle.ProductId);
        if (itemRefs.Count > 0)
        {
            foreach (XmlItemRef itemRef in itemRefs)
            {
                // Consumables are added only on a finished purchase; non-consumables are added
                // only when none are held. For example a consumable with finished false is
                // skipped.
                bool willAdd = (itemRef.Item.Type == XmlInAppArticle.InAppType.CONSUMABLE && finished) ||
                    (itemRef.Item.Type != XmlInAppArticle.InAppType.CONSUMABLE && this.Inventory.GetItems().Get(itemRef.Item.Id) == 0);

                if (willAdd)
                {
                    Logger.Info(LogCat.IN_APP_PURCHASE, "adding item from bundle: " + itemRef.Item.Id + " quantity: " + itemRef.Quantity);
                    this.Inventory.TransferItem(bundle.ProductId, 0, itemRef.Item.Id, itemRef.Quantity, false);
                }
            }

            // Saving happens only when the bundle has item refs and the caller did not turn saving
            // off.
            if (shouldSaveInventory)
            {
                this.Inventory.Save();
            }
        }
    }

    private void MarkBundlesDelayedRedeem()
    {
        // Calls AddBundleContents for each owned bundle with finished false and saving off, then
        // saves once at the end.
        var bundles = this.productList.FindAll(x => x.IsBundleProduct() && x.Owned);
        foreach (var bundle in bundles)
        {
            this.AddBundleContents(bundle, false, false);
        }

        this.Inventory.Save();
    }

    private List<Purchase> GetInventory(string[] fields)
    {
        var inventory = new List<Purchase>();
        if (fields != null)
        {
            // Reads fields in triples from index 1 and ignores an incomplete trailing group: with
            // 8 fields, triples start at indices 1 and 4, and field 7 is ignored. A null array
            // yields an empty list.
            for (int i = 1; i + 2 < fields.Length; i += 3)
            {
                string productId = fields[i];
                string json = fields[i + 1];
                string signature = fields[i + 2];
                Purchase purchase;

                if (this.CreatePurchaseFromParams(productId, json, signature, out purchase))
                {
                    inventory.Add(purchase);
                }
            }
        }
        return inventory;
    }

    private List<Purchase> GetRestored(string[] fields)
    {
        var result = new List<Purchase>();
        for (int i = 1; i < fields.Length; i++)
        {
            string s = fields[i];
            // Each field decodes from base64 UTF-8 to "sku;json;sign"; it is split on every ';',
            // so any entry that does not yield exactly three parts is skipped.
            string propertyValueJson = Encoding.UTF8.GetString(Convert.FromBase64String(s));
            var keyval = propertyValueJson.Split(';');
            if (keyval.Length == 3)
            {
                string sku = keyval[0];
                string json = keyval[1];
                string sign = keyval[2];
                Purchase purchase;
                if (this.CreatePurchaseFromParams(sku, json, sign, out purchase))
                {
                    Logger.Info(LogCat.IN_APP_PURCHASE, "purchase successfully created");

                    result.Add(purchase);
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Only loads the inventory, and only when none is loaded yet.
    /// </summary>
    private void CheckPluginInitialization()
    {
        if (this.CurrentInventory == null)
        {
            LoadInventory();
        }
    }

    private void OnPurchaseEvent(PurchaseEvent ev)
    {
        StateNotificationPopup popup = State.Get<StateNotificationPopup>();
    }
}
