/*
 * Schedules local push notifications on mobile from the game edition's tracks and the shop's
 * sales. Activate starts Attach_cr as a coroutine, or completes the state at once when not on
 * mobile or when an attach has already run. RunToCompletion steps the same iterator by hand.
 * Attach_cr schedules at most one track or tournament notification for the first track setting
 * unlocked over time, then at most one sale-end or sale-start notification per sale article. Each
 * Send method returns true only when it scheduled, so callers stop at the first success.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Client;
using UnityEngine;
using ProtoBuf;


public class StateScheduleNotifications : State
{
	private const string IDENTIFIER_NEW_TRACK = "newtrack";
	private const string IDENTIFIER_SALE_END = "saleend";
	private const string IDENTIFIER_SALE_START = "salestart";
	private const string IDENTIFIER_TOURNAMENT_START = "tournamentstart";
	/// <summary>
	/// This is 7,776,000 seconds. Track, tournament and sale-start notifications further ahead than
	/// this are not scheduled; sale-end notifications have no such cap.
	/// </summary>
	private const int SECONDS_IN_90_DAYS = 90 * 24 * 60 * 60;
		
	/// <summary>
	/// The running attach iterator, kept so a new activation can stop it and RunToCompletion can
	/// step it.
	/// </summary>
	private IEnumerator mAttachRoutine;
	
	private bool mAttachHasBeenCalled = false;
	
	
	
	public StateScheduleNotifications()
		: base()
	{
	}
	
	public override void Activate()
	{
		base.Activate();

		if (Client.Logger.GetPlatform() != MagicPlatform.MOBILE || mAttachHasBeenCalled == true)
		{
			AttachCompleted();
			return;
		}
		
		// Stops an earlier run before starting a fresh one, so the old routine is not left going
		// alongside the new one.
		if (this.mAttachRoutine != null)
			this.StopCoroutine(this.mAttachRoutine);
	
		this.mAttachRoutine = this.Attach_cr();
		this.StartCoroutine(this.mAttachRoutine);
	}

	/// <summary>
	/// Steps the iterator until MoveNext returns false. Attach_cr has no yield return, so its whole
	/// body runs in one step, and an iterator that has already finished does nothing more.
	/// </summary>
	public void RunToCompletion()
	{
		if (this.mAttachRoutine == null)
		{
			return;
		}
		
		while (this.mAttachRoutine.MoveNext())
		{ 
		}
	}
	
	private IEnumerator Attach_cr()
	{
		// Without edition data there are no tracks or sales to schedule, and the routine ends.
		if (State.Get<GameVersionManager>().EditionData == null)
		{
			AttachCompleted();
			yield break;
		}

		XmlGameEdition gameEdition = (XmlGameEdition)State.Get<GameVersionManager>().EditionData;
		
		List<XmlTrackSetting> xmlTracks = new List<XmlTrackSetting>(gameEdition.GetAllTracks());
		
		// Only the first track setting unlocked over time is used. With none, track notifications
		// are skipped and sales are still handled.
		XmlTrackSetting xmlTrackSetting = xmlTracks.Find(obj => obj.IsUnlockedOverTime());

		if (xmlTrackSetting != null)
		{
			StateAvailableTracks activeTracks = State.Find<StateAvailableTracks>();
		
			if (activeTracks != null)
			{	
				List<int> indexUnlocked = activeTracks.GetUnlocked();
	
				if (indexUnlocked != null)
				{
					List<XmlTrackActivatorEntry> listXmlTrackActivatorEntry = xmlTrackSetting.TrackActivatorEntries;
					// Find returns null when every entry is a qualifier (or there are none): no track is next then.
					XmlTrackActivatorEntry nextTrack = listXmlTrackActivatorEntry.Find(obj => obj.IsQualifier == false);
		
					string activatorEntryTrackName = nextTrack != null ? nextTrack.Track : null;
	
					List<XmlTrackActivatorEntry> trackActivatorEntriesLeft = listXmlTrackActivatorEntry.FindAll(obj => obj.IsQualifier == false);
								
					// The candidate becomes the first non-qualifier whose track is not yet active.
					// If all are active, it stays the first non-qualifier.
					foreach(XmlTrackActivatorEntry tmpNextTrack in trackActivatorEntriesLeft)
					{
						if (activeTracks.IsActive(tmpNextTrack.Track) == false)
						{
							activatorEntryTrackName = tmpNextTrack.Track;
							break;
						}
					}

					List<XmlTrackActivatorEntry> listXmlTrackActivatorEntryQualifier = listXmlTrackActivatorEntry.FindAll(obj => obj.IsQualifier == true);

					foreach (XmlTrackActivatorEntry trackActivatorEntryQualifier in listXmlTrackActivatorEntryQualifier)
					{
						int qualifiedTrackIndex = -1;
						string trackName = trackActivatorEntryQualifier.Track;
						if (FromString(trackName, out qualifiedTrackIndex) == true)
						{
							if (indexUnlocked.Contains(qualifiedTrackIndex))
							{
								// For the first qualifier whose index is unlocked, a
								// tournament-start notification is tried. If its date is not
								// within 0 to 90 days, past non-qualifiers are removed and the
								// first remaining entry whose new-track notification can be
								// scheduled is used instead. Either way the loop then ends.
								if (SendTournamentStartNotification(trackActivatorEntryQualifier) == false)
								{
									// A copy, so the past entries leave only this list and not the config.
									List<XmlTrackActivatorEntry> listXmlTrackActivatorEntryInFuture = new List<XmlTrackActivatorEntry>(xmlTrackSetting.TrackActivatorEntries);
									// Qualifier entries are kept whatever their date; a past one
									// simply fails the time window in SendDateNotification.
									listXmlTrackActivatorEntryInFuture.RemoveAll(obj => obj.IsQualifier == false && obj.LocalStartDate < System.DateTime.Now);
			
									foreach (XmlTrackActivatorEntry trackActivatorEntry in listXmlTrackActivatorEntryInFuture)
									{ 
										if (SendDateNotification(trackActivatorEntry)== true)
										{ 
											break;
										}
									}
								}
								break;
							}
						}
						
						// This lookup does not depend on the current qualifier. When a qualifier's
						// track matches the candidate, it gets a tournament-start notification,
						// and the loop ends at the first entry not handled above.
						XmlTrackActivatorEntry taxTmp = listXmlTrackActivatorEntryQualifier.Find(obj => obj.Track == activatorEntryTrackName);
						
						if (taxTmp != null)
						{ 
							SendTournamentStartNotification(taxTmp);
							break;
						}
					}
				}
			}
		}
		
		StateGameShop shop = State.Find<StateGameShop>();
		
		if (shop != null)
		{
			List<string> articles = XmlInAppArticle.GetAllArticles();
		
			// Only articles with at least one sale definition are considered.
			List<XmlInAppArticle> specialOffers = shop.GetInAppBilling().FindAll(obj => obj.SaleDefinition.Sales != null && obj.SaleDefinition.Sales.Length > 0);

			foreach (XmlInAppArticle xmlArticle in specialOffers)
			{
				XmlInAppSale[] sales = xmlArticle.SaleDefinition.Sales;
				
				
				// The index i becomes part of the notification id. For each sale the end
				// notification is tried first, then the start; the first one scheduled ends this
				// article's loop, giving at most one per article.
				for (int i = 0; i < sales.Length; i++)
				{
					XmlInAppSale sale = sales[i];
					
					if (sale != null)
					{
						int saleIndex = articles.IndexOf(xmlArticle.ProductId.ToLower());
	
						if (SendDateNotification(sale, xmlArticle.ProductId.ToLower(), i) == true)
						{
							break;
						}
						
						if	(SendSaleStartNotification(sale, xmlArticle.ProductId.ToLower(), i) == true)
						{
							break;
						}
					}
				}
			}
		}

		// Attached: the state completes (it is shown modally over the track list), and a later activation completes at once.
		mAttachHasBeenCalled = true;
		AttachCompleted();
	}
	

	/// <summary>
	/// Fills %itemname% with the localized shop title for titleKey, %p% with the discount plus a
	/// percent sign, and %h% with the duration in whole hours. For example, Discount 30 and 36.5
	/// hours give '30%25' on a device and '36'.
	/// </summary>
	private string ReplaceData(string text, XmlInAppSale sale, string titleKey)
	{		
		string title = Localizer.GetTranslationForKey("StateGameShop.TextTitle." + titleKey);
		// On devices the sign is written percent-encoded as '%25'; in the editor a plain '%' is
		// used.
		string percent = "%25";
		
		if (UnityEngine.Application.isEditor)
			percent = "%";
		
		text = text.Replace("%itemname%",title);
		text = text.Replace("%p%", sale.Discount.ToString()+percent);
		text = text.Replace("%h%", ((int)sale.DurationInHours).ToString());
		
		return text;
	}
	
	
	#region date notification functions
	private bool SendDateNotification(XmlTrackActivatorEntry trackActivatorEntry)
	{
		// ServerTimeDiffMs is the device clock minus the server clock, so adding it moves the
		// start date onto the device clock. For example, on a device 60 s ahead the date moves 60
		// s later before it is compared with DateTime.Now.
		DateTime currentDate = trackActivatorEntry.LocalStartDate.AddMilliseconds(State.Get<StateServerTimeManager>().ServerTimeDiffMs);
	
		double secondsUntilDateToInvokeNotification = (currentDate - System.DateTime.Now).TotalSeconds;
	
		// Only dates more than 0 and at most 90 days ahead are scheduled, and the int cast drops
		// any fraction of a second.
		if (secondsUntilDateToInvokeNotification > 0 && secondsUntilDateToInvokeNotification <= SECONDS_IN_90_DAYS)
		{ 
			int seconds = (int)secondsUntilDateToInvokeNotification;
			
			string ticker = Localizer.GetTranslationForKey("LocalPushNotification.newtrack.Ticker");
			string title = Localizer.GetTranslationForKey("LocalPushNotification.newtrack.Title");
			string message = Localizer.GetTranslationForKey("LocalPushNotification.newtrack.Message");
			
			string trackId = State.Get<GameArgumentsBase>().GetTrackNameById(trackActivatorEntry.TrackId);
			
			string trackIdName = Localizer.GetTranslationForKey(trackId);
			
			ticker = ticker.Replace("%track%",trackIdName);
			message = message.Replace("%track%",trackIdName);
			
			// The id joins 'newtrack' with the track name from GetTrackNameById, not with the
			// localized name.
			State.Get<PushMessagePluginManager>().ScheduleNotification(IDENTIFIER_NEW_TRACK+trackId,seconds,ticker,title,message);
		
			return true;
		}
		
		return false;
	}
	
	private bool SendDateNotification(XmlInAppSale sale, string articleId, int saleDefinitionId)
	{
		DateTime serverTimeUtc = State.Get<StateServerTimeManager>().CurrentServerTimeUtc;
	
		// Skips sales without an end, sales already over, and sales whose end notification time
		// has passed. Otherwise it schedules for EndNotificationDateLocal, measured from the
		// projected local server time.
		if (sale.IsForever() == true)
			return false;
		
		if (sale.HasEnded(serverTimeUtc) == true)
		{ 
			return false;
		}

		bool hasEnded = sale.HasEndNotificationExpired(serverTimeUtc);
		
		// check if end date notification expired
		if (hasEnded == true)
		{ 
			// end date notifaction already expired
			return false;
		}
		
		// time until notification
		double secondsUntilSaleEnds = (sale.EndNotificationDateLocal - State.Get<StateServerTimeManager>().CurrentServerTime).TotalSeconds;
				
		int sec = (int)secondsUntilSaleEnds;
		
		
		string ticker = Localizer.GetTranslationForKey("LocalPushNotification.saleend.Ticker");
		string title = Localizer.GetTranslationForKey("LocalPushNotification.saleend.Title");
		string message = Localizer.GetTranslationForKey("LocalPushNotification.saleend.Message");
		
		ticker = ReplaceData(ticker, sale, articleId);
		title = ReplaceData(title, sale, articleId);
		message = ReplaceData(message, sale, articleId);
		
		// schedule notification
		State.Get<PushMessagePluginManager>().ScheduleNotification(IDENTIFIER_SALE_END+articleId+saleDefinitionId,sec,ticker,title,message);
		
		return true;
	}
	
	private bool SendSaleStartNotification(XmlInAppSale sale, string articleId, int saleDefinitionId)
	{
		DateTime serverTimeUtc = State.Get<StateServerTimeManager>().CurrentServerTimeUtc;
	
		// Skips sales without an end, running sales and sales not starting in the future. It then
		// requires the start to be 0 to 90 days away by the projected local server time.
		if (sale.IsForever() == true)
			return false;
		
		if (sale.IsRunning(serverTimeUtc) == true)
		{ 
			return false;
		}

		bool hasStart = sale.StartsInFuture(serverTimeUtc);
		
		// check if start date notification already arrived
		if (hasStart == false)
		{ 
			// start date notification already arrived
			return false;
		}
		
		// time until notification
		double secondsUntilSaleStarts = (sale.StartDateLocal - State.Get<StateServerTimeManager>().CurrentServerTime).TotalSeconds;
		
		bool setPush = (secondsUntilSaleStarts < 0 || secondsUntilSaleStarts > SECONDS_IN_90_DAYS);
		
		if (setPush == true)
			return false;
		
		int sec = (int)secondsUntilSaleStarts;
		
		
		string ticker = Localizer.GetTranslationForKey("LocalPushNotification.salestart.Ticker");
		string title = Localizer.GetTranslationForKey("LocalPushNotification.salestart.Title");
		string message = Localizer.GetTranslationForKey("LocalPushNotification.salestart.Message");
		
		ticker = ReplaceData(ticker, sale, articleId);
		title = ReplaceData(title, sale, articleId);
		message = ReplaceData(message, sale, articleId);
		
		// schedule notification
		State.Get<PushMessagePluginManager>().ScheduleNotification(IDENTIFIER_SALE_START+articleId+saleDefinitionId,sec,ticker,title,message);
		
		return true;
	}
	
	private bool SendTournamentStartNotification(XmlTrackActivatorEntry trackActivatorEntry)
	{
		// Uses the same date shift and 90-day window as the new-track notification, but with
		// tournament texts and the 'tournamentstart' id prefix.
		DateTime currentDate = trackActivatorEntry.LocalStartDate.AddMilliseconds(State.Get<StateServerTimeManager>().ServerTimeDiffMs);
	
		double secondsUntilDateToInvokeNotification = (currentDate - System.DateTime.Now).TotalSeconds;
	
		if (secondsUntilDateToInvokeNotification > 0 && secondsUntilDateToInvokeNotification <= SECONDS_IN_90_DAYS)
		{ 
			int seconds = (int)secondsUntilDateToInvokeNotification;
			
			string ticker = Localizer.GetTranslationForKey("LocalPushNotification.tournamentstart.Ticker");
			string title = Localizer.GetTranslationForKey("LocalPushNotification.tournamentstart.Title");
			string message = Localizer.GetTranslationForKey("LocalPushNotification.tournamentstart.Message");
			
			string trackId = State.Get<GameArgumentsBase>().GetTrackNameById(trackActivatorEntry.TrackId);
			
			string trackIdName = Localizer.GetTranslationForKey(trackId);
			
			ticker = ticker.Replace("%track%",trackIdName);
			message = message.Replace("%track%",trackIdName);
			
			State.Get<PushMessagePluginManager>().ScheduleNotification(IDENTIFIER_TOURNAMENT_START+trackId,seconds,ticker,title,message);
	
			return true;
		}
		
		return false;
	}
	
	#endregion
}
