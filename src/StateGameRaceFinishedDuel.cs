using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// End-of-race screen for duel races. It waits for the game to load, sends the duel result through
/// StateGameRaceSendDuel, then builds the layout and walks through the summary, duel display and
/// ranking tabs on timed steps.
/// </summary>
public class StateGameRaceFinishedDuel : StateGameMenuBar
{
    #region Public members
    public Magic.Gui.Unity.Controls.Button ButtonBack;
    public Magic.Gui.Unity.Controls.Button ButtonHome;
    [OptionalField]
    public Magic.Gui.Unity.Controls.Button ButtonNewFriendDuel;
    [OptionalField]
    public Magic.Gui.Unity.Controls.Button ButtonNextDuel;
    [OptionalField]
    public Magic.Gui.Unity.Controls.Button ButtonNextFriendDuel;
    [OptionalField]
    public Magic.Gui.Unity.Controls.Button ButtonNextReplay;
    public Magic.Gui.Unity.Controls.Button ButtonReplay;
    public Magic.Gui.Unity.Controls.Button ButtonSettings;
    [OptionalField]
    public Magic.Gui.Unity.Controls.Canvas CanvasNextDuelReplay;
    /// <summary>
    /// Set by StateGameRaceSendDuel before this state reads it. Show derives the won flag and
    /// hasFriendDuelResult from it, and Hide resets it to null.
    /// </summary>
    public Api.Requests.SendFriendDuelRequest.FriendDuelResult FriendDuelResult;
    [OptionalField]
    public Magic.Gui.Unity.Controls.Label LabelInvitations;
    [OptionalField]
    public Magic.Gui.Unity.Controls.RadioButton RadioButtonDuelDisplay;
    [OptionalField]
    public Magic.Gui.Unity.Controls.RadioButton RadioButtonRanking;
    [OptionalField]
    public Magic.Gui.Unity.Controls.RadioButton RadioButtonSummary;
    public List<int> StatusList;
    #endregion

    #region Protected members
    [OptionalField]
    public Magic.Gui.Unity.Controls.Canvas CanvasContainer;
    #endregion

    #region Private members
    private Transform mFadeBackupParent;
    /// <summary>
    /// Canvas of the state currently shown in the content area
    /// </summary>
    private Magic.Gui.Unity.Controls.Canvas mContentCanvas;
    /// <summary>
    /// True when the pending action has to be fired as soon as the player presses again
    /// </summary>
    protected bool isPendingDismiss = false;
    /// <summary>
    /// Edition data for the game
    /// </summary>
    protected XmlAppEdition appEdition;
    protected bool isPlayingFinish;
    /// <summary>
    /// True if the summary has been drawn
    /// </summary>
    private bool mFbPostDrawn = false;
    /// <summary>
    /// True once the ads and the duel sending have been triggered
    /// </summary>
    private bool mIsMenusConnected = false;
    /// <summary>
    /// Reference to the Hud where to disable components.
    /// </summary>
    protected Hud hud;
    /// <summary>
    /// True if we need to open the summary when switching to ranking or other
    /// </summary>
    private bool mOpenLastSummary;
    /// <summary>
    /// True if the the finished duel is private and succeed
    /// </summary>
    protected bool hasFriendDuelResult = false;
    /// <summary>
    /// True if the current duel is a public duel (opposite = private)
    /// </summary>
    protected bool isPublicDuel = false;
    protected bool isRaceRestarting;
    /// <summary>
    /// Original parent of the race camera
    /// </summary>
    protected Transform originalCameraParent;
    /// <summary>
    /// Reference to this game mode
    /// </summary>
    protected ModeGameRace raceMode;
    /// <summary>
    /// Contains the message displayed in the summary when the duel is made between 2 friends
    /// </summary>
    protected string summaryMessage;
    /// <summary>
    /// Top bar state
    /// </summary>
    private State mPreviouslyCalledState;
    /// <summary>
    /// Delayed actions waiting to be performed
    /// </summary>
    private List<PendingAction> mPendingActions = new List<PendingAction>();
    #endregion

