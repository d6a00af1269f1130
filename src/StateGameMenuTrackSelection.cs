/*
 * Runs the track selection menu. It builds a paged, swipeable catalog of tracks, fetches
 * competition ranks and tournament calendar data when needed, then picks and scrolls to a track
 * and starts a training, qualifying or tournament race. Control moves through child states opened
 * additively: StateMenuOnline, optional Facebook connect and invite, StateCheckVersion,
 * StateGameMenuActivateSingleTrack and StateNetworkTransfer each report back through
 * OnChildResult, which advances the flow. _OnTrackConfirmationStep carries the chosen start mode
 * across these steps, and OnTrackStarted reads it to set the race type and hand off to loading.
 * _LoadedSubMenus holds back CheckTopBarState until the initial requests are done.
 */
using App.Ui;
using Client;
using Data.Models;
using Ghosts;
using i;
using Magic.Game.Common;
using Magic.Game.Common.User;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using UnityEngine;

public class StateGameMenuTrackSelection : StateGameMenuBar
{
	public Magic.Gui.Unity.Controls.Button ButtonBack;
	public Magic.Gui.Unity.Controls.Button ButtonSettings;
	public Magic.Gui.Unity.Controls.Canvas CanvasDots;
	public Magic.Gui.Unity.Controls.Canvas CanvasPage;
	public Magic.Gui.Unity.Controls.Canvas CanvasSwipeContent;
	public Magic.Gui.Unity.Controls.Canvas CanvasTrackSwipe;
	public Magic.Gui.Unity.Controls.Image ImageDots;
	public TrackPage SelectedPage;

	protected TrackCatalog Pager;
	protected XmlGameUserConfig UserConfig;
	/// <summary>
	/// Set by ActivateTracks so unlock updates and auto-selection run once per visit; reset in
	/// OnEnter and OnExit.
	/// </summary>
	protected bool IsSubmitting;
	protected Magic.Game.Common.User.GameMode GameMode;

	/// <summary>
	/// Stays false until the initial network requests have returned or turned out not to be needed;
	/// CheckTopBarState does nothing before then.
	/// </summary>
	private bool _LoadedSubMenus;
	protected bool IsRequesting;
	/// <summary>
	/// Last seen value of IsDisabledByModalState, so UpdateOrdered touches the menu bar only when
	/// that value changes.
	/// </summary>
	protected bool wasModalDisabled;
	protected bool IsTrainingRace;

	protected MenuBarManager MenuBar;
	/// <summary>
	/// None means no start is pending; each child result that could continue toward a race checks
	/// this first.
	/// </summary>
	private StartMode _OnTrackConfirmationStep;
	protected ProfileManager Profiles;

	protected TournamentRequest.TournamentInfo TournamentData;

	protected SwipeController TrackSwipe;
	/// <summary>
	/// Coroutine from Pager.EnumerateActions, started in OnLateEnable and stopped in OnExit.
	/// </summary>
	private IEnumerator _UpdateEnumerator;

	/// <summary>
	/// Decodes the activation list on every call, qualifier entries included; callers filter it as
	/// they need.
	/// </summary>
	protected XmlTrackActivatorEntry[] GetTracks()
	{
		return this.UserConfig.TrackActivation.GetDecoded().Tracks;
	}

    protected override void OnChildStateEntered(State state)
    {
		// Hides the track list while a child state is shown; OnBackPressed shows it again after
		// content closes.
		CanvasContent.VisibleGroup = false;
		if (state is StateGameAvatar)
		{
			ButtonBack.VisibleGroup = true;
		}
		else if (state is StateGameAchievements)
		{
			ButtonBack.VisibleGroup = true;
		}

		base.OnChildStateEntered(state);
    }

	protected override void OnBackPressed()
	{
		// Back first closes open content and restores the list; only when there is nothing to
		// close does it leave for mode selection.
		if (this.CloseContent())
		{
			this.CanvasContent.VisibleGroup = true;
		}
		else
		{
			this.GoToModeSelection();
		}
	}

