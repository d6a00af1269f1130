/*
 * Forwards attribution events to a plugin manager taken from State, but only after
 * InitializeTracking has stored it; before that, every tracking call logs an error and returns.
 * One-time events are sent only when the user config's TrackEventOnce accepts a key built from the
 * event name, and the config is saved before sending.
 */
using Api.Requests;
using Client;

public class HasOffers : State, IAttributionTracker
{
    private HasOffersPluginManager _plugin;

    public HasOffers()
    {
    }

    public void InitializeTracking(string advertiser, string key)
    {
        // The plugin must be assigned before TrackInstall runs, because TrackEventOnce rejects
        // calls while _plugin is null.
        this._plugin = State.Get<HasOffersPluginManager>();
        this.Add(_plugin);
        this._plugin.StartSession(advertiser, key);
        this.TrackInstall();
    }

    public void TrackInstall()
    {
        this.TrackEventOnce("Install");
    }

    public void TrackFirstDeposit(int amount = 0)
    {
        this.TrackEventOnce("FirstDeposit");
    }

    public void TrackEvent(string eventName)
    {
        if (this._plugin == null)
        {
            Logger.Error(LogCat.TRACKING, "HasOffers Plugin has not been initialized (maybe advertiserId/key not set for this package)", null);
            return;
        }

        this._plugin.TrackEvent(eventName);
    }

    public void TrackPurchase()
    {
        this.TrackEvent("Purchase");
    }

    public void TrackEventOnce(string eventName)
    {
        if (this._plugin == null)
        {
            Logger.Error(LogCat.TRACKING, "HasOffers: can't track event " + eventName + " because plugin has not been initialized", null);
            return;
        }

        // Example: "Install" becomes key "HasOffers-Install", so keys from this class stay apart
        // from other trackers' keys.
        string trackKey = "HasOffers-" + eventName;
        var userConfig = State.Get<UserConfigManager>().Config;
        if (userConfig.TrackEventOnce(trackKey))
        {
            State.Get<UserConfigManager>().Save();
            this.TrackEvent(eventName);
        }
    }
}
