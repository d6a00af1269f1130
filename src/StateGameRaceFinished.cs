/*
 * Drives what happens after the finish line, in a fixed order. OnEnter queues one pending action
 * that calls CheckMenuIsLoaded after GetDuelDelay seconds, and UpdateOrdered can fire it early.
 * The first pass of CheckMenuIsLoaded notifies the ad manager and handles the ghost. For a race
 * that is neither training nor a replay, it then opens the send-game child and returns, and
 * OnSendGameFinished calls it again on success. Later passes bind the layout and open the bonus
 * message or the summary; the summary's finished animation queues the switch to the ranking tab.
 * OnExit resets every per-race flag so the next entry starts fresh.
 */
using System;
using System.Collections.Generic;
using Magic.Gui.Unity;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using Magic.Game.Common.User;
using UnityEngine;
using Client;
using Canvas = Magic.Gui.Unity.Controls.Canvas;
using Logger = Client.Logger;

/// <summary>
/// After-race screen. It parks the player camera on EndCamera and waits for a press. It then
/// stores a better training ghost, sends the result unless this is training or a replay, and
/// opens the summary and then the ranking tab.
/// </summary>
public class StateGameRaceFinished : StateGameMenuBar
{
	/// <summary>
	/// Only the first entry is read: OnShown hands it to the summary as its message unless the
	/// track is an extra track. OnExit empties the list.
	/// </summary>
	public List<string> QualifiedMessages = new List<string>();

	public string BestTimeMessage;

	/// <summary>
	/// When not empty, ShowBonusCodeMessage shows it once in place of opening the summary and then
	/// empties it. OnExit empties it as well.
	/// </summary>
	public string BonusCode;

	public Button ButtonBack, ButtonReplay, ButtonSettings, ButtonRestart;

	/// <summary>
	/// UpdateOrdered copies this canvas's Y position onto the shown tab's canvas every frame.
	/// </summary>
	public Canvas CanvasCats, CanvasContainer;

	public RadioButton RadioButtonRanking, RadioButtonSummary;

	public List<int> StatusList;

	/// <summary>
	/// The race camera's parent before OnEnter moved it under EndCamera. OnExit reattaches the
	/// camera to it.
	/// </summary>
	private Transform mTargetEndParent;
	/// <summary>
	/// Stays false until a frame without a press is seen, so a press still held from the race
	/// cannot skip the wait at once.
	/// </summary>
	private bool mHasMovedCamera;
	/// <summary>
	/// Makes DuelAction_ShowResult open the summary only once per entry.
	/// </summary>
	private bool mHasShownResult;
	/// <summary>
	/// Makes the once-only part of CheckMenuIsLoaded (ad call, ghost handling, result send) run
	/// once per entry.
	/// </summary>
	private bool mHasStartedLoading;
	private Hud mHud;
	private AdManagerIga mAdManagerIga;
	private bool mIsExtraTrack = false;
	/// <summary>
	/// OnEnter sets it to true, so the first summary shown gets OpenLastSummary false. OnShown then
	/// clears it, so every later showing gets true.
	/// </summary>
	private bool mHasSkippedSummary = false;
	private Transform mPlayerCamera;
	private ModeGameRace mModeGameRace;
	/// <summary>
	/// True only for RaceType.TRAINING; SetGhostIfImproved stores a ghost only in that case.
	/// </summary>
	private bool mIsTrainingMode;

	protected bool IsBackHandled;

	private StateTopBar mTopBar;

	/// <summary>
	/// Root canvas of the tab being shown (ranking or summary), or null when neither is shown.
	/// </summary>
	private Canvas mCurrentCanvas;

	/// <summary>
	/// Queue of timed actions. Only the head is updated in a frame, and it is removed once its
	/// Update returns true.
	/// </summary>
	private List<StateGameRaceFinishedDuel.PendingAction> mDuelActionList = new List<StateGameRaceFinishedDuel.PendingAction>();