	public override void OnChildResult(ControlNode node)
	{
		base.OnChildResult(node);

		// Handle tournament transition
		if (node is StateMenuOnline)
		{
			StateMenuOnline tmp_state_online = node as StateMenuOnline;
			// A default profile cancels any pending start, but the signup checks below still run.
			if (this.Profiles.CurrentProfile.IsDefaultProfile)
			{
				this._OnTrackConfirmationStep = StartMode.None;
			}
			if (tmp_state_online.SignupHadError)
			{
				this._OnTrackConfirmationStep = StartMode.None;
			}
			else if (tmp_state_online.WasRegister)
			{
				SwitchStateAdditive<StateMenuFbConnect>();
			}
			else if (_OnTrackConfirmationStep != StartMode.None)
			{
				this.OpenVersionCheck();
			}
			// Online results never fall through to the handlers below.
			return;
		}
		else if (node is StateMenuFbConnect)
		{
			var state = node as StateMenuFbConnect;
			
			if (state.WasSuccess)
			{
				SwitchStateAdditive<StateMenuFbInvite>();
				return;
			}
			else if (this._OnTrackConfirmationStep != StartMode.None)
			{
				this.OpenVersionCheck();
				return;
			}
		}
		else if (node is StateMenuFbInvite)
		{
			if (this._OnTrackConfirmationStep != StartMode.None)
			{
				this.OpenVersionCheck();
				return;
			}
		}

		// Handles transfers started here: ranks and calendar from OnLateEnable, and the tournament
		// request from RequestTournamentOrStart.
		StateNetworkTransfer networkTransfer = node as StateNetworkTransfer;
		if (networkTransfer != null)
		{
			// Check achievements
			State.GetState<AchievementManager>().OnNetworkTransferCompleted(this, networkTransfer);

			// Get calendar data			
			TournamentDataRequest times = networkTransfer.FindCommand<TournamentDataRequest>();
			if (!networkTransfer.HadError && times != null && !times.IsError())
			{
				State.GetState<GameDataManager>().TournamentData = times.TournamentData;
			}

			// Get tournament data
			TournamentRequest tour = networkTransfer.FindCommand<TournamentRequest>();
			if (!networkTransfer.HadError && tour != null)
			{
				if (!tour.IsError() && tour.XmlTourData != null)
				{
					// Success
					this.TournamentData = tour.XmlTourData;
					State.GetState<UserConfigManager>().Config.TournamentId = tour.XmlTourData.Id;

					// With no server message, or a message outside the not-started case below, the
					// race starts directly.
					if (!string.IsNullOrEmpty(this.TournamentData.Message))
					{
						string message = this.TournamentData.Message;

						// before starting date
						if (this.TournamentData.Status == 1 && this.TournamentData.DayPassed)
						{
							// The server start date is shifted by the server time difference and
							// compared with local now; the span is start minus now. Example: a
							// start 2 h 30 min ahead gives a span of 2.5 hours and the text
							// "02:30:00".
							long serverTimeDiff = State.GetState<StateServerTimeManager>().ServerTimeDiffMs;
							DateTime serverStartDate = this.TournamentData.StartDate.AddMilliseconds((double)serverTimeDiff);
							long currentSpanMs = (DateTime.Now.Ticks - serverStartDate.Ticks) / TimeSpan.TicksPerMillisecond;
							TimeSpan currentSpan = TimeSpan.FromMilliseconds((double)(currentSpanMs * -1));
							// Only a start between zero and six hours away shows a countdown; a
							// start further off, or already passed, shows the start date instead.
							if (currentSpan.TotalHours > 0 && currentSpan.TotalHours < 6)
							{
								// start span is lower than 6 hours, need info about duration
								message = Localizer.Get("StateMenuTrackSelection.TournamentNotStarted.Span");
								string spanFormatted = currentSpan.Hours.ToString("00") + ":" + currentSpan.Minutes.ToString("00") + ":" + currentSpan.Seconds.ToString("00");
								message = message.Replace("%timespan%", spanFormatted);
							}
							else
							{
								message = Localizer.Get("StateMenuTrackSelection.TournamentNotStarted.Date");
								message = message.Replace("%date%", TrackMenuItem.FormatDateTime(this.TournamentData.StartDate));
							}

							// try again msg
							message += " " + Localizer.Get("TryAgainLater");

							// When this error window closes, the confirmation-window branch below
							// runs; with Status 1 a Tournament step does not start there.
							this.SwitchStateAdditive<StateError>().Text.SetText(message);
						}
						else
						{
							this.OnTrackStarted();
						}
					}
					else
					{
						this.OnTrackStarted();
					}
				}
				else if (tour.GetResponseCode() == INetworkRequest.ErrorCodes.ERROR_SEASONOVER)
				{
					this._OnTrackConfirmationStep = StartMode.Qualifying;
				}
			}
			// Every transfer result, failed or not, marks the initial loading done and runs the
			// top bar check again.
			this._LoadedSubMenus = true;

			this.CheckTopBarState();
			return;
		}


		// Handle Track Activation state
		StateGameMenuActivateSingleTrack state_track_activation = node as StateGameMenuActivateSingleTrack;
		if (state_track_activation != null)
		{
			// Both active and inactive results refresh the track's tile, but only a newly active
			// track continues to the tournament request or the start.
			if (state_track_activation.Result == StateGameMenuActivateTracks.ActivationResult.RESULT_TRACK_ACTIVE
				|| state_track_activation.Result == StateGameMenuActivateTracks.ActivationResult.RESULT_TRACK_INACTIVE)
			{
				// refresh page
				TrackMenuItem trackControl = this.Pager.GetAllTracks().Find(o => o.TrackName().Equals(state_track_activation.Track));
				if (trackControl != null)
				{
					trackControl.RefreshDisplay();
				}

				if (state_track_activation.Result == StateGameMenuActivateTracks.ActivationResult.RESULT_TRACK_ACTIVE)
				{
					this.RequestTournamentOrStart();
				}
			}
			return;
		}

		// Handle confirmation windows
		if (node is StateMessage || node is StateError)
		{
			// Closing a message or error window continues a pending Qualifying start, or a
			// Tournament start when the data shows Status 0 and DayPassed; any other step ends
			// here.
			if (this._OnTrackConfirmationStep == StartMode.Qualifying)
			{
				this.OnTrackStarted();
			}
			else if (this._OnTrackConfirmationStep == StartMode.Tournament && this.TournamentData != null && this.TournamentData.Status == 0 && this.TournamentData.DayPassed)
			{
				this.OnTrackStarted();
			}
			return;
		}

		// Handle Version state
		if (node is StateCheckVersion && (node as StateCheckVersion).CanPlayOnline)
		{
			if (this.SelectedTrack.IsAwaitingUnlock())
			{
				State.GetState<StateGameMenuActivateSingleTrack>().Track = this.SelectedTrack.TrackName();
				this.SwitchStateAdditive<StateGameMenuActivateSingleTrack>();
			}
			else
			{
				this.RequestTournamentOrStart();
			}
		}
	}