    #region Overrided methods
    /// <summary>
    /// The old state passed in selects which tab becomes the content area. Any other state hides
    /// the content canvas and clears mContentCanvas, so UpdateOrdered stops applying the screen
    /// offset.
    /// </summary>
    protected override void ShowStateScreen(State oldState)
    {
        // The home button shows only while a result tab is open. Any other screen, such as the
        // options, shows the back button so the player can return to the tabs.
        bool isLeftMenu =
            oldState is StateGameRaceSummary ||
            oldState is StateGameRaceDuelDisplay ||
            oldState is StateGameRaceRanking;

        // Back and home buttons
        ButtonHome.MVisible = isLeftMenu;
        ButtonBack.MVisible = !isLeftMenu;

        //update dynamically according to mode
        if (oldState is StateGameRaceSummary)
        {
            State.GetState<StateGameRaceSummary>().Message = summaryMessage;
            State.GetState<StateGameRaceSummary>().MakeModal = false;
            // The first summary shown after Show gets OpenLastSummary false, because
            // mOpenLastSummary starts true. Every later summary gets true, since the flag is
            // cleared on the next line.
            State.GetState<StateGameRaceSummary>().OpenLastSummary = !mOpenLastSummary;
            mOpenLastSummary = false;
        }
        else if (oldState is StateGameRaceDuelDisplay)
        {
            State.GetState<StateGameRaceDuelDisplay>().FriendDuelResult = FriendDuelResult;
            State.GetState<StateGameRaceDuelDisplay>().CallbackRevenge = OnButtonActionRevengePressed;
        }

        // Update menu bar data
        base.ShowStateScreen(oldState);

        // Others
        if (oldState is StateGameRaceRanking)
        {
            CanvasContent.MVisible = true;
            RadioButtonRanking.SetPressed(true);
            mContentCanvas = State.GetState<StateGameRaceRanking>().CanvasRankingRoot;
        }
        else if (oldState is StateGameRaceSummary)
        {
            CanvasContent.MVisible = true;
            if (RadioButtonSummary != null)
            {
                RadioButtonSummary.SetPressed(true);
            }
            mContentCanvas = State.GetState<StateGameRaceSummary>().CanvasSummary;
        }
        else if (oldState is StateGameRaceDuelDisplay)
        {
            CanvasContent.MVisible = true;
            RadioButtonDuelDisplay.SetPressed(true);
            mContentCanvas = State.GetState<StateGameRaceDuelDisplay>().CanvasDisplay;
        }
        else
        {
            CanvasContent.MVisible = false;
            mContentCanvas = null;
        }

    }
    /// <summary>
    /// Reopens the tab that matches the pressed radio button when a menu bar state can be popped.
    /// If nothing is popped, it goes home once the current animation ends.
    /// </summary>
    protected override void ReturnToMenu()
    {
        State oldState = GetNewLeftState();

        if (PopMenuBarState())
        {
            if (oldState != null)
            {
                this.ShowStateScreen(oldState);
            }

            // The content stays hidden during a replay, matching what DrawNextState does for
            // replays.
            if (CanvasContent != null && !GetState<ModeGameRace>().IsReplay)
            {
                CanvasContent.MVisible = true;
            }
            ButtonHome.MVisible = true;
            ButtonBack.MVisible = false;
        }
        else
        {
            this.CallAfterAnimation(GoHome, true);
        }
    }
    /// <summary>
    /// On reception of an event received from a sibling state
    /// </summary>
    /// <param name="o"></param>
    public override void HandleSendDuelResult(ControlNode o)
    {
        base.HandleSendDuelResult(o);

        StateGameRaceSendDuel siblingEvent = o as StateGameRaceSendDuel;
        if (siblingEvent != null)
        {
            if (siblingEvent.HadError)
            {
                // Duel request failed, so go back to previous state
                State.GetState<StateGameMenuDuel>().NextDuelInfo = new StateGameMenuDuel.DuelInfo(
                    GetState<ModeGameRace>().CurrentRaceType, false, false);
                State.GetState<ModeGameMenu>().ChangeState(State.GetState<StateGameMenuDuel>());
                // ReturnToMenu on ModePlay is only needed when no loading screen is already
                // active.
                if (!State.GetState<StateLoading>().IsActiveInHierarchy())
                {
                    State.GetState<ModePlay>().ReturnToMenu();
                }
            }
            else
            {
                // Send duel is finished, so show the race
                DrawNextState();
            }
            return;
        }

    }
    /// <summary>
    /// Resets the per-race flags and puts the race camera back under its original parent, with an
    /// identity local transform. Show had moved the camera under the end camera.
    /// </summary>
    public override void Hide()
    {
        GetState<MenuBarManager>().UnregisterState(this);
        DestroyThis();
        base.Hide();

        // Reinitialize global variables to prevent memory leaks
        mFbPostDrawn = false;
        mIsMenusConnected = false;
        isPendingDismiss = false;
        FriendDuelResult = null;
        if (mFadeBackupParent != null && originalCameraParent != null)
        {
            mFadeBackupParent.parent = originalCameraParent;
            mFadeBackupParent.localPosition = Vector3.zero;
            mFadeBackupParent.localRotation = Quaternion.identity;
            mFadeBackupParent.localScale = Vector3.one;
        }
        mFadeBackupParent = null;
        originalCameraParent = null;
    }
    /// <summary>
    /// A friend result broadcast by StateGameRaceSendDuel marks the duel as finished. It clears the
    /// "Sent" summary message and turns the duel into a challenge.
    /// </summary>
    public override void ProcessObject(object message, ref bool returnCloseNewState)
    {
        base.ProcessObject(message, ref returnCloseNewState);

        // Check if message is sended from specific modal state
        if (message is StateGameRaceSendDuel.DuelMessage)
        {
            StateGameRaceSendDuel.DuelMessage result = message as StateGameRaceSendDuel.DuelMessage;
            if (result.hasFriendResult)
            {
                hasFriendDuelResult = true;
                summaryMessage = null;

                // Create duel with opponent challenge
                raceMode.Duel.IsChallenge = true;
            }
        }
    }
    /// <summary>
    /// Resets the pending steps and tab state for a new race end. It then queues DrawNextState, to
    /// run after 5 seconds or as soon as the player presses.
    /// </summary>
    public override void Show()
    {
        base.Show();

        // Prepare state for closing
        AlwaysReceiveKeyEscEvent = true;

        // Define state variables
        mPendingActions.Clear();
        mOpenLastSummary = true;
        mContentCanvas = null;
        ModeGameRace mode = GetState<ModeGameRace>();
        appEdition = GetState<GameArgumentsBase>().Edition;
        GetState<MenuBarManager>().RegisterState(this);
        mPreviouslyCalledState = State.GetState<StateTopBar>();
        raceMode = mode;
        hud = GetState<Hud>();
        isPublicDuel = raceMode.CurrentRaceType == Magic.Game.Common.User.RaceType.DUEL_PUBLIC;
        // A friend result counts only for private duels. In public duels the challenge flag is
        // always true.
        hasFriendDuelResult = !isPublicDuel && FriendDuelResult != null;
        raceMode.Duel.IsChallenge = (isPublicDuel || hasFriendDuelResult);
        if (FriendDuelResult != null)
        {
            raceMode.Duel.IsWon = FriendDuelResult.Won;
            State.GetState<StateGameMenuFriendDuel>().UpdateScores(raceMode.Duel.IsWon);
        } 
        summaryMessage = null;
        if (!isPublicDuel)
        {
            // A private duel with no result yet shows the localized "Sent" message. Any "%p%" in
            // it is later replaced with the opponent's nickname.
            summaryMessage = hasFriendDuelResult ? null : Client.Localizer.Get("StateGameRaceFinishedDuel.Sent");
        }

        // Show Hud AND Display result
        PushState<Hud>().SetState(Hud.HudState.FINISHED);

        // Move TargetCamera1 to IndicateResult camera to show the end
        GameObject endCameraGameObject = GameObject.Find("EndCamera");
        // The end camera view is optional. Without an "EndCamera" object, the race camera stays
        // where it is and Hide has nothing to restore.
        if (endCameraGameObject != null)
        {
            raceMode.RaceWorld.Interpreter();
            // The target camera is paused before it is reparented, so it does not keep following
            // its target and move away from the end camera's position.
            raceMode.RaceWorld.TargetCamera.GetComponent<TargetCameraBase>().Pause = true;
            mFadeBackupParent = raceMode.RaceWorld.TargetCamera.transform;
            originalCameraParent = mFadeBackupParent.parent;
            mFadeBackupParent.parent = endCameraGameObject.transform;
            mFadeBackupParent.localPosition = Vector3.zero;
            mFadeBackupParent.localRotation = Quaternion.identity;
            mFadeBackupParent.localScale = Vector3.one;
        }

        // Prepare the "Wait for the API callback" task
        mPendingActions.Add(new PendingAction(true, DrawNextState, 5f));
    }
    /// <summary>
    /// The first escape after the GUI was unblocked while a modal child was open is swallowed. This
    /// stops it from also closing this screen.
    /// </summary>
    public override void HandleEscape(ref bool escapeUsed)
    {

        if (IsGuiActionKeyBlocked)
        {
            IsGuiActionKeyBlocked = false;
            return;
        }
        base.HandleEscape(ref escapeUsed);
    }