	/// <summary>
	/// Runs when a child state is shown. The summary's flags are written before the base call. The
	/// content canvas and the checked radio button then follow the shown tab, and any other child
	/// hides the content.
	/// </summary>
	protected override void OnShown(State state)
	{
		if (state is StateGameRaceSummary)
		{
			State.Get<StateGameRaceSummary>().MakeModal = false;
			State.Get<StateGameRaceSummary>().OpenLastSummary = !mHasSkippedSummary;
			mHasSkippedSummary = false;
			if (QualifiedMessages.Count > 0 && !mIsExtraTrack)
			{
				State.Get<StateGameRaceSummary>().Message = QualifiedMessages[0];
				
			}
		}

		base.OnShown(state);

		if (state is StateGameRaceRanking)
		{
			CanvasContent.IsVisible = true;
			
			RadioButtonRanking.Check(true);

			mCurrentCanvas = State.Get<StateGameRaceRanking>().CanvasRankingRoot;
	
		}
		else if (state is StateGameRaceSummary)
		{
			CanvasContent.IsVisible = true;

			RadioButtonSummary.Check(true);

			mCurrentCanvas = State.Get<StateGameRaceSummary>().CanvasSummary;
		}
		else
		{
			CanvasContent.IsVisible = false;
			
			mCurrentCanvas = null;
		}

		// Each newly shown child starts with its back press not yet handled.
		IsBackHandled = false;
	}

	/// <summary>
	/// Target tab for a back press. It is null in a replay, the ranking when its radio button is
	/// checked, and otherwise the summary, including when RadioButtonRanking is not bound yet.
	/// </summary>
	private State GetNextState()
	{
		if (mModeGameRace.IsReplay)
			return null;

		if (RadioButtonRanking != null && RadioButtonRanking.IsChecked())
			return State.Get<StateGameRaceRanking>();
		else
			return State.Get<StateGameRaceSummary>();
	}

	/// <summary>
	/// There are three cases. When the shown child already is the target tab, back goes through the
	/// parameterless restart handler to the race start menu. When TryHandleBack reports true, it
	/// switches to the target tab, or does nothing in a replay. Otherwise it goes through the
	/// parameterless back handler, which also ends at the start menu.
	/// </summary>
	protected override void OnBackPressed()
	{
		State nextState = GetNextState();
		if (GetCurrentState() == nextState)
		{
			RunDeferred(new System.Action(ButtonRestart_OnClick), true);
		}
		else if (TryHandleBack())
		{
			if (nextState != null)
				ChangeToState(nextState);
		}
		else
		{
			RunDeferred(new System.Action(ButtonBack_OnClick), true);
		}
	}

	/// <summary>
	/// On a send error the state jumps straight to the race start menu. On success
	/// CheckMenuIsLoaded runs again; it is now past its once-only part, so it shows the menu.
	/// </summary>
	public override void OnSendGameFinished(ControlNode state)
	{
		base.OnSendGameFinished(state);

		// If state is network transfer and it is successful, go to next state
		if (state is StateGameRaceSendGame)
		{
			if ((state as StateGameRaceSendGame).HadError)
			{
				ChangeToStateImmediately(State.Get<StateGameRaceStartMenu>());
			}
			else
			{
				CheckMenuIsLoaded();
			}
		}

	}

	public override void OnExit()
	{
		State.Get<MenuBarManager>().UnregisterState(this);

		base.OnExit();

		QualifiedMessages.Clear();

		BonusCode = string.Empty;
		mHasMovedCamera = false;
		BestTimeMessage = null;
		
		IsBackHandled = false;
		mHasShownResult = false;
		mHasStartedLoading = false;

		// The kept layout shows no tab until the next entry opens one.
		if (CanvasContent != null)
			CanvasContent.IsVisible = false;

		// Drops any pending timed actions so none of them fires after the state has left.
		mDuelActionList.Clear();

		// Restore the camera target
		if (mPlayerCamera != null && mTargetEndParent != null)
		{
			mPlayerCamera.parent = mTargetEndParent;
		}

		// Cleared so that a later exit after an entry without EndCamera does not reparent a stale
		// transform.
		mPlayerCamera = null;
		mTargetEndParent = null;
	}