    public override void OnExit()
    {
		// Stops the pager coroutine, saves a config backup and drops the swipe controller, so
		// RefreshLayout and UpdateOrdered skip it until OnLateEnable builds a new one.
		this.StopCoroutine(_UpdateEnumerator);
		State.GetState<UserConfigManager>().BackupConfig();
        State.GetState<MenuBarManager>().UnregisterState(this);
		this.IsSubmitting = false;
		TrackSwipe = null;

        base.OnExit();
    }

	public override void OnEnter()
	{
		base.OnEnter();
		this.IsRequesting = false;
        this.UserConfig = (XmlGameUserConfig)State.GetState<UserConfigManager>().Config;
		this.Profiles = State.GetState<ProfileManager>();

		// RaceType 0 means training, the same value OnTrackStarted writes for a Training start.
		this.IsTrainingRace = this.UserConfig.RaceType == 0;
		this.GameMode = this.UserConfig.GameMode;

        State.GetState<ModeGameMenu>().EnabledCameraAds = false;

        Dictionary<string, string> param = new Dictionary<string, string>()
		{
			{ "gamemode", string.Empty + this.UserConfig.GameMode },
			{ "gametype", string.Empty + this.UserConfig.GameType }
		};
		State.LogFacebookFlurryEvent("menu_trackselection", param);

		// Set root control
        base.SetRootControl((GuiLayout) GuiReader.LoadState(this, "StateMenuTrackSelection", null));
        this.SetClickListener();
        this.SwitchStateAdditive<StateTopBar>();
		this.MenuBar = State.GetState<MenuBarManager>();
		this.MenuBar.RegisterState(this);
		// Records the current modal state so UpdateOrdered reacts only to later changes.
		this.wasModalDisabled = IsDisabledByModalState;

		// Set GUI values
		this.CanvasPage.VisibleGroup = false;
		this.CanvasDots.VisibleGroup = false;
		this.IsSubmitting = false;
		this._LoadedSubMenus = false;
		// A fresh visit has no pending start.
		this._OnTrackConfirmationStep = StartMode.None;

        this.ButtonBack.ClickCallback = new Action<Magic.Gui.Unity.Controls.Button>(this.OnClickButtonBack);
        this.ButtonSettings.ClickCallback = new Action<Magic.Gui.Unity.Controls.Button>(this.OnClickButtonSettings);
	}

