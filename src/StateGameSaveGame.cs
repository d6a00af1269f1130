/*
 * Before a save, it pushes the current profile's unsaved parts to the server. SyncProfileToServer
 * queues one request for each part flagged as unsaved (appearance, controls, track list, progress
 * with local changes, and player location) on the shared StateNetworkTransfer and starts it as a
 * child state. OnChildStateFinished runs when that transfer ends; if it had no error, it marks the
 * sent parts as saved, using the property name in each request's first argument. SaveAndClose runs
 * whether or not a sync was needed and whether or not the sync succeeded.
 */
using System;
using System.Collections.Generic;

using BuildConfiguration;
using Client;
using Data.Models;

using Magic.Game.Common.Profile;

public class StateGameSaveGame : StateSaveGame
{
    public StateGameSaveGame()
    {
    }


    public void SyncProfileToServer()
    {
        XmlProfile profile = State.Get<ProfileManager>().CurrentProfile;

		// A default profile is never synced; it goes straight to SaveAndClose.
		if (!profile.IsDefaultProfile)
		{
			StateNetworkTransfer stNetwork = State.Get<StateNetworkTransfer>();
			bool needToSync = false;


			// Settings' flag is a nullable bool here, so only an explicit false queues a sync;
			// null does not.
			if (profile.Settings.OnlineSaved == false)
			{
				stNetwork.AddCommand(new PropertySyncRequest(Property.APPEARANCE, profile.Settings.ToString()));
				needToSync = true;
			}
			if (profile.Controls.OnlineSaved == false)
			{
				stNetwork.AddCommand(new PropertySyncRequest(Property.CONTROLS, profile.Controls.ToString()));
				needToSync = true;
			}
			if (!profile.TrackList.OnlineSaved)
			{
				stNetwork.AddCommand(new PropertySyncRequest(Property.TRACKLIST, profile.TrackList.ToString()));
				needToSync = true;
			}
			if (profile.Progress.HasLocalChanges())
			{
				stNetwork.AddCommand(new PropertySyncRequest(Property.PROGRESS, profile.Progress.ToServerString()));
				needToSync = true;
			}
			if (!profile.Player.OnlineSaved)
			{
				stNetwork.AddCommand(new LocationSyncRequest(profile.Player.Location));
				needToSync = true;
			}


			if (needToSync)
			{
                Logger.Log(LogCat.MENU, "Sync with server");

				stNetwork.SilentError = true;	// don't let it give up because of one property

				// Returns without saving; SaveAndClose then runs from OnChildStateFinished once
				// the transfer finishes.
				AddStateOnEntry(stNetwork);
				return;
			}
		}

		SaveAndClose();
    }


    public override void OnChildStateFinished(ControlNode node)
    {
        base.OnChildStateFinished(node);

        StateNetworkTransfer stNetwork = node as StateNetworkTransfer;
        // Nothing is marked as saved after a failed transfer, so the same parts are sent again on
        // the next sync.
        if (stNetwork != null && !stNetwork.HadError)
        {
            LocationSyncRequest locationRequest = stNetwork.FindCommand<LocationSyncRequest>();
            if (locationRequest != null)
            {
                XmlProfile profile = State.Get<ProfileManager>().CurrentProfile;
                if (!stNetwork.HadError)
                {
                    profile.Player.OnlineSaved = true;
                }
            }

            List<PropertySyncRequest> propertyRequests = stNetwork.ListCommands<PropertySyncRequest>();
            if (propertyRequests.Count > 0)
            {
                foreach (PropertySyncRequest request in propertyRequests)
                {
                    XmlProfile profile = State.Get<ProfileManager>().CurrentProfile;
                    List<string> arguments = request.GetArguments();

                    // Property names are compared ignoring case, because each request carries its
                    // property as its first argument string.
                    if (arguments.Count > 0 && arguments[0].Equals(Property.APPEARANCE.ToString(), StringComparison.CurrentCultureIgnoreCase))
                    {
                        profile.Settings.OnlineSaved = true;
                    }
                    else if (arguments.Count > 0 && arguments[0].Equals(Property.CONTROLS.ToString(), StringComparison.CurrentCultureIgnoreCase))
                    {
                        profile.Controls.OnlineSaved = true;
                    }
                    else if (arguments.Count > 0 && arguments[0].Equals(Property.TRACKLIST.ToString(), StringComparison.CurrentCultureIgnoreCase))
                    {
                        profile.TrackList.OnlineSaved = true;
                    }
                    else if (arguments.Count > 0 && arguments[0].Equals(Property.PROGRESS.ToString(), StringComparison.CurrentCultureIgnoreCase))
                    {
                        profile.Progress.OnSendSuccess();
                    }
                }
            }
        }

        SaveAndClose();
    }


}