	public override void OnEnter()
	{
		// Queues one idle action with GetDuelDelay() as its delay that opens the menu.
		// UpdateOrdered fires it early on a press.
		base.OnEnter();

		AlwaysReceiveKeyEscEvent = true;

		mModeGameRace = State.Get<ModeGameRace>();
		mAdManagerIga = State.Get<AdManagerIga>();
		mTopBar = State.Get<StateTopBar>();
		mCurrentCanvas = null;

		State.Get<MenuBarManager>().RegisterState(this);

        mIsTrainingMode = mModeGameRace.CurrentRaceType == RaceType.TRAINING;

		mHud = State.Get<Hud>();

		// True until the first summary is shown; see OnShown.
		mHasSkippedSummary = true;
		mIsExtraTrack = false;

		// Duels and private tournaments skip the track lookup, so they never count as extra
		// tracks.
		if (!mModeGameRace.IsDuel && !mModeGameRace.IsPrivateTournament)
		{
			StateGameMenuTrackSelection menuTrackSelection = State.Get<StateGameMenuTrackSelection>();
			mIsExtraTrack = menuTrackSelection.SelectedTrack.GetCachedTrackData().IsExtraTrack();
		}

		// Show the hud
		GetState<Hud>().SetState(Hud.HudState.FINISHED);

		// We will show the end race camera now
		GameObject endCamera = GameObject.Find("EndCamera");
		// Without an EndCamera object the camera stays where it is, and OnExit has nothing to
		// restore.
		if (endCamera != null)
		{
			mModeGameRace.RaceWorld.ClearGhostReplayInput();
			mModeGameRace.RaceWorld.TargetCamera.GetComponent<TargetCameraBase>().Pause = true;

			mPlayerCamera = mModeGameRace.RaceWorld.TargetCamera.transform;
			// The parent is saved before reparenting so OnExit can restore it. Zero local
			// position, identity rotation and unit scale make the camera take EndCamera's
			// placement exactly.
			mTargetEndParent = mPlayerCamera.parent;

			mPlayerCamera.parent = endCamera.transform;
			mPlayerCamera.localPosition = Vector3.zero;
			mPlayerCamera.localRotation = Quaternion.identity;
			mPlayerCamera.localScale = Vector3.one;
		}

		// add idle state
		mDuelActionList.Add(new StateGameRaceFinishedDuel.PendingAction(true, () => CheckMenuIsLoaded(), GetDuelDelay()));
	}

	/// <summary>
	/// Seconds before the menu opens on its own; subclasses may return a different delay.
	/// </summary>
	protected virtual float GetDuelDelay()
	{
		return 5f;
	}

	/// <summary>
	/// After a skip press has set IsGuiActionKeyBlocked, this check only clears the flag and skips
	/// the base check, leaving disableInput as it was passed in.
	/// </summary>
	public override void HandleKeyBlockCheck(ref bool disableInput)
	{
		if (IsGuiActionKeyBlocked)
		{
			IsGuiActionKeyBlocked = false;
			return;
		}

		base.HandleKeyBlockCheck(ref disableInput);
	}

	public override void HandleEscKey(ref bool validEvent)
	{
		// block the esc key while facebook or webview are open
		if(State.Get<WebViewPluginManager>().IsActive()) 
		{
			validEvent = false;
			return;
		}
		
		// A key block left by a skip press swallows this Esc and is cleared.
		if (IsGuiActionKeyBlocked)
		{
            IsGuiActionKeyBlocked = false;
			return;
		}

		// Esc does nothing until CheckMenuIsLoaded has made the menu bar visible.
		if (!CanvasMenuBar.IsVisible)
			return;

		validEvent = true;
		OnBackPressed();
	}

	/// <summary>
	/// Records in IsBackHandled that the base class took the back press; OnShown and OnExit clear
	/// it again.
	/// </summary>
	protected override bool TryHandleBack()
	{
		if (base.TryHandleBack())
		{
			IsBackHandled = true;
			return true;
		}

		return false;
	}