	public override void OnDataChanged(object sender, ref bool isHandled)
	{
		if (sender is ProfileManager.ProfileChangedEvent)
		{
			this.Pager.ResetAllTracks();
		}
		else if (sender is LocaleUtility.LocaleDefaults)
		{
			this.Pager.ActivateAllTracks();
		}
		else if (sender is GameDataManager.PlaceholderData)
		{
			this.Pager.ResetAllTracks();
		}
		else if (sender is IabManager.ItemGrant)	// Inapp transaction
		{
			IabManager.ItemGrant notification = sender as IabManager.ItemGrant;

			List<XmlAppTrack> appTracks = State.GetState<GameArgumentsBase>().Edition.GetTracks();
			XmlAppTrack appTrack = appTracks.Find(delegate(XmlAppTrack o)
			{
				return o.Name.Equals(notification.Item.Id);
			});

			if (appTrack != null)
			{
				TrackMenuItem control = this.Pager.FindPage(notification.Item.Id).Tracks()
					.Find(o => o.TrackName() == notification.Item.Id);
				if (control != null)
				{
					control.RefreshDisplay();
				}
			}
		}

		base.OnDataChanged(sender, ref isHandled);
	}

    protected override void OnLateEnable()
    {
        base.OnLateEnable();
		// The swipe controller and pager are built here, not in OnEnter; RefreshLayout returns
		// early until TrackSwipe exists.
		this.TrackSwipe = new SwipeController(this.CanvasTrackSwipe, AppServices.UiSettings.SwipeFactor, SwipeController.SwipeMode.Paged);
		TrackSwipe.PageChanged = new System.Action<int, int>(this.OnSwipePage);
		this.Pager = this.CreatePager();
		this._UpdateEnumerator = this.Pager.EnumerateActions(this.Refresh);
		this.StartCoroutine(this._UpdateEnumerator);

		Rect itemRect = this.ImageDots.GetRectTransform();
        // The dot strip gets 10% of the width per page, capped at the full width: 4 pages give 0.4
        // and 12 pages give 1.
        itemRect.width = Mathf.Clamp01((float)this.Pager.PageCount() * 0.1f);
        this.ImageDots.SetRectTransform(itemRect);

        this.RefreshLayout();

		bool needsCompetitions = State.GetState<GameDataManager>().NeedsCompetitionRanks;
		bool needsTournament = State.GetState<GameDataManager>().TournamentData == null;

		// Ranks are requested only for non-default profiles. If no ranks are needed and a
		// tournament switch is pending, the online start begins at once and the calendar request
		// is skipped.
		if (needsCompetitions)
		{
			if (!this.Profiles.CurrentProfile.IsDefaultProfile)
			{
				State.GetState<StateNetworkTransfer>().AddCommand(new CompetitionRanksCommand(this));
				this.IsRequesting = true;
			}
		}
		else if (State.GetState<ModeGameRace>().SwitchToTournament)
		{
			this.StartOnlineGame();
			return;
		}

		if (needsTournament && !this.Profiles.CurrentProfile.IsDefaultProfile)
		{
			State.GetState<StateNetworkTransfer>().AddCommand(new TournamentDataRequest(this));
			this.IsRequesting = true;
		}

		// If any request is queued, the transfer runs with silent errors and a calendar message,
		// and its result reaches OnChildResult, which sets _LoadedSubMenus. Otherwise loading is
		// finished here.
		if (this.IsRequesting)
		{
			State.GetState<StateNetworkTransfer>().SilentError = true;
			State.GetState<StateNetworkTransfer>().CustomSendingText = Localizer.Get("StateMenuTrackSelection.MessageRaceCalendar");
			base.SwitchStateAdditive<StateNetworkTransfer>();
			return;
		}

		// no other communication needed, go now
		this._LoadedSubMenus = true;
		this.CheckTopBarState();
	}