    public override void HandleBackAction(ref bool usedEscape)
    {

        if (IsGuiActionKeyBlocked)
        {
            IsGuiActionKeyBlocked = false;
            return;
        }

        // While the menu bar is hidden, which is before BuildLayout and DrawNextState have run,
        // back does nothing and usedEscape stays false.
        if (!CanvasMenuBar.MVisible)
        {
            return;
        }

        usedEscape = true;
        ReturnToMenu();
    }

    /// <summary>
    /// Runs only the first pending step each frame, so steps happen in the order queued, each after
    /// its own delay. Steps do not advance while a modal state disables this one.
    /// </summary>
    public override void UpdateOrdered()
    {
        base.UpdateOrdered();

        PendingAction currentStep = null;
        if (mPendingActions.Count > 0)
        {
            currentStep = mPendingActions[0];
        }

        // A frame without a press arms the dismiss. The next press fires the head step at once
        // and drops every queued step.
        if (!RuntimeFlags.PressInput.IsPressed())
        {
            isPendingDismiss = true;
        }
        else if (isPendingDismiss && currentStep != null)
        {
            // The GUI menus were connected - unblock the events from now
            IsGuiActionKeyBlocked = HasModalChild();

            currentStep.Fire();
            mPendingActions.Clear();
            currentStep = null;
        }

        if (!IsDisabledByModalState && currentStep != null)
        {
            bool timing = currentStep.Update();
            if (timing)
            {
                mPendingActions.RemoveAt(0);
            }
        }

        // Keeps the visible tab's canvas aligned with the container's vertical scroll offset every
        // frame.
        if (CanvasContainer != null && mContentCanvas != null)
        {
            mContentCanvas.MSetScreenOffset(CanvasContainer.MGetScreenOffset().y);
        }
    }

