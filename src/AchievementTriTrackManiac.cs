/*
 * Counts once the player owns every purchasable track of the current edition. Apply caches the
 * edition's tracks, the billing items and the edition cast to XmlGameEdition. OnEvent reacts only
 * when the purchased record aRe matches, ignoring case, both a billing item Id and a track Name.
 * CheckTracksOwned then walks the edition's track settings, skips those whose track has a
 * UnityTrack, and counts only if the inventory holds every remaining name.
 */
using System;
using System.Collections.Generic;
using Object=UnityEngine.Object;

public class AchievementTriTrackManiac : AchievementTri {

    private List<XmlInAppItem>    m_Items;
    private List<XmlAppTrack>     m_Tracks;
    private XmlGameEdition        m_GameEdition;

    public AchievementTriTrackManiac() {
    }

    public override void Apply( XmlAppTriggeredAchievement def) {
        base.Apply( def );

        m_Tracks    = State.ar<GameArgumentsBase>().Edition.GetTracks();
        m_Items      = BuildConfiguration.AppConfigStore.GetSection<XmlInAppBilling>().GetItems();
        // The cast throws InvalidCastException if the edition is of another type.
        m_GameEdition= (XmlGameEdition)State.ar<GameArgumentsBase>().Edition;
    }

    public override bool OnEvent( object userdata) {
        var available =  base.OnEvent( userdata );
        if (!available) return false;

        // check if very recently, a some track bought triggered achievement
        if (userdata is IabManager.InventoryUpdate) {
            var   purchase =  userdata as IabManager.InventoryUpdate;
            var   article  =  m_Items.Find( l => l.Id.Equals(purchase.Record.aRe,StringComparison.CurrentCultureIgnoreCase));
            var   track    =  m_Tracks.Find( l => l.Name.Equals(purchase.Record.aRe,StringComparison.CurrentCultureIgnoreCase));
            bool  isAward  =  article!=null && track!=null;
            if (isAward) CheckTracksOwned();
        }

        return true;
    }

    public void CheckTracksOwned() {
        var billing      = State.ar<IabManager>();
        var hasInventory = null!=billing.Inventory;
        if (!hasInventory) return;

        // check if the player bought all tracks

foreach( var trackSetting in m_GameEdition.TrackSpecifics.TrackSettings) {
    var trackName = trackSetting.Name;
    
    // skip in-build tracks
    var trackFile = m_Tracks.Find(l=>l.Name.Equals(trackName,StringComparison.CurrentCultureIgnoreCase));
    // A setting with no matching track file is not skipped, so its name must be in the inventory.
    if (trackFile!=null && !string.IsNullOrEmpty(trackFile.UnityTrack)) continue;
    
    // check
    if (!State.ar<IabManager>().Inventory.a(trackName)) {
        // The first missing track ends the check without counting.
        Client.Logger.A( LogCat.ACHIEVEMENTS, trackName+" not yet in inventory");
        return;
    }
}
        kB.a( ke, 1);

        // optimization
        if (h()) {
            K();
        }
    }
} 