	/// <summary>
	/// Runs every frame. A press can fire the head pending action early; otherwise the head action
	/// advances its own timer.
	/// </summary>
	public override void UpdateOrdered()
	{
		base.UpdateOrdered();

		// actions
		StateGameRaceFinishedDuel.PendingAction currentDuelAction = null;

		// Only the head of the queue is looked at in a frame.
		if (mDuelActionList.Count > 0)
		{
			currentDuelAction = mDuelActionList[0];
		}

		// check for a press
		if (!RuntimeFlags.PressInput.IsPressed())
		{
            // The camera counts as moved once a frame without a press has been seen.
            mHasMovedCamera = true;
		}
		else
		{
			if (mHasMovedCamera)
			{
				// On a press after that, the head action fires at once and the whole
				// list is dropped. mHasMovedCamera stays set, so any action queued later, such as
				// the ranking step, also fires at once while the press is held.
				if (currentDuelAction != null)
				{
					// hack, avoid leaving state block state issue
					IsGuiActionKeyBlocked = HasBlockingChild();

					currentDuelAction.Fire();

					mDuelActionList.Clear();
					
					currentDuelAction = null;
				}
			}
		}
		
		// check menu disable
		if (!IsDisabledByModalState)
		{
			// stack update
			if (currentDuelAction != null)
			{
				// The head advances only while no modal state disables this one. When a press has
				// just fired it, the reference is null and nothing advances this frame. A finished
				// head is removed, and the next action starts on the following frame.
				bool finished = currentDuelAction.Update();

				if (finished)
				{
					mDuelActionList.RemoveAt(0);
				}
			}
		}
				
		// move the cats
		if (CanvasContainer != null && mCurrentCanvas != null)
		{
            // Keeps the shown tab at the container's height, so the tab follows the container as
            // it moves.
            mCurrentCanvas.SetPositionY(CanvasContainer.GetPosition().y);
		}
	}

	/// <summary>
	/// Lets TryHandleBack close an open layer first, ignoring its result, then switches to the
	/// restart state.
	/// </summary>
	protected void RestartRace()
	{
		TryHandleBack();

		ChangeToState<StateGameRaceRestart>();
	}

	/// <summary>
	/// Loads the layout, wires the buttons and disables restart for a private tournament with no
	/// starts left. Both canvases start hidden, and CheckMenuIsLoaded shows them right after this
	/// call.
	/// </summary>
	protected virtual void BindControls()
	{
		SetLayout(GuiReader.GetGuiBuilder(this, "StateGameRaceFinished", null));
		
		CheckControlConstraint();
		
		ButtonRestart.OnClicked = new System.Action<Button>(this.ButtonRestart_OnClick);

		ButtonRestart.SetEnabled(!DoesRestartHaveNoTriesLeft());

		ButtonReplay.OnClicked = new System.Action<Button>(this.ButtonReplay_OnClick);

		ButtonBack.OnClicked = new System.Action<Button>(this.ButtonBack_OnClick);
		ButtonSettings.OnClicked = new System.Action<Button>(this.ButtonSettings_OnClick);

		RadioButtonRanking.OnClicked = new System.Action<Button>(this.RadioButtonRanking_OnClick);
		RadioButtonSummary.OnClicked = new System.Action<Button>(this.RadioButtonSummary_OnClick);

		CanvasContent.IsVisible = false;
		CanvasMenuBar.IsVisible = false;
	}

	/// <summary>
	/// Built on first use and shared by every instance of the class.
	/// </summary>
	private static Predicate<ControlNode> sBlockMessagesPredicate;
	/// <summary>
	/// True while a message, post or send-game child is open; CheckMenuIsLoaded returns early in
	/// that case.
	/// </summary>
	protected virtual bool HasBlockingState()
	{
		if (sBlockMessagesPredicate == null) 
		{
			sBlockMessagesPredicate = delegate(ControlNode other) {
				return other is StateMessage || other is StateFbPost || other is StateGameRaceSendGame;
			};
		}

		return FindChild(sBlockMessagesPredicate) != null;
	}

	protected virtual void ShowMessage(string message)
	{
		GetState<StateMessage>().Text.SetText(message);
	}