    #endregion
    #region Virtual methods
    /// <summary>
    /// Builds the layout tags for the menu screen reader. Example: a private duel with no result
    /// and 3 pending invitations gives ["privatenext", "privateopen"]. A public duel gives only
    /// ["public"].
    /// </summary>
    protected virtual List<string> BuildStateTags()
    {
        List<string> listComponent = new List<string>();

        // Fill list of active components
        string leftComponent;
        if (!isPublicDuel && raceMode.Duel.IsReplay)
        {
            leftComponent = "replay";
        }
        else
        {
            leftComponent = isPublicDuel ? "public" : "private";
            if (!isPublicDuel)
            {
                // Calculate challenge number
                int cCount = State.GetState<StateGameMenuFriendDuel>().CountPendingDuels();
                if (cCount > 0)
                {
                    leftComponent += "next";
                }
                else
                {
                    leftComponent += "new";
                }
            }
        }
        listComponent.Add(leftComponent);

        if (!isPublicDuel && !raceMode.Duel.IsReplay)
        {
            if (hasFriendDuelResult)
            {
                listComponent.Add("privatefinished");
            }
            else
            {
                listComponent.Add("privateopen");
            }
        }

        return listComponent;
    }
    protected virtual float GetAutoDismissDelay()
    {
        return 5f;
    }
    protected void StartNextDuel(bool reloadFromZero, bool updateFriendTable)
    {
        // Launch game factory
        State.GetState<StateGameMenuDuel>().NextDuelInfo = new StateGameMenuDuel.DuelInfo(
            GetState<ModeGameRace>().CurrentRaceType, reloadFromZero, updateFriendTable);
        State.GetState<ModeGameMenu>().ChangeState(State.GetState<StateGameMenuDuel>());
        if (!State.GetState<StateLoading>().IsActiveInHierarchy())
        {
            State.GetState<ModePlay>().ReturnToMenu();
        }
    }