	public override void UpdateOrdered()
	{
		base.UpdateOrdered();

		// Swipe input is processed only while the list is visible and no modal state disables this
		// one.
		if (TrackSwipe != null && CanvasContent != null && this.CanvasContent.VisibleGroup && !IsDisabledByModalState)
		{
			TrackSwipe.Update();
		}

		if (Pager != null)
		{
			Pager.TickPages();
		}

		// Handle modal state change
		if (this.RootControl != null && this.GetChildState() == null)
		{
			// With no child state, ShowBar gets true when modal disabling ends and false when it
			// begins.
			if (this.wasModalDisabled != IsDisabledByModalState)
			{
				bool isHidden = !IsDisabledByModalState;
				this.wasModalDisabled = IsDisabledByModalState;
				MenuBar.ShowBar(this, isHidden);
			}
		}
	}

	/// <summary>
	/// Swiping to a page selects that page's first track.
	/// </summary>
	protected virtual void OnSwipePage(int index, int previousIndex)
	{
		TrackPage newPage = this.Pager.GetPage(index);

        if (newPage != null)
		{
			TrackMenuItem control = newPage.Tracks()[0];
			this.SelectedTrack = control;
        }
    }

	protected virtual TrackCatalog CreatePager()
	{
		return new TrackCatalog(this, new Action<TrackMenuItem>(this.SelectTrack));
    }
	
	/// <summary>
	/// Runs once per visit: updates every tile's unlock state, announces a newly started track,
	/// then scrolls to the chosen track.
	/// </summary>
	protected void ActivateTracks()
	{
		if (this.IsSubmitting)
		{
			return;
		}
		this.IsSubmitting = true;
		
		foreach (TrackMenuItem control in this.Pager.GetAllTracks())
		{
			control.UpdateUnlockState();
		}

		this.ShowLatestActivateTrack();
		this.SetSpecialSettingsState();
	}

	/// <summary>
	/// Looks at tracks that are not owned and whose entry is enabled, matches the game mode's race
	/// class and has started by local time, and returns the one with the latest start, or null. The
	/// scan runs from the end and only a strictly later start replaces the current pick, so on
	/// equal start times the track with the higher index wins.
	/// </summary>
	protected TrackMenuItem FindLastActivatedTrack()
	{
		List<TrackMenuItem> tracks = this.Pager.GetAllTracks();
		List<XmlTrackActivatorEntry> entries = this.GetTracks().ToList();
		
		TrackMenuItem lastTrackControl = null;
		XmlTrackActivatorEntry lastEntry = null;

		// search all selectable tracks
		for (int i = tracks.Count - 1; i >= 0; i--)
		{
			TrackMenuItem curTrackControl = tracks[i];
			if (curTrackControl.IsOwned())
			{
				continue;
			}

			XmlTrackActivatorEntry curEntry = entries.Find(o => o.TrackId == curTrackControl.TrackId());
			if (curEntry == null || !curEntry.Enabled || curEntry.RaceClass != (int)GameMode)
			{
				continue;	// no track activation
			}

			// date expired or first counted track
			if (DateTime.Now > curEntry.LocalStartDate)
			{
				if (lastTrackControl == null)
				{
					lastTrackControl = curTrackControl;
					lastEntry = curEntry;
				}
				else if (curEntry.LocalStartDate > lastEntry.LocalStartDate)
				{
					// new last element
					lastTrackControl = curTrackControl;
					lastEntry = curEntry;
				}
			}
		}
		Client.Logger.Log(LogCat.MENU, "last activated track: " + (lastTrackControl != null ? lastTrackControl.TrackName() : string.Empty));
		return lastTrackControl;
	}
	
