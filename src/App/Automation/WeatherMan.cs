/*
 * Keeps a start-ordered list of the upcoming non-qualifier track entries from the user config and
 * answers questions about them: next track, countdown, ownership, purchase eligibility and weather
 * name. OnMessage rebuilds the list on calendar or server-time events. On a race calendar change
 * it compares old and new entries by Id. Entries whose matching in-app article is owned and whose
 * weather id differs are queued. ProcessNextChange shows one queued change per call, so it has to
 * be called again for each further change. Articles are found among EconomyManager's available
 * weathermen by a "track" parameter equal to the track name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Magic.Game.Common.User;
using BuildConfiguration;

namespace App.Automation
{
    public class WeatherMan
    {
		/// <summary>
		/// Key of the in-app item parameter whose value FindArticle compares with a track name.
		/// </summary>
		public const string TrackParameter = "track"; 
		/// <summary>
		/// Non-qualifier entries sorted by ascending StartDateUtc; GetNextTrack takes index 0 and
		/// GetPreviousTrack relies on this order.
		/// </summary>
		private List<XmlTrackActivatorEntry> tracks = new List<XmlTrackActivatorEntry>();
        /// <summary>
        /// Queue of changed entries, consumed from the front by ProcessNextChange.
        /// </summary>
        private List<XmlTrackActivatorEntry> weatherChanges = new List<XmlTrackActivatorEntry>();

        private StateServerTimeManager serverTimeManager;
		private EconomyManager economyManager;

        /// <summary>
        /// Both managers are fetched before RefreshTracks, because RefreshTracks reads
        /// serverTimeManager.
        /// </summary>
        public WeatherMan()
        {
			serverTimeManager = State.ar<StateServerTimeManager>();
			economyManager = State.ar<EconomyManager>();
            RefreshTracks();
        }   

		/// <summary>
		/// Only the three event types tested below have an effect; any other message is ignored.
		/// </summary>
		public void OnMessage (object k)
        {
            if (k is StateGetCompetitionCalendar.CalendarUpdatedEvent)
            	RefreshTracks();
            else if (k is StateServerTimeManager.ServerTimeChanged)
                RefreshTracks();
            else if (k is XmlTrackActivatorContainer.RaceCalendarChangedEvent)
            {
                // initiate weather change
                weatherChanges = new List<XmlTrackActivatorEntry>();

                // Assigning a new list to weatherChanges drops any changes from an earlier event
                // that ProcessNextChange had not shown yet.
                var ev = k as XmlTrackActivatorContainer.RaceCalendarChangedEvent;
                // Only entries with IsQualifier false are compared, the same filter RefreshTracks
                // applies.
                var oldQualifier = ev.OldCalendar.Tracks.ToList().FindAll(entry => !entry.IsQualifier);
                var newQualifier = ev.NewCalendar.Tracks.ToList().FindAll(entry => !entry.IsQualifier);
                IabManager iabMgr = State.ar<IabManager>();
                foreach (XmlTrackActivatorEntry newEntry in newQualifier)
                {
                    XmlInAppArticle article = FindArticle(newEntry.TrackName);
                    if (article != null && iabMgr.Inventory.HasItem(article.Id))
                    {
                        // article is purchased, so check weather change
                        XmlTrackActivatorEntry oldEntry = oldQualifier.Find(entry => entry.Id == newEntry.Id);
                        // An entry with no old counterpart of the same Id is new to the calendar
                        // and is never reported as a weather change.
                        if (oldEntry != null)
                        {
                            bool changed = newEntry.WeatherId != oldEntry.WeatherId;
                            if (changed)
                            {
                                Client.Logger.A(LogCat.ECONOMY, "Weather for tournament "+newEntry.TrackName+" has changed from "+(Weather)oldEntry.WeatherId+" to "+(Weather)newEntry.WeatherId);
                                weatherChanges.Add(newEntry);
                            }
                        }
                    }
                }

                // perform actions in subsequent order
                ProcessNextChange();
            }
        }        

        /// <summary>
        /// Re-reads and decodes the track activation config on every call. Without received server
        /// time, finished entries stay in the list, so GetNextTrack may return a track that is
        /// already over.
        /// </summary>
        private void RefreshTracks ()
        {
            List<XmlTrackActivatorEntry> list = State.ar<UserConfigManager>().Config.TrackActivation.GetDecoded().Tracks.ToList();
            tracks = list.FindAll(
                delegate(XmlTrackActivatorEntry entry){
                    return entry.IsQualifier == false;
                    }
                );
            if(serverTimeManager.Received)
			    tracks.RemoveAll(IsInThePast);
            else
                Client.Logger.A(LogCat.ECONOMY, "Cannot init real weatherman because servertime was not received yet");
            // Sorting happens after filtering; entries starting at T2 and then T1 end up ordered
            // T1, T2.
            tracks.Sort((k, l) => k.StartDateUtc.CompareTo(l.StartDateUtc));
        }

        /// <summary>
        /// Shows only the front entry and then removes it; with an empty queue it does nothing.
        /// </summary>
        public void ProcessNextChange()
        {
            if (weatherChanges.Count <= 0)
            {
                // do nothing
            }
            else {
                XmlTrackActivatorEntry weatherEvent = weatherChanges[0];
                XmlInAppArticle article = FindArticle(weatherEvent.TrackName);
                EconomyManager eco = State.ar<EconomyManager>();
                eco.ShowWeatherChangedMessage(weatherEvent, article);

                // Removed only after the message is raised, so the next call moves on to the
                // following change.
                weatherChanges.RemoveAt(0);
            }
        }

        /// <summary>
        /// Returns the earliest-starting remaining track, or null when the list is empty.
        /// </summary>
        public XmlTrackActivatorEntry GetNextTrack ()
        {
            if (tracks.Count > 0)
                return tracks[0];
            return null;
        }

        /// <summary>
        /// Counts down to the end of the track before the named one, not to the named track's own
        /// dates. With the list [A, B], "B" gives A.EndDateUtc minus server time, formatted, and
        /// "A" gives "". The result is also "" for an unknown name or when server time is missing.
        /// </summary>
        public string GetTimeRemaining (string trackName)
        {
        	XmlTrackActivatorEntry prev = GetPreviousTrack(trackName);
            if (serverTimeManager.Received && prev != null)
            {
                TimeSpan duration = prev.EndDateUtc - serverTimeManager.CurrentServerTimeUtc;
                string str = economyManager.FormatDaysHoursMinutesSeconds(duration);
                return str;
            }
            else
                return "";
        }

        /// <summary>
        /// Returns false when no article has a matching track parameter.
        /// </summary>
        public bool IsTrackOwned (string trackName)
        {
            XmlInAppArticle article = FindArticle(trackName);
            if (article != null)
            {                
                return State.ar<IabManager>().Inventory.HasItem(article.Id);
            }
            else
                return false;
        }

		public XmlInAppArticle FindArticle (string trackName)
		{
			List<XmlInAppItem> weathermen = economyManager.AvailableWeathermen;
		   	// HasParameter is checked first, so items without the key are skipped before the
		   	// dictionary is indexed; the first match wins and null means none.
		   	XmlInAppArticle xmlInAppArticle = weathermen.Find((XmlInAppItem k) => (k.HasParameter(TrackParameter)) && (k.Parameters[TrackParameter].Equals (trackName)));
		   	return xmlInAppArticle;
		}
		
        /// <summary>
        /// Only the current next track can be bought. Its article must exist, must not already be
        /// in the inventory and must be listed in the shop section for this app.
        /// </summary>
        public bool CanPurchaseTrack (string trackName)
        {
            XmlTrackActivatorEntry next = GetNextTrack();
            if (next != null && next.TrackName.Equals(trackName))
            {
                XmlInAppArticle found = FindArticle(trackName);
                if (found != null)
                {
                    bool purchasable = 
                            !State.ar<IabManager>().Inventory.HasItem(found.Id) && (
                            AppConfigStore.GetSection<XmlShop>().HasArticleForThisApp(found.Id)
                            );
                    return purchasable;
                }
            }
            return false;
        }

        /// <summary>
        /// The localization key is the Weather enum name. Empty when the track is not in the list,
        /// e.g. a qualifier or a filtered-out past entry.
        /// </summary>
        public string GetWeatherName (string trackName)
        {
            XmlTrackActivatorEntry xmlTrackActivatorEntry = FindTrack(trackName);
            if (xmlTrackActivatorEntry != null)
            {
                return Client.Localizer.C(((Weather)xmlTrackActivatorEntry.WeatherId).ToString());
            }
            return string.Empty;
        }

        public XmlTrackActivatorEntry FindTrack (string trackName)
        {
            // Exact, case-sensitive name match; the first entry with that name is returned.
            return tracks.Find((XmlTrackActivatorEntry k) => k.TrackName == trackName);
        }

        /// <summary>
        /// Finds the entry's index by reference and returns the entry just before it. Returns null
        /// if the named track is first or absent.
        /// </summary>
        public XmlTrackActivatorEntry GetPreviousTrack (string trackName)
        {
        	XmlTrackActivatorEntry entry = tracks.Find((XmlTrackActivatorEntry k) => k.TrackName == trackName);
        	if(entry != null)
        	{
        		int index = tracks.FindIndex((XmlTrackActivatorEntry k) => k == entry);
	        	if(index > 0)
		            return tracks[index - 1];
        	}
            return null;
        }

        private bool IsInThePast (XmlTrackActivatorEntry k)
        {
            // An entry counts as past from the moment server time reaches its LocalEndDate,
            // inclusive.
            return this.serverTimeManager.CurrentServerTimeUtc >= k.LocalEndDate;
        }
    }
}
