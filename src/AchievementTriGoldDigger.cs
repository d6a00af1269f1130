/*
 * Counts gold bought through in-app purchases. An inventory update counts only when its record aRe
 * is "c", its aRE is positive, and its aRf either is a bonus item for EconomyManager or starts
 * with "levelup". The amount aRE itself then goes to kB.a under ke, and K runs if h() is true.
 */
using System;
using Object=UnityEngine.Object;

public class AchievementTriGoldDigger : AchievementTri {
   
    public AchievementTriGoldDigger() { 
    }

    public override void Apply( XmlAppTriggeredAchievement def) {
        base.Apply( def );

        var shop  = BuildConfiguration.AppConfigStore.GetSection<XmlShop>();
    }

    public override bool OnEvent( object userdata) {
        var available =  base.OnEvent( userdata );
        if (!available) return false;

        // check if very recently, a gold package bought item triggered achievement
        if (userdata is IabManager.InventoryUpdate) {
            var purchase      =  userdata as IabManager.InventoryUpdate;
            var economy       =  State.ar<EconomyManager>();
            var isBonusItem   =  economy.IsBonusItem( purchase.Record.aRf );
            var wasLevelUp    =  purchase.Record.aRf.StartsWith("levelup");
            var goldPackage   =  isBonusItem || wasLevelUp;

            if (purchase.Record.aRe=="c" && purchase.Record.aRE>0 && goldPackage) {
                kB.a(ke, purchase.Record.aRE);

                // optimization
                if (h()) {
                    K();
                }
            }
        }

        // Accepted events return true whether or not they counted.
        return true;
    }

}