	public TrackMenuItem GetCurrentTrack()
	{
		if (this.Pager != null)
		{
			return this.Pager.FindCurrentTrack();
		}
		return null;
	}
	
	/// <summary>
	/// Returns the first non-qualifier entry with exactly this name (case-sensitive), or null.
	/// </summary>
	public XmlTrackActivatorEntry FindActivatorEntry(string trackName)
	{
		return this.GetTracks().ToList().Find(o => !o.IsQualifier && o.TrackName == trackName);
	}
	
	protected virtual void GoToModeSelection()
	{
		this.WaitForFramesAndCall(new Action(this.SwitchGameModeState), true);
	}
	
	protected virtual void OnTrackSelected(TrackMenuItem trackControl)
	{
	}
	
	protected void Refresh()
	{
		this.CheckTopBarState();
	}

	/// <summary>
	/// Stores the choice in the config, then confirms through WaitForFramesAndCall, which leads to
	/// StartOnlineGame.
	/// </summary>
	protected void SelectTrack(TrackMenuItem trackControl)
	{
		this.SelectedTrack = trackControl;
		this.WaitForFramesAndCall(new Action(this.OnTrackConfirm), true);
	}
	
	private void OnClickButtonSettings(Magic.Gui.Unity.Controls.Button btn)
	{
		// Runs only the child-entered handling for the options state, which hides the track list;
		// it does not switch to that state here.
		this.OnChildStateEntered(State.GetState<StateGameOptions>());
	}
	
	/// <summary>
	/// The getter compares each tile's name with UserConfig.SelectedTrack and returns null before
	/// the pager exists; the setter writes the name into SelectedTracks under the string form of
	/// the game type.
	/// </summary>
	public TrackMenuItem SelectedTrack
	{
		get
		{
			if (this.Pager != null)
			{
				List<TrackMenuItem> tracks = this.Pager.GetAllTracks();
				return tracks.Find(o => this.IsSelectedTrack(o));
			}
			return null;
		}
		set
		{
			this.UserConfig.SelectedTracks[this.UserConfig.GameType.ToString()] = value.TrackName();
		}
	}
	
	private void SetSpecialSettingsState()
	{
		// Take the selected track, else the last activated one, else the very first track
		TrackMenuItem trackControl = this.SelectedTrack;
		if (trackControl != null)
		{
			this.MoveToTrack(trackControl);
			return;
		}
		
		trackControl = this.FindLastActivatedTrack();
		if (trackControl != null)
		{
			this.MoveToTrack(trackControl);
			return;
		}
		
		this.MoveToTrack(this.Pager.FirstTrack());
	}
	
	// Check if this track is selected by user
	private bool IsSelectedTrack(TrackMenuItem trackControl)
	{
		return trackControl.TrackName().Equals(this.UserConfig.SelectedTrack);
	}
	
	// back button clicked
	private void OnClickButtonBack(Magic.Gui.Unity.Controls.Button btn)
	{
		this.OnBackPressed();
	}
	
	private void SwitchGameModeState()
	{
		this.SwitchState<StateGameMenuModeSelection>();
	}
	
	private void OnTrackConfirm()
	{
		this.StartOnlineGame();
	}
	
	/// <summary>
	/// Training starts directly, or after single-track activation if the track still awaits unlock.
	/// Other races choose Qualifying or Tournament from the tile and go through StateMenuOnline,
	/// whose result drives the rest in OnChildResult.
	/// </summary>
	private void StartOnlineGame()
	{
		if (this.IsTrainingRace)
		{
			this._OnTrackConfirmationStep = StartMode.Training;
			
			if (this.SelectedTrack.IsAwaitingUnlock())
			{
				State.GetState<StateGameMenuActivateSingleTrack>().Track = this.SelectedTrack.TrackName();
				this.SwitchStateAdditive<StateGameMenuActivateSingleTrack>();
			}
			else
			{
				this.OnTrackStarted();
			}
		}
		else
		{
			// check if we may enter tournament first
			this.OpenTrackConfirmMessageDialog(this.SelectedTrack);
			this.SwitchStateAdditive<StateMenuOnline>();
		}
	}
	
