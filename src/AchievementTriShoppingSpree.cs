/*
 * Counts once the player owns every plain article. Apply caches the billing articles of type
 * NORMAL that are not bundles. OnEvent reacts to an inventory update whose record aRe matches one
 * of their Ids, ignoring case. CheckBundlesOwned then calls kB.a with ke and 1, and K if h() is
 * true, only when the IabManager inventory exists and holds each cached Id.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Object=UnityEngine.Object;

public class AchievementTriShoppingSpree : AchievementTri {

    private List<XmlInAppArticle>    m_Bundles;

    public AchievementTriShoppingSpree() {
    }

    public override bool OnEvent( object userdata) {
        var available =  base.OnEvent( userdata );
        if (!available) return false;

        // check if very recently, a some bundle was bought triggered achievement
        if (userdata is IabManager.InventoryUpdate) {
            var   purchase =  userdata as IabManager.InventoryUpdate;
            var   article  =  m_Bundles.Find( l => l.Id.Equals(purchase.Record.aRe,StringComparison.CurrentCultureIgnoreCase));
            bool  isAward  =  article!=null;
            if (isAward) CheckBundlesOwned();
        }

        return true;
    }

    public override void Apply( XmlAppTriggeredAchievement def) {
        base.Apply( def );

        m_Bundles   = BuildConfiguration.AppConfigStore.GetSection<XmlInAppBilling>().GetArticles().FindAll(IsPlainArticle);
    }

    private void CheckBundlesOwned() {
        var billing      = State.ar<IabManager>();
        var hasInventory = null!=billing.Inventory;
        // Without a loaded inventory nothing is counted; a later matching purchase event checks
        // again.
        if (!hasInventory) return;

        var missesBundle = m_Bundles.Any( l=>!State.ar<IabManager>().Inventory.a(l.Id) );
        if (missesBundle) return;

        kB.a( ke, 1);

        // optimization
        if (h()) {
            K();
        }
    }

    private static bool IsPlainArticle( XmlInAppArticle inapp) {
        var normal =  inapp.Type==XmlInAppArticle.InAppType.NORMAL;
        var unpack =  !inapp.IsBundle();
        var purchase       =  normal && unpack;
        return    purchase;
    }
}
