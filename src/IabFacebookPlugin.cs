/*
 * Connects in-app billing to Facebook payments. Once UpdateOrdered sees the FbPluginManager report
 * Initialized, FetchProductDetails sends one FB.API request for each configured Facebook object
 * id. ParseMetaGetData turns each reply, through parseObject, into a product line, Base64-encodes
 * it and appends it to allInApp. When the count of parsed products reaches nProducts, the joined
 * list goes to Callback as "getProducts;...". Purchase builds a product page URL from the app's
 * FbUrl and passes it to FB.B.A with FBPurchaseForURLCallback, which reports
 * "purchase;id;paymentId;time" or "error;". HandleCommand answers plugin requests with fixed
 * replies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Client;
using BuildConfiguration;
using Magic.Game.Common.Profile;
using UnityEngine;
using Facebook.MiniJSON;
using Logger = Client.Logger;

internal class IabFacebookPlugin : IabPlugin
{
    private FbPluginManager fbPluginManager;
    private String consumableProductId;

    /// <summary>
    /// Holds the Base64 product entries, separated by ';'. It is reset at the start of each fetch.
    /// ParseMetaGetData sets it to "getProducts;" on a failed reply, and FetchProductDetails checks
    /// for that value as an error marker.
    /// </summary>
    private string allInApp = string.Empty;
    /// <summary>
    /// Incremented by BuildFbObjectIds for each product with a non-empty FbObjectId.
    /// ParseMetaGetData sends the product list once nInAppProcessed reaches this value.
    /// </summary>
    private int nProducts = 0;
    /// <summary>
    /// Incremented by parseObject for each reply it parses successfully, and compared against
    /// nProducts.
    /// </summary>
    private int nInAppProcessed = 0;

    /// <summary>
    /// Product id of the purchase in progress. Purchase sets it, and FBPurchaseForURLCallback
    /// clears it after reporting.
    /// </summary>
    private String aPurchaseProductId = string.Empty;

    /// <summary>
    /// Set true by UpdateOrdered once the plugin manager is initialized, and reset by Attach.
    /// FetchProductDetails does nothing while it is false.
    /// </summary>
    private bool gotManager = false;

    List<XmlInAppProduct> mXMLInAppProducts;

    protected override string BuildFbObjectIds()
    {
        // The loaded product list is kept in mXMLInAppProducts. Products with an empty FbObjectId
        // are skipped and not counted. Example: ids "a", "", "b" give "a;b" and add 2 to
        // nProducts.
        mXMLInAppProducts = AppConfigStore.GetSection<XmlInAppBilling>().GetProducts();
        String result = String.Empty;
        foreach( XmlInAppProduct XMLInAppProduct in mXMLInAppProducts )
        {
            if( XMLInAppProduct.FbObjectId.Length > 0 )
            {
                nProducts++;
                // The separator goes before every id except the first, so the result has no
                // leading or trailing ';'.
                if( result.Length > 0 )
                {
                    result += ";";
                }
                result += XMLInAppProduct.FbObjectId;
            }
        }

        return result;
    }

    /// <summary>
    /// Every case sets aResponse to a fixed reply and returns null. Unknown requests go to
    /// base.HandleCommand, which receives no args.
    /// </summary>
    protected override string HandleCommand( string aRequest, out string aResponse, params string[] args )
    {
        // rand supplies the order id for purchases and the trailing number for consumePurchases.
        var rand = new System.Random();
        switch( aRequest )
        {
            case "loadInventory": {
                aResponse = "loadInventory;";
                return null;
            }
            case "deleteInventory": {
                aResponse = "deleteInventory";
                return null;
            }
            case "saveInventory": {
                aResponse = "saveInventory";
                return null;
            }
            case METHOD_INIT:
            // METHOD_INIT and METHOD_GETPRODUCTS share one reply. Each product line has the form
            // "id;price text;price;title;description;0" and is UTF-8 Base64-encoded. The encoded
            // lines are joined with ';', which works as a separator because Base64 output never
            // contains ';'.
            case METHOD_GETPRODUCTS: {

                //fb:credits_1;consumable;€ 0,89;0.89;Coins, coins, coins;10.000 coins;
                String credit_1 = "credits_1;€ 0,89;0.89;Coins, coins, coins;10.000 coins;0";
                String encoded_credit_1 = Convert.ToBase64String( Encoding.UTF8.GetBytes( credit_1 ) );
            
                //fb:credits_2;consumable;€ 1,79;1.79;Stack of coins;25.000 coins;
                String credit_2 = "credits_2;€ 1,79;1.79;Stack of coins;25.000 coins;0";
                String encoded_credit_2 = Convert.ToBase64String( Encoding.UTF8.GetBytes( credit_2 ) );
            
                //fb:credits_3;consumable;€ 2,49;2.49;Pile of coins;40.000 coins;
                String credit_3 = "credits_3;€ 2,49;2.49;Pile of coins;40.000 coins;0";
                String encoded_credit_3 = Convert.ToBase64String( Encoding.UTF8.GetBytes( credit_3 ) );
            
                //fb:credits_4;consumable;€ 3,49;3.49;Bucket of coins;60.000 coins;
                String credit_4 = "credits_4;€ 3,49;3.49;Bucket of coins;60.000 coins;0";
                String encoded_credit_4 = Convert.ToBase64String( Encoding.UTF8.GetBytes( credit_4 ) );
            
                //fb:credits_5;consumable;€ 5,49;5.49;Chest of coins;100.000 coins;
                String credit_5 = "credits_5;€ 5,49;5.49;Chest of coins;100.000 coins;0";
                String encoded_credit_5 = Convert.ToBase64String( Encoding.UTF8.GetBytes( credit_5 ) );
            
                //fb:megapack;unmanaged;€ 5,49;5.49;Mega Pack; Indestructible Titanium Skis and all bonus tracks;
                String megapack = "megapack;€ 5,49;5.49;Mega Pack; Indestructible Titanium Skis and all bonus tracks;0";
                String encoded_megapack = Convert.ToBase64String( Encoding.UTF8.GetBytes( megapack ) );
            
                //fb:levelpack;unmanaged;€ 6,29;6.29;Level Pack; All 12 levels instantly unlocked;
                String levelpack = "levelpack;€ 6,29;6.29;Level Pack; All 12 levels instantly unlocked;0";
                String encoded_levelpack = Convert.ToBase64String( Encoding.UTF8.GetBytes( levelpack ) );
            
                //fb:bikepack;unmanaged;€ 6,29;6.29;Bike Pack; Contains all available bikes;
                String bikepack = "bikepack;€ 6,29;6.29;Bike Pack; Contains all available bikes;0";
                String encoded_bikepack = Convert.ToBase64String( Encoding.UTF8.GetBytes( bikepack ) );

                //fb:armorpack;unmanaged;€ 6,29;6.29;Armor Pack; Instant full upgrade of the body armor;
                String armorpack = "armorpack;€ 6,29;6.29;Armor Pack; Instant full upgrade of the body armor;0";
                String encoded_armorpack = Convert.ToBase64String( Encoding.UTF8.GetBytes( armorpack ) );

                // Order of the list: the four packs first, then the credits from largest to
                // smallest.
                aResponse = "getProducts;"
                            + encoded_megapack + ";"
                            + encoded_armorpack + ";"
                            + encoded_levelpack + ";"
                            + encoded_bikepack + ";"
                            + encoded_credit_5 + ";"
                            + encoded_credit_4 + ";"
                            + encoded_credit_3 + ";"
                            + encoded_credit_2 + ";"
                            + encoded_credit_1;
                return null;
            }
            case "openPurchases": {
                aResponse = "openPurchases";
                return null;
            }
            case METHOD_PURCHASE: {
                // Random.Next excludes its upper bound, so the order id is a number from 0 to
                // 9999998 rendered as a string.
                string lOrderId = string.Empty + rand.Next( 0, 9999999 );

                // The JSON purchase record carries consumableProductId, which Purchase sets. If it
                // is still null, string concatenation inserts nothing in its place.
                string lInAppData = "{\"orderId\":\"" + lOrderId + "\","
                                    + "\"packageName\":\"com.bratenor.sc\","
                                    + "\"productId\":\"" + consumableProductId + "\","
                                    + "\"purchaseTime\":1363175396000,"
                                    + "\"purchaseState\":0,"
                                    + "\"developerPayload\":\"47e3b6d02ff773ac\","
                                    + "\"purchaseToken\":\"\"}";

                // The record is Base64-encoded and placed after "purchase;", with a trailing ';'.
                string encodedInAppData = Convert.ToBase64String( Encoding.UTF8.GetBytes( lInAppData ) );
                aResponse = "purchase;" + encodedInAppData + ";";
                return null;
            }
            case METHOD_CONSUME_PURCHASES: {
                // Produces "consumePurchases;test.consumable;<random number>".
                aResponse = "consumePurchases;" + "test.consumable"
                                       + ";" + rand.Next( 0, 9999999 );
                return null;
            }
            case METHOD_TERMINATE: {
                aResponse = METHOD_TERMINATE;
                return null;
            }
            default:
                return base.HandleCommand( aRequest, out aResponse );
        }
    }

    /// <summary>
    /// Replies to the object requests arrive asynchronously through ParseMetaGetData, which sends
    /// the final list.
    /// </summary>
    public override void FetchProductDetails()
    {
        // Does nothing until UpdateOrdered has seen an initialized manager.
        if( !gotManager )
        {
            return;
        }

        // Cleared so entries from an earlier fetch are not mixed into this one.
        allInApp = string.Empty;

        //load products in fb
        string lMetaData = BuildFbObjectIds();
        // Splitting an empty id list yields one empty string, so retreiveObjectById is still
        // called once, with "".
        string[] lMetaDataArray = lMetaData.Split( new char[] { ';' } );
        foreach( string objectId in lMetaDataArray )
        {
            retreiveObjectById( objectId );
        }

        // ParseMetaGetData writes "getProducts;" into allInApp on failure. This check sees any
        // failure that was handled before the loop above finished.
        if( allInApp.Contains( "getProducts;" ) )
        {
            Callback( "error" ); //error in getting one of the products
            Logger.G( "error in reteriveing one of the products" );
            return;
        }
    }

    /// <summary>
    /// Stores the listener in BfF and gets the FbPluginManager through State.ar. Clearing
    /// gotManager means the next UpdateOrdered that finds the manager Initialized starts a fresh
    /// product fetch.
    /// </summary>
    public override void Attach( Testing.IBillingListener aListener )
    {
        BfF = aListener;
        fbPluginManager = State.ar<FbPluginManager>();
        gotManager = false;
    }

    public override void Purchase( string aId )
    {
        if( !gotManager )
        {
            // Reports "error;" to Callback when the manager is not ready yet.
            Callback( "error;" );
        }

        // The id is kept twice: consumableProductId feeds HandleCommand's purchase reply, and
        // aPurchaseProductId feeds FBPurchaseForURLCallback.
        consumableProductId = aId;
        aPurchaseProductId = aId;
        //find the product in our configuration

        String productNamespace = State.ar<ApplicationArguments>().Package.ProductIdentifier;

        // Uses the first configured app whose Id equals the package's ProductIdentifier. If none
        // matches, no Facebook purchase is started.
        XmlIabApp lIabApp = AppConfigStore.GetSection<XmlInAppBilling>()
                                   .Apps.Where( obj => obj.Id == productNamespace ).FirstOrDefault();
        if( lIabApp != null )
        {
            // Guarantees exactly one '/' before the id. Example: FbUrl "shop" and id "coins" give
            // "shop/coins.html", and FbUrl "shop/" gives the same.
            String url = lIabApp.FbUrl.EndsWith( "/" ) ? lIabApp.FbUrl : lIabApp.FbUrl + "/";
            url = url + aId + ".html";

            Logger.A( LogCat.PLUGINS, "purchasing fb product: " + url );

            //make purchase with fb
            FBPurchase( url );
        }

        // base.Purchase runs in every case, after any Facebook request has been issued.
        base.Purchase( aId );
    }

    /// <summary>
    /// Called repeatedly, with base first. It returns early when there is no manager or once the
    /// manager is ready, so FetchProductDetails runs once per change from not ready to ready.
    /// </summary>
    public override void UpdateOrdered()
    {
        base.UpdateOrdered();

        if( fbPluginManager == null || gotManager )
        {
            return;
        }

        bool lHasManager = fbPluginManager.Initialized;

        if( lHasManager && !gotManager )
        {
            // gotManager must be set before FetchProductDetails, because that method returns early
            // while the flag is false.
            gotManager = lHasManager;
            FetchProductDetails();
        }

        gotManager = lHasManager;
    }

    /// <summary>
    /// Reads "payment_id" from a JSON purchase reply. Cast errors, a missing key or a null value
    /// are logged and give false with an empty result. Other exception types are not caught here.
    /// </summary>
    private bool parseInfo( string aResponse, out string result )
    {
        try
        {
            Dictionary<string, object> dict = (Dictionary<string, object>)Facebook.MiniJSON.Json.Deserialize( aResponse );
            result = dict["payment_id"].ToString();
            return true;
        }
        catch( System.InvalidCastException e )
        {
            Logger.A( LogCat.PLUGINS, "InvalidCastException" );
            Logger.A( LogCat.PLUGINS, e.Message );
        }
        catch( System.Collections.Generic.KeyNotFoundException e )
        {
            Logger.A( LogCat.PLUGINS, "KeyNotFoundException" );
            Logger.A( LogCat.PLUGINS, e.Message );
        }
        catch( System.NullReferenceException e )
        {
            Logger.A( LogCat.PLUGINS, "NullReferenceException" );
            Logger.A( LogCat.PLUGINS, e.Message );
        }

        result = string.Empty;
        return false;
    }

    /// <summary>
    /// Turns a product object reply into "productId;currency
    /// amount;amount*100;title;description;0". It requires data.price to be a list of dictionaries
    /// that each have amount and currency; with several entries, the last one wins. Example: amount
    /// "1.5", currency "USD" and a url ending "gem.html" give "gem;USD 1.5;150;...".
    /// </summary>
    private bool parseObject( string aResponse, out string result )
    {
        try
        {
            Dictionary<string, object> dict = (Dictionary<string, object>)Facebook.MiniJSON.Json.Deserialize( aResponse );

            List<object> priceData = (List<object>)((Dictionary<string, object>)dict["data"])["price"];

            string amounts = string.Empty;
            string currency = string.Empty;

            // An empty price list leaves amounts empty, and float.Parse then throws a
            // FormatException, which the catch clauses below do not handle.
            foreach( object dataItem in priceData )
            {
                Dictionary<string, object> priceDict = (Dictionary<string, object>)dataItem;
                amounts = priceDict["amount"].ToString();
                currency = priceDict["currency"].ToString();
            }

            string url = (string)dict["url"];
            // Taking the url's file name without its extension recovers the "<id>" part of the
            // "<id>.html" pages that Purchase builds.
            string productId = System.IO.Path.GetFileNameWithoutExtension( url );
            int priceMicro = (int)( float.Parse( amounts ) * 100 );
            StringBuilder info = new StringBuilder();
            info.Append( productId );
            info.Append( ";" + currency + " " + amounts );
            info.Append( ";" + priceMicro );
            info.Append( ";" + (string)dict["title"] );
            info.Append( ";" + (string)dict["description"] );
            info.Append( ";" + "0" );
            result = info.ToString();
            // Counts this product toward nProducts.
            nInAppProcessed++;
            return true;
        }
        catch( System.InvalidCastException e )
        {
            Logger.A( LogCat.PLUGINS, "InvalidCastException" );
            Logger.A( LogCat.PLUGINS, e.Message );
        }
        catch( System.Collections.Generic.KeyNotFoundException e )
        {
            Logger.A( LogCat.PLUGINS, "KeyNotFoundException" );
            Logger.A( LogCat.PLUGINS, e.Message );
        }
        catch( System.NullReferenceException e )
        {
            Logger.A( LogCat.PLUGINS, "NullReferenceException" );
            Logger.A( LogCat.PLUGINS, e.Message );
        }

        result = string.Empty;
        return false;
    }

    private void FBError( string aResponse )
    {
        // Reports a plain "error", without the trailing ';' that the other error replies carry.
        Logger.a( LogCat.PLUGINS, "Error: " + aResponse, null );
        Callback( "error" );
    }

    /// <summary>
    /// Callback for each object request. A successful parse appends one Base64 entry, and the full
    /// list is sent once nInAppProcessed reaches nProducts. An error or a failed parse replaces
    /// allInApp with "getProducts;" and reports "error;".
    /// </summary>
    private void ParseMetaGetData( FBResult aFBResult )
    {
        var obj = default( string );
        if( string.IsNullOrEmpty( aFBResult.Error ) && parseObject( aFBResult.Text, out obj ) )
        {
            if( allInApp.Length > 0 )
            {
                allInApp += ";";
            }
            Logger.A( LogCat.PLUGINS, "retreiving products from fb: " + obj );
            allInApp += Convert.ToBase64String( Encoding.UTF8.GetBytes( (string)obj ) );

            if( nInAppProcessed >= nProducts )
            {
                string result = "getProducts;" + allInApp;
                Callback( result );
            }
        }
        else
        {
            allInApp = "getProducts;";
            Callback( "error;" );
        }
    }

    private void retreiveObjectById( String aFBObjectId )
    {
        // The object id itself is the Graph path. It is requested with GET and no parameters.
        FB.API( string.Empty + aFBObjectId + string.Empty, Facebook.HttpMethod.GET, ParseMetaGetData, (Dictionary<string, string>)null );
    }

    private void FBPurchaseForURLCallback( FBResult aFBResult )
    {
        var obj = default( string );
        // On success the reply is "purchase;<product id>;<payment id>;<milliseconds since the Unix
        // epoch, UTC>".
        if( string.IsNullOrEmpty( aFBResult.Error ) && parseInfo( aFBResult.Text, out obj ) )
        {
            long milliseconds = (long)(DateTime.UtcNow.Subtract(
                 new DateTime( 1970, 1, 1 ) ).TotalMilliseconds );

            string result = "purchase;" + aPurchaseProductId + ";"
                            + obj + ";" + milliseconds;

            Callback( result );
        }
        else
        {
            Callback( "error;" );
        }

        // Cleared on both success and failure, so each reply belongs to one purchase.
        aPurchaseProductId = string.Empty;
    }

    private void FBPurchase( String productURL )
    {
        // A null URL is reported as "error;" immediately.
        if( productURL == null )
        {
            Callback( "error;" );
            return;
        }

        Facebook.FacebookDelegate callback = FBPurchaseForURLCallback;
        // Passes the product URL, "purchaseitem" and 1 to FB.B.A, together with
        // FBPurchaseForURLCallback as the reply handler.
        FB.B.A( productURL, "purchaseitem", 1, null, null, null, null, null, callback );
    }
}