    /// <summary>
    /// Restart the race
    /// </summary>
    protected void RestartRace()
    {
        PopMenuBarState();
        ChangeState<StateGameRaceRestart>();
    }
    protected virtual void BuildLayout()
    {
        // The layout must be read before SetupBrain and before the optional controls are tested
        // for null, because the reader assigns those fields.
        ChangeState((Client.GuiLayout)Magic.Gui.Unity.Reader.GuiReader.ReadMenuScreen(this, "StateGameRaceFinishedDuel", BuildStateTags()));

        SetupBrain();

        if (!isPublicDuel)
        {
            int iChallenges = State.GetState<StateGameMenuFriendDuel>().CountPendingDuels();
            if (LabelInvitations != null)
            {
                // Counts above 99 are capped in the label. For example, 150 shows as "99+".
                LabelInvitations.MSetText("" + (iChallenges > 99 ? "99+" : iChallenges.ToString()));
            }
        }

        if (ButtonNextDuel != null)
        {
            ButtonNextDuel.Callback = OnButtonNextDuelPressed;
        }
        if (ButtonNextFriendDuel != null)
        {
            ButtonNextFriendDuel.Callback = OnButtonNextFriendDuelPressed;
        }
        if (ButtonNewFriendDuel != null)
        {
            ButtonNewFriendDuel.Callback = OnButtonNewFriendDuelPressed;
        }
        // ButtonNextReplay and CanvasNextDuelReplay are expected to appear together. Only the
        // button is checked.
        if (ButtonNextReplay != null)
        {
            CanvasNextDuelReplay.MSetActive(((StateGameFriendDuel)State.GetState<StateGameMenuFriendDuel>()).HasDuelReplay());
            ButtonNextReplay.Callback = OnButtonNextReplayPressed;
        }

        ButtonReplay.Callback = OnButtonReplayPressed;
        ButtonBack.Callback = OnButtonBackPressed;
        ButtonSettings.Callback = OnButtonSettingsPressed;
        ButtonHome.Callback = OnButtonHomePressed;
        if (RadioButtonDuelDisplay != null)
        {
            RadioButtonDuelDisplay.Callback = OnRadioButtonDuelDisplayPressed;
        }
        if (RadioButtonRanking != null)
        {
            RadioButtonRanking.Callback = OnRadioButtonRankingPressed;
        }
        if (RadioButtonSummary != null)
        {
            RadioButtonSummary.Callback = OnRadioButtonSummaryPressed;
            RadioButtonSummary.SetPressed(true);
        }

        ButtonBack.MVisible = false;
        ButtonHome.MVisible = true;
        CanvasContent.MVisible = false;
        // Both canvases start hidden. DrawNextState shows them right after this returns.
        CanvasMenuBar.MVisible = false;

        // No custom back callback is set, so back goes through HandleBackAction.
        SetBackCallback(null);
    }

    protected virtual bool HasBlockingState()
    {
        // Modal states cases
        return FindChild(IsBlockingState) != null;
    }

    protected virtual void ShowMessage(string message)
    {
        PushState<StateMessage>().Text.MSetText(message);
    }

    protected virtual bool ShouldSkipSummary()
    {
        return false;
    }

