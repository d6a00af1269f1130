/*
 * Counts purchases of non-consumable in-app articles. Apply caches the billing articles whose type
 * is NON_CONSUMABLE. OnEvent handles each inventory update whose record aRe equals one of their
 * Ids, ignoring case: it calls kB.a with ke and 1, then K when h() is true. Apply must run first,
 * since OnEvent searches the cached list.
 */
using System;
using System.Collections.Generic;
using Object=UnityEngine.Object;

public class AchievementTriAllGoodThings : AchievementTri {

    private List<XmlInAppArticle>    m_Packages;

    public AchievementTriAllGoodThings() { }

    public override void Apply( XmlAppTriggeredAchievement def) {
        base.Apply( def );

        m_Packages   = BuildConfiguration.AppConfigStore.GetSection<XmlInAppBilling>().GetArticles().FindAll(IsNonConsumable);
    }

    public override bool OnEvent( object userdata) {
        var available =  base.OnEvent( userdata );
        if (!available) return false;

        // check if very recently, a package bought item triggered achievement
        if (userdata is IabManager.InventoryUpdate) {
            var   purchase =  userdata as IabManager.InventoryUpdate;
            var   article  =  m_Packages.Find( l => l.Id.Equals(purchase.Record.aRe,StringComparison.CurrentCultureIgnoreCase));
            bool  isAward  =  article!=null;
            if (isAward) {
                kB.a(ke, 1);

                // optimization
                if (h()) {
                    K();
                }
            }
        }

        // Accepted events return true even when no article matched.
        return true;
    }

    private static bool IsNonConsumable( XmlInAppArticle inapp) {
        return inapp.Type == XmlInAppArticle.InAppType.NON_CONSUMABLE;
    }
}