	/// <summary>
	/// Puts the code in place of [bonuscode] in the localized label, so "Code: [bonuscode]" with
	/// code "X1" gives "Code: X1". A missing or empty label shows the bare code. It returns false
	/// and shows nothing when BonusCode is empty.
	/// </summary>
	protected virtual bool ShowBonusCodeMessage()
	{
		if (!string.IsNullOrEmpty (BonusCode)) 
		{
			string qualified = Localizer.Get("LabelBonuscodeMessage", null); 
			if (!string.IsNullOrEmpty(qualified))
			{
				qualified = qualified.Replace ("[bonuscode]", BonusCode);
			}
			else 
			{
				qualified = BonusCode;
			}

			ShowMessage(qualified);
			
			// Only show the message once
			BonusCode = string.Empty;
			return true;
		}
		return false;
	}

	/// <summary>
	/// Only a private tournament can run out: the result is true when the profile has zero starts
	/// left for the current tournament id.
	/// </summary>
	private bool DoesRestartHaveNoTriesLeft()
	{
		bool hasNoTriesLeft = false;

		ModeGameRace mode = State.Get<ModeGameRace>();
		if (mode.IsPrivateTournament)
		{
			bool canStart = State.Get<ProfileManager>().CurrentProfile.StartsLeft (mode.CurrentTournamentId) > 0;
			hasNoTriesLeft = !canStart;
		}

		return hasNoTriesLeft;
	}

	// param ? replay
	private void GoToRacing(bool replay)
	{
		// A replay hands the player's recorded run and ranking info to the replay start state.
		// Otherwise the state goes back to the race start menu.
		TryHandleBack ();

		if(replay)
		{
			var mode = State.Get<ModeGameRace>();
			var modeReplay = State.Get<StateGameRaceStartReplay>();
			modeReplay.ReplayData = mode.RaceWorld.GetPlayerRecorder().Replay;
			modeReplay.RankInfo = mode.RaceInfo.PlayerRankingInfo;
			ChangeToState<StateGameRaceStartReplay>();
		}
		else
		{
			ChangeToState<StateGameRaceStartMenu>();
		}
	}

	/// <summary>
	/// In training, a run is compared with the stored ghost for the same track, weather and mode.
	/// When the leading race mode's origin type is FRONT, a larger total time counts as better;
	/// otherwise a smaller one does. With a stored 62.0 and a run of 60.5 in a non-FRONT mode the
	/// run is kept. Any run counts when no ghost is stored. An improved run is serialized into the
	/// offline profile, and the profile is saved.
	/// </summary>
	private void SetGhostIfImproved()
	{
		if (mModeGameRace.IsReplay)
			return;
		if (!mIsTrainingMode)
		{
			State.Get<GameDataManager>().NeedsCompetitionRanks = true; //gets the friend and everyone indexes for comparison on the finished screen
			return;
		}

		var playerReplay = mModeGameRace.RaceWorld.GetPlayerRecorder().Replay;

		XmlGameOfflineProfile profile = (XmlGameOfflineProfile)State.Get<OfflineProfileManager>().CurrentProfile;

		XmlGameOfflineProfile.GhostDataPair existingBest = profile.GetTrainingGhost(mModeGameRace.CurrentTrackName, mModeGameRace.CurrentWeather, mModeGameRace.CurrentGameMode);

		bool improved = existingBest == null;
		if (existingBest != null)
		{
			if (mModeGameRace.RaceWorld.GetRaceModeScoreSorter()[0].GetRaceMode().GetOriginType() == ModeRace.RaceModeOriginType.FRONT)
				improved = playerReplay.TotalFinalTime() > existingBest.Time;
			else
				improved = playerReplay.TotalFinalTime() < existingBest.Time;
		}

		Logger.Log(LogCat.GAMEPLAY, "training, better existing best = " + improved + " existingBest = " + (existingBest != null ? "ok" : "null"));

		if (improved)
		{
			XmlGameOfflineProfile.GhostDataPair ghost = new XmlGameOfflineProfile.GhostDataPair()
			{
				Data = playerReplay.CreateSerializedString(),
				Track = mModeGameRace.CurrentTrackName,
				Weather = mModeGameRace.CurrentWeather,
				GameMode = mModeGameRace.CurrentGameMode,
				Time = playerReplay.TotalFinalTime()
			};

			profile.SetTrainingGhost(ghost);
			Logger.Log(LogCat.GAMEPLAY, "saving a training ghost");

			Logger.Log(LogCat.GAMEPLAY, "saving a training ghost: " + mModeGameRace.CurrentTrackName + " weather = " + mModeGameRace.CurrentWeather + " game mode = " + mModeGameRace.CurrentGameMode);
			State.Get<OfflineProfileManager>().SaveProfile();
		}
	}