    /// <summary>
    /// Is our state opened ?
    /// </summary>
    /// <returns></returns>
    private State GetNewLeftState()
    {
        if (raceMode.IsReplay)
        {
            return null;
        }

        // Check if the new state is opened
        if (RadioButtonRanking != null && RadioButtonRanking.MGetPressed())
        {
            return State.GetState<StateGameRaceRanking>();
        }
        else if (RadioButtonDuelDisplay != null && RadioButtonDuelDisplay.MGetPressed())
        {
            return State.GetState<StateGameRaceDuelDisplay>();
        }
        else
        {
            return State.GetState<StateGameRaceSummary>();
        }
    }
    /// <summary>
    /// Event : Player want to watch a replay of the race
    /// </summary>
    private void ShowRacingReplay()
    {
        OnGameReplayPressed(true);
    }
    private void OnGameReplayPressed(bool isReplay)
    {
        PopMenuBarState();

        if (isReplay)
        {
            // Start replay
            ModeGameRace mode = GetState<ModeGameRace>();
            StateGameRaceStartReplay stateStart = State.GetState<StateGameRaceStartReplay>();
            // The replay plays the race record that has just been recorded, together with its rank
            // info.
            stateStart.ReplayData = mode.RaceWorld.GetData().Record;
            stateStart.RankInfo = mode.RaceInfo.RankInfo;
            ChangeState<StateGameRaceStartReplay>();
        }
        else if (ButtonHome != null)
        {
            // Going home simulates a press on the home button, which starts the duel menu without
            // reloading.
            ButtonHome.MPress();
        }
    }
    /// <summary>
    /// Go to ranking
    /// </summary>
    private void OpenRankingAfterWaitFinished()
    {
        ShowStateScreen(State.GetState<StateGameRaceRanking>());
    }

    /// <summary>
    /// Send duel is ready
    /// </summary>
    private void OpenDuelDisplayAfterWaitFinished()
    {
        if (isPublicDuel || hasFriendDuelResult)
        {
            ShowStateScreen(State.GetState<StateGameRaceDuelDisplay>());
        }
    }

    /// <summary>
    /// Show the summary
    /// </summary>
    private void OnFBPostFinished()
    {
        // The summary is drawn only once per Show. A second DrawNextState call, after the duel is
        // sent, does not replay it.
        if (!mFbPostDrawn)
        {
            mFbPostDrawn = true;

            // Modify message with user name
            if (!string.IsNullOrEmpty(summaryMessage))
            {
                summaryMessage = summaryMessage.Replace("%p%", raceMode.Duel.Opponent.Nickname);
            }

            // Call summary and set next step
            State.GetState<StateGameRaceSummary>().CallbackFinishedAnimation = OnSummaryAnimationFinished;
            ShowStateScreen(State.GetState<StateGameRaceSummary>());
        }
    }

    private void OnSummaryAnimationFinished()
    {
        // Public duels show the duel display after 2 s, then the ranking 5 s later. Finished
        // friend duels show only the duel display. Open friend duels stay on the summary.
        if (isPublicDuel)
        {
            mPendingActions.Add(new PendingAction(false, OpenDuelDisplayAfterWaitFinished, 2f));
            mPendingActions.Add(new PendingAction(false, OpenRankingAfterWaitFinished, 5f));
        }
        else if (hasFriendDuelResult)
        {
            mPendingActions.Add(new PendingAction(false, OpenDuelDisplayAfterWaitFinished, 2f));
        }
    }

    /// <summary>
    /// This method is called a first time when activating this state (after assets hierarchy is loaded)
    /// Another time when the duel is sent
    /// </summary>
    private void DrawNextState()
    {
        // Does nothing while the top bar is already shown, so a repeated call does not build the
        // layout twice.
        if (mPreviouslyCalledState.IsActiveInHierarchy())
        {
            return;
        }

        if (!mIsMenusConnected)
        {
            // Ready to close GUI action blocking
            GetState<AdManagerIga>().ListenAds();
            mIsMenusConnected = true;

            // Request to send duel and make next post call
            bool isTest = raceMode.IsTraining || raceMode.IsReplay;
            if (!isTest)
            {
                PushState<StateGameRaceSendDuel>();
                return;
            }
        }

        // Finished with loading
        if (HasBlockingState())
        {
            return;
        }

        // Message to show ?
        BuildLayout();
        CanvasContent.MVisible = true;
        CanvasMenuBar.MVisible = true;
        PushState<StateTopBar>();
        hud.HideAllObjects();

        // Hide side menu  ?
        if (GetState<ModeGameRace>().IsReplay)
        {
            // A replay shows the menu bar without the content tabs and without a summary.
            CanvasMenuBar.MVisible = true;
            CanvasContent.MVisible = false;
        }
        else if (!ShouldSkipSummary())
        {
            OnFBPostFinished();
        }
    }

    /// <summary>
    /// Player want a revenge
    /// </summary>
    private void OnButtonActionRevengePressed()
    {
        StartNextDuel(true, true);
    }