	private void OpenVersionCheck()
	{
		this.SwitchStateAdditive<StateCheckVersion>();
	}
	
	/// <summary>
	/// Loads the tile's tournament data on demand. It picks Tournament only when the tournament has
	/// status 0, now lies within its local start and end, the player's rank has AutoEntry and the
	/// tile is the tournament's track; every other case becomes Qualifying.
	/// </summary>
	private void OpenTrackConfirmMessageDialog(TrackMenuItem trackControl)
	{
		if (!trackControl.IsResolved())
		{
			trackControl.LoadEntries();
			trackControl.UpdateTournamentState();
		}
		// only handle trackControl with tournament
		if (trackControl.TournamentEntry != null && (int)trackControl.TournamentStatus == 0)
		{
			bool isValid = DateTime.Now > trackControl.TournamentEntry.LocalStartDate && DateTime.Now < trackControl.TournamentEntry.LocalEndDate;
			bool isClassifiedTrack = trackControl.CompetitionRank != null ? trackControl.CompetitionRank.AutoEntry : false;
			bool isTournamentTrack = trackControl.TrackId() == trackControl.TournamentEntry.TrackId;

			if (isValid && isClassifiedTrack && isTournamentTrack)
			{
				this._OnTrackConfirmationStep = StartMode.Tournament;
			}
			else
			{
				this._OnTrackConfirmationStep = StartMode.Qualifying;
			}
		}
		else
		{
			this._OnTrackConfirmationStep = StartMode.Qualifying;
		}
	}

	/// <summary>
	/// Only a Tournament step needs a server round trip; its TournamentRequest result comes back in
	/// OnChildResult, which then starts the race.
	/// </summary>
	private void RequestTournamentOrStart()
	{
		if (this._OnTrackConfirmationStep == StartMode.Tournament)
		{
			int trackId = State.GetState<GameArgumentsBase>().GetTrackIdByName(this.SelectedTrack.TrackName());
			Magic.Game.Common.User.GameMode mode = State.GetState<UserConfigManager>().Config.GameMode;
			State.GetState<StateNetworkTransfer>().AddCommand(new TournamentRequest((State)null, trackId, mode));
			this.SwitchStateAdditive<StateNetworkTransfer>();
		}
		else
		{
			this.OnTrackStarted();
		}
	}

	/// <summary>
	/// Maps the pending step to a race type (training 0, qualifying 2, tournament 3) before
	/// loading; None does nothing. A tournament also takes its weather and track from
	/// TournamentData and then clears it, so a later tournament start needs a new request.
	/// </summary>
	private void OnTrackStarted()
	{
		switch (this._OnTrackConfirmationStep)
		{
			case StartMode.None:
				return;

			case StartMode.Training:
				this.UserConfig.RaceType = 0;
				Client.Logger.Log(LogCat.MENU, "starting training");
				break;

			case StartMode.Qualifying:
				this.UserConfig.RaceType = 2;
				Client.Logger.Log(LogCat.MENU, "starting qualifying");
				break;

			case StartMode.Tournament:
				Client.Logger.Log(LogCat.MENU, "starting tournament");
				this.UserConfig.RaceType = 3;
				this.UserConfig.Weather = this.TournamentData.Weather;
				this.UserConfig.TrackName = State.GetState<GameArgumentsBase>().GetTrackNameById(this.TournamentData.SourceTrack);
				this.TournamentData = null;
				break;
		}

		// If loading fails, StateLoading returns to this state and calls OpenLoadingFailed.
		State.GetState<StateLoading>().FallbackState = this;
		State.GetState<StateLoading>().FallbackAction = this.OpenLoadingFailed;
		State.GetState<ModeMenu>().Begin();
	}