	/// <summary>
	/// Opens the summary once per entry and asks it to call DuelAction_ShowDuel when its animation
	/// ends.
	/// </summary>
	private void DuelAction_ShowResult()
	{
		if (mModeGameRace.IsReplay)
			return;

		if (!mHasShownResult)
		{
			mHasShownResult = true;
			
			State.Get<StateGameRaceSummary>().CallbackFinishedAnimation = new System.Action(DuelAction_ShowDuel);
			
			ChangeToState(State.Get<StateGameRaceSummary>());
		}
	}

	/// <summary>
	/// Queues the ranking switch with a 2-second delay. Like any queued action, it fires at once on
	/// a press after the camera flag is set.
	/// </summary>
	private void DuelAction_ShowDuel()
	{
		mDuelActionList.Add(new StateGameRaceFinishedDuel.PendingAction(false, new System.Action(DuelAction_ShowRanking), 2.0f));
	}

	private void DuelAction_ShowRanking()
	{
		if (mModeGameRace.IsReplay)
			return;

		ChangeToState(State.Get<StateGameRaceRanking>());
	}

	/// <summary>
	/// Returns at once while the top bar is active. Training and replay runs skip the send and go
	/// straight on. After that it returns while a blocking child is open; otherwise it binds the
	/// layout, shows both canvases and hides the hud. A replay then keeps only the menu bar.
	/// </summary>
	private void CheckMenuIsLoaded()
	{
		if (mTopBar.IsActive())
		{
			return;
		}

		if (!mHasStartedLoading)
		{
			mAdManagerIga.OnFinishRace();

			mHasStartedLoading = true;

			SetGhostIfImproved();

            bool replayMode = mModeGameRace.IsTraining || mModeGameRace.IsReplay;
            if (!replayMode)
			{
			    GetState<StateGameRaceSendGame>();
				return;
			}
		}

		if (HasBlockingState())
			return;

		// toggle menus
		BindControls();

		CanvasContent.IsVisible = true;
		CanvasMenuBar.IsVisible = true;

		GetState<StateTopBar>();

		mHud.HideAllObjects();

		if (mModeGameRace.IsReplay)
		{
			CanvasMenuBar.IsVisible = true;

			// Don't show any "stats" in the replay
			CanvasContent.IsVisible = false;
	
		}
		else
		{
			// When a bonus code is shown, the summary is not opened here.
			if (!ShowBonusCodeMessage())
			{
				DuelAction_ShowResult();
			}
		}
	}

	private void ButtonRestart_OnClick()
	{
		GoToRacing(false);
	}

	private void ButtonBack_OnClick()
	{
		GoToRacing(false);
	}

	/// <summary>
	/// Button clicks go through RunDeferred to RestartRace, which goes to the restart state. The
	/// parameterless overload used by the back key goes to the start menu instead.
	/// </summary>
	private void ButtonRestart_OnClick(Button o)
	{
		RunDeferred(new System.Action(ButtonRestart_Coroutine), true);
	}

	private void ButtonReplay_OnClick(Button o)
	{
		RunDeferred(new System.Action(ButtonReplay_Coroutine), true);
	}

	private void ButtonBack_OnClick(Button o)
	{
		OnBackPressed();
	}

	private void ButtonSettings_OnClick(Button o)
	{
		ChangeToState(State.Get<StateGameOptions>());
	}

	/// <summary>
	/// The radio buttons only switch tabs; OnShown then updates the checked button and the tracked
	/// canvas.
	/// </summary>
	private void RadioButtonRanking_OnClick(Button o)
	{
		ChangeToState(State.Get<StateGameRaceRanking>());
	}

	private void RadioButtonSummary_OnClick(Button o)
	{
		ChangeToState(State.Get<StateGameRaceSummary>());
	}

	private void ButtonRestart_Coroutine()
	{
		RestartRace();
	}

	private void ButtonReplay_Coroutine()
	{
		GoToRacing(true);
	}

}