    private void GoHome()
    {
        OnGameReplayPressed(false);
    }

    /// <summary>
    /// Child states that must close before the layout can be built.
    /// </summary>
    private static bool IsBlockingState(ControlNode node)
    {
        return node is StateMessage ||
               node is StateFbPost ||
               node is StateGameRaceSummary ||
               node is StateGameRaceSendDuel;
    }

    #endregion

    #region Gui callbacks


    /// <summary>
    /// Action performed when pressing the next duel button
    /// </summary>
    private void OnButtonNextDuelPressed(Magic.Gui.Unity.Controls.Button button)
    {
        StartNextDuel(true, false);
    }

    private void OnButtonNextFriendDuelPressed(Magic.Gui.Unity.Controls.Button button)
    {
        StartNextDuel(true, false);
    }

    private void OnButtonNewFriendDuelPressed(Magic.Gui.Unity.Controls.Button button)
    {
        StartNextDuel(true, false);
    }

    private void OnButtonNextReplayPressed(Magic.Gui.Unity.Controls.Button button)
    {
        // Replay
        StartNextDuel(true, false);
    }

    /// <summary>
    /// Action performed when clicking the Replay button
    /// </summary>
    private void OnButtonReplayPressed(Magic.Gui.Unity.Controls.Button button)
    {
        CallAfterAnimation(ShowRacingReplay, true);
    }

    /// <summary>
    /// Action performed when pressing the back button
    /// </summary>
    private void OnButtonBackPressed(Magic.Gui.Unity.Controls.Button button)
    {
        ReturnToMenu();
    }

    /// <summary>
    /// Action performed when moving to option page
    /// </summary>
    private void OnButtonSettingsPressed(Magic.Gui.Unity.Controls.Button button)
    {
        ShowStateScreen(GetState<StateGameOptions>());
    }

    /// <summary>
    /// Action performed when pressing the home button
    /// </summary>
    private void OnButtonHomePressed(Magic.Gui.Unity.Controls.Button button)
    {
        // Home returns to the duel menu with no reload and no friend table update. The next-duel
        // buttons reload from zero.
        StartNextDuel(false, false);
    }

    /// <summary>
    /// Open or close each state
    /// </summary>
    private void OnRadioButtonDuelDisplayPressed(Magic.Gui.Unity.Controls.Button button)
    {
        ShowStateScreen(State.GetState<StateGameRaceDuelDisplay>());
    }
    private void OnRadioButtonRankingPressed(Magic.Gui.Unity.Controls.Button button)
    {
        ShowStateScreen(State.GetState<StateGameRaceRanking>());
    }
    private void OnRadioButtonSummaryPressed(Magic.Gui.Unity.Controls.Button button)
    {
        ShowStateScreen(State.GetState<StateGameRaceSummary>());
    }

    #endregion

    /// <summary>
    /// One delayed step. It is started on creation, and Update advances it by the frame delta.
    /// </summary>
    public class PendingAction
    {
        #region Attributs
        private bool mTriggerCallbackAtFinish;
        private i.CountdownTimer mTimer;
        #endregion

        #region API
        /// <summary>
        /// Class defining a waiting time before starting a specific action
        /// </summary>
        /// <param name="passCallbackAtFinish">True if the callback have to be called when stopping the waiter</param>
        /// <param name="callback">The callback for action to perform at the end of the waiter</param>
        /// <param name="waitTime">The delay for waiting</param>
        public PendingAction(bool passCallbackAtFinish, Action callback, float waitTime)
        {
            mTimer = new i.CountdownTimer(waitTime, callback);
            mTriggerCallbackAtFinish = passCallbackAtFinish;
            mTimer.Start();
        }
        /// <summary>
        /// Trigger the callback, whatever IsFinished
        /// </summary>
        public void Fire()
        {
            if (mTimer != null)
            {
                // The flag passed here decides whether stopping early still runs the callback.
                mTimer.OnTimerFinished(mTriggerCallbackAtFinish);
            }
        }
        /// <summary>
        /// Update timer
        /// </summary>
        /// <returns>True if the timer is finished</returns>
        public bool Update()
        {
            mTimer.Update(Time.deltaTime);
            bool finished = !mTimer.IsActive();
            return finished;
        }
        #endregion
    }
}