	private void OpenLoadingFailed()
	{
		// Replaces any visible toast with a loading-failed message that names the configured
		// track.
		StateToast toast = State.GetState<StateToast>();
		if (toast.IsActive())
		{
			toast.HideToast();
		}

		string toastText = Localizer.Get("StateMenuTrackSelection.Toast.LoadingFailed");
		toastText = toastText.Replace("%track%", Localizer.Get(this.UserConfig.TrackName));

		toast.Visiblity = 4f;
		base.AddChildState(toast);
		toast.Text.SetText(toastText);
	}

	protected override void RefreshLayout()
	{
		// Does nothing until OnLateEnable has created the swipe controller.
		if (TrackSwipe == null)
		{
			return;
		}
		base.RefreshLayout();
		TrackSwipe.Rebuild();
		
		CanvasTrackSwipe.VisibleGroup = true;
		Pager.UpdatePageIndices();
		
		// Set new item margin
		Rect globalRect = ImageDots.GetLocalRect();
		// Shifts the dot strip right by half of the unused width to keep it centered: a local
		// width of 200 and a relative width of 0.4 give 200 × 0.6 × 0.5 = 60.
		float centerOffset = globalRect.width * (1 - ImageDots.GetRectTransform().width) * 0.5f;
		CanvasDots.SetXMin(CanvasDots.GetLocalRect().xMin + centerOffset);
		
		TrackSwipe.RecalcPageModels();
		CanvasDots.VisibleGroup = true;
		
		if (SelectedTrack != null)
		{
			MoveToTrack(SelectedTrack);
		}
	}
	
	/// <summary>
	/// Animates to the track's page when a swipe controller exists and records the selection; a
	/// track with no page is ignored.
	/// </summary>
	private void MoveToTrack(TrackMenuItem trackControl)
	{
		Client.Logger.Log(LogCat.MENU, "move to track: " + trackControl.TrackName());
		TrackPage selectedPage = Pager.GetPageForTrack(trackControl);
		
		if (selectedPage != null)
		{
			if (TrackSwipe != null)
			{
				TrackSwipe.StartAnimation(selectedPage.PageCanvas());
			}
			SelectedTrack = trackControl;
		}
	}

	/// <summary>
	/// Announces the newest started track only once, because its name is kept in
	/// LastActivatedTracks. It is selected with a toast only if it differs from the selected track,
	/// and clearing the step cancels any pending start.
	/// </summary>
	private void ShowLatestActivateTrack()
	{
		TrackMenuItem trackControl = this.FindLastActivatedTrack();
		if (trackControl != null)
		{
			bool wasActivated = this.UserConfig.LastActivatedTracks.Contains(trackControl.TrackName());
			if (!wasActivated)
			{
				this.UserConfig.LastActivatedTracks.Add(trackControl.TrackName());
				
				if (!trackControl.TrackName().Equals(this.UserConfig.SelectedTrack))	// select track for new track(s)
				{
					this.UserConfig.TrackName = trackControl.TrackName();
					this.MoveToTrack(trackControl);
					
					this._OnTrackConfirmationStep = StartMode.None;
					
					string toastText = Localizer.Get("StateMessage.NewTrackMessage");
					toastText = toastText.Replace("%track%", Localizer.Get(trackControl.TrackName()));
					
					StateToast toast = State.GetState<StateToast>();
					toast.Visiblity = 4f;
					base.SwitchStateAdditive<StateToast>().Text.SetText(toastText);
				}
			}
		}
	}

	/// <summary>
	/// Refresh, called from the pager's action coroutine, also comes here. After the initial
	/// requests, a pending tournament switch starts the online flow; otherwise tracks are activated
	/// once the pager is active.
	/// </summary>
	private void CheckTopBarState()
	{
		if (!this._LoadedSubMenus)
		{
			return;
		}
		
		if (State.GetState<ModeGameRace>().SwitchToTournament)
		{
			this.StartOnlineGame();
			return;
		}
		
		if (!this.Pager.IsActive())
		{
			return;
		}
		
		this.ActivateTracks();
	}

	/// <summary>
	/// These values are only compared with each other; OnTrackStarted maps them to different
	/// RaceType numbers.
	/// </summary>
	private enum StartMode
	{
		None = -1,
		Training = 0,
		Qualifying = 1,
		Tournament = 2
	}
}
