/*
 * Runs the live part of a ski race, and its replays, as a state. EnterRace fetches the race mode,
 * HUD and user config from the State registry, loads a training ghost, spawns ghosts, starts the
 * start-camera animation and starts the countdown beeps. Each UpdateOrdered moves the character
 * model and waits for a start press before calling StartRace. It then drains the player skier's
 * event queue into the HUD, camera and achievements, reacts to status changes and enforces the
 * online time limit. A finish, missed flag, crash or timeout switches to a finished,
 * round-finished, disqualified or surrender state. ExitRace builds the result packet, records
 * stats, XP and a breadcrumb, restores the camera and clears raceMode, so UpdateOrdered does
 * nothing until EnterRace runs again.
 */
using System;
using System.Collections.Generic;

using Magic.Game.Common.User;
using Magic.Gui.Unity.Reader;

using UnityEngine;

using Client;
using Logger = Client.Logger;

using RuntimeFlags;
using Physics;
using Controls;
using AchievementsAndAds;
using Ghosts;
using Game2;
using App.Experience;
using Api.Requests;


public class StateGameRaceRacing : State {

    /// <summary>
    /// EnterRace reads this to decide on pack playback, and ExitRace clears it. It must be set
    /// before every EnterRace that should play a single ghost.
    /// </summary>
    public bool IsSingleGhostReplay = false;
    private GameObject RaceCamEffect;
    /// <summary>
    /// Latches true on the first press seen in UpdateOrdered; EnterRace clears it.
    /// </summary>
    private bool StartPressed = false;
    protected XmlGameUserConfig userConfig;
    protected GameObject startCamRoot;

    /// <summary>
    /// Tier of the breadcrumb that ExitRace reports. EnterRace sets Option1, which maps to
    /// "gp_race_cancel". Disqualify overwrites it with the crash, timeout or flag-missed tier, and
    /// a finish counted in the result sets Option5.
    /// </summary>
    private GameFlurryPluginManager.OptionTier mLogevent;
    protected bool raceEnded = false;
    /// <summary>
    /// Seconds to wait after the player reaches a finish status before BeginFinish runs; EnterRace
    /// loads it from GetCountdownDuration.
    /// </summary>
    protected float countdownTime = 0.0f;
    protected SkierPhysic skier;
    private HUDFPS FpsCounter;

    protected CameraRig cameraRig = null;

	protected Hud hud;
	protected ModeGameRace raceMode;
    
    private Transform StartCamParent;
    /// <summary>
    /// Status seen on the previous update. It starts as UNINITIALIZED, so the first real status
    /// counts as a change.
    /// </summary>
    private ISkier.SkierStatus prevPlayerRaceStatus;

    /// <summary>
    /// Index into speedSteps of the current replay speed; InitSpeedSteps places it on the 1.0
    /// entry.
    /// </summary>
    protected int speedIndex;
    protected List<float> speedSteps;

    /// <summary>
    /// Sum of attempts across runs since the last finished race. It survives EnterRace and is reset
    /// only when a finish breadcrumb is sent.
    /// </summary>
    private int attemptsSinceLastRace = 0;
    /// <summary>
    /// Scene object whose animation carries the race camera before the start. RestoreStartCam sets
    /// it to null, so the restore happens only once.
    /// </summary>
    private GameObject StartCam;
    /// <summary>
    /// Set just before CheckFinish switches to a finished state; ExitRace skips its disk save when
    /// this is true.
    /// </summary>
    private bool HasExitedRace = false;
    protected List<SkierPhysic> skierList = new List<SkierPhysic>();

    public StateGameRaceRacing()
    {

    }

    /// <summary>
    /// Absolute time, on the Logger.GetTime clock, at which a live race runs out of online time.
    /// </summary>
    public float TimeOnline { get; set; }
    /// <summary>
    /// Valid only after InitSpeedSteps has filled speedSteps, which EnterRace does.
    /// </summary>
    protected float CurrentSpeed { get { return speedSteps[speedIndex]; } }

    /// <summary>
    /// Overridden. See base documentation for details.
    /// </summary>
    public override void OnChildEntered(ControlNode node)
    {
        // Undoes what Pause did. When the resume state enters, the cursor is hidden again on
        // non-mobile platforms outside replays, and the state is made interactive again for any
        // child.
        base.OnChildEntered(node);
        if (node is StateGameRaceResume && Logger.GetPlatform() != MagicPlatform.MOBILE && !raceMode.IsReplay)
            Screen.showCursor = false;
        SetInteractive(true);
    }

    /// <summary>
    /// Generate Flurry event with reason.
    /// </summary>
    /// <param name="raceFinished"></param>
    private void GenerateFlurryEvent(AdCounter.RaceResult raceFinished)
    {
        // The breadcrumb ID is also set for replays, but the result logging below runs only for
        // live races.
        if (raceMode.IsReplay)
            State.SetBreadCrumbID("gp_race_replay");
        else
            State.SetBreadCrumbID("gp_race_racing");

        if (State.Get<ModeGameRace>().IsReplay == false)
        {
            // BuildRaceResult returns null when the race never left BEFORE_START or its state was
            // already gone.
            if (raceFinished != null)
            {
                // Example: if GetAttempts gives 1 per run, two cancelled runs followed by a
                // finished one report attemptsUntilFinish as 3.
                attemptsSinceLastRace += raceFinished.GetAttempts();
                // A finish overrides any disqualification or cancel tier set earlier.
                if (raceFinished.GetFinishCount() > 0)
                {
                    mLogevent = GameFlurryPluginManager.OptionTier.Option5;
                }
                //  when in private duel, everything other than a finish is a disqual
                if (mLogevent == GameFlurryPluginManager.OptionTier.Option1 && raceMode.IsDuel)
                {
                    mLogevent = GameFlurryPluginManager.OptionTier.Option2;
                }

                // Each tier maps to one breadcrumb name. The finish case adds the crash count and
                // attempts, then restarts the attempt counter.
                Dictionary<string, string> values = State.Get<GameFlurryPluginManager>().BuildRaceDetails();
                switch (mLogevent)
                {
                    case GameFlurryPluginManager.OptionTier.Option1:
                        State.BreadCrumb("gp_race_cancel", values);
                        break;
                    case GameFlurryPluginManager.OptionTier.Option3:
                        State.BreadCrumb("gp_race_disq_crash", values);
                        break;
                    case GameFlurryPluginManager.OptionTier.Option0:
                        State.BreadCrumb("gp_race_disq_timeout", values);
                        break;
                    case GameFlurryPluginManager.OptionTier.Option4:
                        State.BreadCrumb("gp_race_disq_flagmiss", values);
                        break;
                    case GameFlurryPluginManager.OptionTier.Option5:
                        {
                            values.Add("crashes", raceFinished.GetCrashes().ToString());
                            values.Add("attemptsUntilFinish", attemptsSinceLastRace.ToString());
                            State.BreadCrumb("gp_race_finished", values);
                            attemptsSinceLastRace = 0;
                        }
                        break;
                }
            }
        }
    }
    /// <summary>
    /// Overridden. See base documentation for details.
    /// </summary>
    public override void ExitRace()
    {
        // The result must be built first, while skier and raceMode still hold the race; both are
        // cleared further down.
        AdCounter.RaceResult raceFinished = BuildRaceResult();

        GenerateFlurryEvent(raceFinished);

        // Stats, XP and achievements count only live races, never replays.
        if (raceMode.IsReplay == false)
        {
            XpProgressState profile = AchievementServer.GetCurrent() as XpProgressState;
            profile.Stats().AddRaceResult(raceFinished);
            State.Get<XpManager>().AwardRaceXp(raceFinished);
            State.Get<AchievementObserver>().OnSimulationEvent(raceFinished);


            // A normal finish sets HasExitedRace, so this save covers races left any other way.
            if (!HasExitedRace)
                State.Get<StateSaveGame>().SaveToDisk();

        }

        base.ExitRace();

        if ((raceMode.RaceWorld != null) && (raceMode.RaceWorld.RaceCamera != null))
        {
            MobileTiltCam tilCam = raceMode.RaceWorld.RaceCamera.GetComponentInChildren<MobileTiltCam>();
            if (tilCam != null)
                tilCam.Enabled = false;
        }

        // Clears the per-race references. IsSingleGhostReplay is reset, so the next race plays a
        // full pack unless it is set again.
        cameraRig = null;

        IsSingleGhostReplay = false;

        countdownTime = 0f;
        skier = null;
        if (raceMode.SoundScriptBeep != null)
            raceMode.SoundScriptBeep.Stop();///stop countdown beeps right away (e.g. when exiting before countdown is over)
        // Restores the race camera if the start-cam animation was still running when the race was
        // left.
        RestoreStartCam();
        State.Get<Hud>().UpdateInputView();
        // From here on, UpdateOrdered returns at once until the next EnterRace.
        raceMode = null;
    }
    /// <summary>
    /// Overridden. See base documentation for details.
    /// </summary>
    public override void EnterRace()
    {
        base.EnterRace();
        HasExitedRace = false;
        StartPressed = false;
 
        // Speed steps and index are reset on every entry; the time scale itself is set to 1
        // further down.
        InitSpeedSteps();
        userConfig = (XmlGameUserConfig)State.Get<UserConfigManager>().Config;
        raceMode = State.Get<ModeGameRace>();
        hud = State.Get<Hud>();

        // countdownTime only starts to fall once the player reaches a finish status.
        countdownTime = GetCountdownDuration();

        // Without a model in slot 0, UpdateOrdered holds the finish camera switch until the status
        // reaches FINISHANIMATION or later.
        hasSkierModel = (raceMode.RaceWorld.SkierModels.GetModel(0) != null);
        // The default tier is a cancel; it stays so unless a disqualification or a finish replaces
        // it.
        mLogevent = GameFlurryPluginManager.OptionTier.Option1;

        Dictionary<string, string> defaultValues = State.Get<GameFlurryPluginManager>().BuildRaceDetails();
        string countryCode = State.Get<StateCheckCountry>().Country;
        defaultValues.Add("country", countryCode);

        if (raceMode.IsReplay)
            State.StartBreadCrumb("gp_race_replay", defaultValues);
        else
            State.StartBreadCrumb("gp_race_racing", defaultValues);


        SetCameraRig(userConfig.GameMode, (RaceType)userConfig.RaceType, raceMode.CurrentTrackTypeIsParallel);
        SetInteractive(true);

        base.InitGui((GuiLayout)GuiReader.Load(this, "StateGameRaceRacing", GetExtraReportKeys()));
        prevPlayerRaceStatus = ISkier.SkierStatus.UNINITIALIZED;

		raceMode.SetTimeScale(1f);
		raceMode.SetPaused(false);
        // TimeOnline becomes the earlier of the credit expiry and now plus RaceTimeMax. Example:
        // now 100, RaceTimeMax 300 and expiry 1000 give 400; an expiry of 250 stays 250.
        TimeOnline = raceMode.CreditExpireTimestamp;
        float time = Logger.GetTime();
        if (TimeOnline > time + raceMode.RaceTimeMax)
            TimeOnline = time + raceMode.RaceTimeMax;

        //initalize training ghost
        if (raceMode.IsTraining && !raceMode.IsReplay && raceMode.GetCurrentLap() == 0)
        {
            // The results are replaced with null before the lookup. A ghost is only added when a
            // stored string is found and parses.
            raceMode.RaceInfo.ReplaceResults(null);
            string trackName = raceMode.CurrentTrackName;
            Magic.Game.Common.User.Weather weather = raceMode.CurrentWeather;
            Magic.Game.Common.User.GameMode mode = raceMode.CurrentGameMode;
            Logger.Info(LogCat.GAMEPLAY, "try loading ghost for training for: " + trackName + " weather = " + weather.ToString() + " game mode = " + mode.ToString());
            string ghostString = String.Empty;
            bool fromTraining;
            XmlGameOfflineProfile.GhostDataPair ghostDataPair = XmlGameOfflineProfile.GetTrainingGhostForRacing(
                trackName, weather,
                mode, out fromTraining
            );
            if (ghostDataPair!=null)
            {
                ghostString = ghostDataPair.Data;
                Logger.Info(LogCat.GAMEPLAY, "found a training ghost!");
            }
            
            if (!String.IsNullOrEmpty(ghostString))
            {
                RaceGameData rd;
                bool success = RaceGameData.TryLoad(ghostString, out rd);
                if (success)
                {
                    // The ghost entry is built from the parsed data: the total final time and the
                    // player's hashes form its ranking, and fromTraining is passed on as the
                    // Fallback flag.
                    GhostRequest.GhostData info = new GhostRequest.GhostData();
                    info.RaceData = ghostString;
                    info.Ranking = new TournamentInfoRequest.RankingEntry();
                    info.Ranking.Time = rd.TotalFinalTime();
                    info.Ranking.NameHash = rd.Player.NameHash;
                    info.Ranking.ExtensionHash = rd.Player.ExtensionHash;
                    info.Fallback = fromTraining;

                    raceMode.RaceInfo.ReplaceResults(new List<GhostRequest.GhostData>() { info });
                    Logger.Info(LogCat.GAMEPLAY, "successfully created training ghost");
                }
                else
                {
                    Logger.Info(LogCat.GAMEPLAY, "creating training ghost from racedata string did not work!");
                }
            }
        }
    
        // On parallel tracks, the first round of the first result names the skier slot. A live
        // race advances the ghost index to it before the player skier is created below.
        if (raceMode.CurrentTrackTypeIsParallel && raceMode.RaceInfo.Results.Count > 0)
        {
            RaceGameData rd;
            bool success = RaceGameData.TryLoad(raceMode.RaceInfo.Results[0].RaceData, out rd);
            if (success && !raceMode.IsReplay)
                raceMode.AdvanceGhostIndex(rd.Rounds[0].SkierIndex);
        }

        // load and start level.
        if (raceMode.CurrentTrackTypeIsParallel)
        {
            raceMode.CreateSkier();
        }
        raceMode.RaceWorld.SetActive(true);

        // Training shows a ghost only with ShowGhost; other live races also accept MultiGhost.
        // Playback is on for a live race with a ghost enabled, or for a replay that is not a
        // single-ghost replay.
        bool isPlayerGhostEnabled = raceMode.IsTraining ? 
            userConfig.ShowGhost : (userConfig.ShowGhost || userConfig.MultiGhost);
        bool isGhost = !raceMode.IsReplay && isPlayerGhostEnabled;
        bool isPackReplay = raceMode.IsReplay && !IsSingleGhostReplay;
        bool isPlayback = (isGhost || isPackReplay);
        raceMode.SpawnGhosts(isPlayback);
        raceMode.FinishRaceWorld();
        // The race camera is kept here because RestoreStartCam moves it back to its parent later.
        RaceCamEffect = raceMode.RaceWorld.RaceCamera;


        if (raceMode.IsReplay)
        {
            // Replays skip the start-cam animation and go straight to the replay camera.
            raceMode.RaceWorld.SetCamera(CameraTypes.CameraType.CAM_REPLAY);
        }
        else
        {
            // setup start cam
            StartCam = GameObject.Find("StartCam");
            if (StartCam != null)
            {
                // The race camera is hung under the animated StartCam with a zeroed local
                // transform, so it follows the animation. The old parent is saved for
                // RestoreStartCam, and the race world stays inactive until that restore turns it
                // back on.
                StartCamParent = RaceCamEffect.transform.parent;
                RaceCamEffect.transform.parent = StartCam.transform;
                RaceCamEffect.transform.localPosition = Vector3.zero;
                RaceCamEffect.transform.localRotation = Quaternion.identity;
                RaceCamEffect.transform.localScale = Vector3.one;
                raceMode.RaceWorld.SetActive(false);
                StartCam.GetComponent<Animation>().Play();
            }
        }

        skier = raceMode.RaceWorld.GetPlayerSkier();
        // The HUD starts in BEFORE_STARTING; StartRace moves it to STARTING.
        AddChildState<Hud>().SetState(Hud.HudState.BEFORE_STARTING);
        
        if ( raceMode.SoundScriptBeep != null )
            raceMode.SoundScriptBeep.Start();/// Start the pre race beeps
        // The FPS counter is optional; UpdateOrdered only writes to it when one was found.
        GameObject FpsObject = GameObject.Find("GUIFps");
        if( FpsObject != null )
        {
            FpsCounter = FpsObject.GetComponent<HUDFPS>();
        }
        raceEnded = false;
        
    }

    /// <summary>
    /// True when the race world has a model in slot 0; set in EnterRace.
    /// </summary>
    private bool hasSkierModel;

    /// <summary>
    /// Start all track music level sounds. 
    /// </summary>
    public void StartTrackMusic()
    {
        // Starts the sound group on the object found by tag; nothing happens if either the object
        // or the component is missing.
        GameObject TrackMusic = GameObject.FindWithTag("TrackMusic");
        if (TrackMusic != null)
        {
            ScriptSoundGroup script = TrackMusic.GetComponent<ScriptSoundGroup>();
            if (script != null)
                script.Start();
        }
    }

    /// <summary>
    /// Overridden. See base documentation for details.
    /// </summary>
    public override void HandleBackRequest(object message, ref bool handled)
    {
        // After the base handling, the Escape binding pauses the race unless it is already paused.
        base.HandleBackRequest(message, ref handled);
        if (message is EscapeKeyBinding)
            PauseIfNotPaused();
    }

    /// <summary>
    /// Must be called by derived classes first.
    /// Overridden. See base documentation for details.
    /// </summary>
    public override void UpdateOrdered()
    {
        base.UpdateOrdered();


        // raceMode is null between ExitRace and the next EnterRace.
        if (raceMode == null || raceMode.RaceWorld == null)
            return;

        // The target is built from heading plus scaled position: x = hx - 1.5*pz + 3*px, y = hy +
        // 3*py, z = hz + 1.5*px + 3*pz. Example: heading (0,0,1) at position (1,0,0) gives (3, 0,
        // 2.5). The lerp factor grows with the squared distance to the target, so a far model
        // catches up faster. Vector3.Lerp clamps the factor at 1, so the model never overshoots.
        GameObject Character = GameObject.Find("MecanimSkier");
        if (Character != null && skier != null)
        {
            Vector3 diff = new Vector3((float)skier.GetHeading().X -
                (float)skier.GetPosition().Z * 1.5f + (float)skier.GetPosition().X * 3f,
                (float)skier.GetHeading().Y + (float)skier.GetPosition().Y * 3f,
            (float)skier.GetHeading().Z + (float)skier.GetPosition().X * 1.5f +
            (float)skier.GetPosition().Z * 3f);
            Vector3 dif2 = Character.transform.position - diff;
            Vector3 newpos = Vector3.Lerp(Character.transform.position, diff, Time.deltaTime * .5f * dif2.sqrMagnitude);
            Character.transform.position = new Vector3(newpos.x, newpos.y, newpos.z);
        }

        // StartPressed latches true the first time a press is seen. CanUpdateRace also needs the
        // press to be let go, so the race cannot start before a press has been made and released.
        if (StartPressed == false && PressInput.IsPressed())
            StartPressed = true;

        // Paused updates count as zero time, so the finish countdown does not run while paused.
        float FrameTime = (raceMode.IsPaused) ? 0 : Time.deltaTime;

        // Before the world runs, the start cam is restored as soon as its animation has ended,
        // even if the race cannot start yet.
        if (!raceMode.RaceWorld.IsRunning())
        {
            if (StartCam != null && !StartCam.GetComponent<Animation>().isPlaying)
                RestoreStartCam();


            // This is parsed as IsPaused || (!CanUpdateRace() && !IsReplay). A paused race always
            // waits, a live race waits for CanUpdateRace, and a replay starts without a press.
            if (raceMode.IsPaused || !CanUpdateRace() && !raceMode.IsReplay)
                return;
            RestoreStartCam();
            StartRace();
        }

        // The null check below stops the update if raceMode was cleared during dispatch.
        DispatchEvents();

        if (raceMode == null)
            return;


        Update_Exit_Request_Log();

        if (skier != null)
        {
            ISkier.SkierStatus status = ((ISkier)skier).GetStatus();
            bool changed = prevPlayerRaceStatus != status;
            // Each case acts only on a status change, except the finish countdown, which runs on
            // every update spent in a finish status.
            switch (status)
            {
                case ISkier.SkierStatus.STARTING:
                    if (changed && !raceMode.IsReplay)
                    {
                        // Extreme minimode forces first person and turns the HUD off, ignoring the
                        // user's camera setting.
                        if (raceMode.CurrentGameMode == GameMode.MINIMODE_EXTREME)
                        { 
                            raceMode.RaceWorld.SetCamera(CameraTypes.CameraType.CAM_FIRST_PERSON);
                            hud.OnDeactivate();
                            hud.ForceInputViewUpdate=true;
                        }
                        else
                        {
                            raceMode.RaceWorld.SetCamera(userConfig.FirstPerson ? CameraTypes.CameraType.CAM_FIRST_PERSON : CameraTypes.CameraType.CAM_THIRD_PERSON);
                        }
                    }
                    break;
                case ISkier.SkierStatus.CRASHING:
                    // A crash disqualifies where the race validation rejects one: outside training, in the
                    // default mode on a non-parallel track. Elsewhere the skier is beamed back and races on.
                    if (changed && !raceMode.IsTraining && raceMode.CurrentGameMode == GameMode.DEFAULT && !raceMode.CurrentTrackTypeIsParallel)
                        Disqualify(StateGameRaceDisqualified.DisqualifiedReason.REASON_CRASH);
                    break;
                case ISkier.SkierStatus.FINISHED:
                case ISkier.SkierStatus.FINISHANIMATION:
                case ISkier.SkierStatus.FINISHEDCRASH:
                    // The numeric comparison relies on the enum order. With no skier model,
                    // FINISHED alone does not switch the camera.
                    if (hasSkierModel || ((int)status >= (int)ISkier.SkierStatus.FINISHANIMATION))
                    {
                        if (changed)
                        {
                            bool changedToReplayCamera = raceMode.RaceWorld.SetCamera(CameraTypes.CameraType.CAM_REPLAY);
                            if (changedToReplayCamera == false) raceMode.RaceWorld.SetCamera(CameraTypes.CameraType.CAM_THIRD_PERSON);
                            raceMode.SetTimeScale(1f);
                        }
                    }
                    // Example: with the default 1 second duration at 60 updates per second,
                    // BeginFinish runs about 60 updates after the finish. raceEnded keeps it from
                    // running twice.
                    countdownTime -= FrameTime;
                    if (countdownTime <= 0f && !raceEnded)
                        BeginFinish();
                    break;
            }
            prevPlayerRaceStatus = status;
        }

        // Debug overlay: when the feature toggle is on, the player's spline distance is appended
        // to the FPS text.
        if (Logger.IsEnabled(FeatureToggles.ShowFrameNumbers) && FpsCounter != null && raceMode != null && raceMode.RaceWorld != null)
        {
            float distance = (float)raceMode.RaceWorld.GetPlayerSkier().GetSplineDistance();
            FpsCounter.AddText(string.Format("Dist: {0}\n", distance));
        }
    }
    /// <summary>
    /// Override this in derived classes to add completeReason handling.
    /// </summary>
    /// <returns></returns>
    protected virtual AdCounter.RaceResult BuildRaceResult()
    {
        // No result exists for a race that never left BEFORE_START, so callers receive null.
        if (skier == null || raceMode == null || raceMode.RaceWorld == null
            || ((ISkier)skier).GetStatus() == ISkier.SkierStatus.BEFORE_START) return null;

        // The data comes from the active skier, whereas the early check looks at the player skier.
        RaceGameData data = raceMode.RaceWorld.GetActiveSkier().GameData;

        int trackId = raceMode.CurrentTrackId;
        int tournament_id = raceMode.CurrentTournamentId;
        // Private tournaments are reported with tournament id -1.
        if (raceMode.IsPrivateTournament) tournament_id = -1;
        int weather = (int)raceMode.CurrentWeather;

        Magic.Game.Common.User.RaceType RaceType = raceMode.CurrentRaceType;
        Magic.Game.Common.User.GameMode GameMode = raceMode.CurrentGameMode;

        float time = (float)raceMode.RaceWorld.GetTimer().GetSeconds();
        // Time in milliseconds: OverallTime if positive, otherwise the timer seconds times 1000. A
        // positive TotalFinalTime then replaces either. Example: OverallTime 0 and a timer of 62.5
        // s give 62500; a TotalFinalTime of 61800 replaces it.
        int timepackets = (data.OverallTime > 0) ? data.OverallTime : (int)(time * 1000f);
        int overridetime = data.TotalFinalTime();

        if (overridetime > 0) timepackets = overridetime;

        int distance = data.TotalDistance();
        // In this packet, cash is fixed at 1 and trick gestures at 0.
        int cash = 1;
        int allFinished = data.AllFinished() ? 1 : 0;
        int trickGesturesPerformed = 0;
        int points = data.TotalPoints();
        int topSpeed = data.MaxTopSpeed();
        int jumpDistance = data.MaxJumpDistance();

        int replayinrace = 0;
        if (raceMode.IsReplay) replayinrace = 1;


        AdCounter.RaceResult packet = State.Get<AdManagerIga>().GetAdvertisementAdapter().GetResultBuilder().GetGameResultPacket(
            trackId, tournament_id,
            weather, GameMode, RaceType,
            timepackets, distance, cash, allFinished, trickGesturesPerformed,
            topSpeed, jumpDistance, points, replayinrace);

        return packet;
    }

    /// <summary>
    /// Overridden
    /// </summary>
    /// <param name="increase"></param>
    protected virtual void ChangeSpeed(bool increase)
    {
        // The index is clamped to the list. Example with steps 0.5, 1, 2, 4: increasing from index
        // 3 stays at 3 and shows "4x"; decreasing from index 0 stays at "0.5x".
        speedIndex += (increase) ? 1 : -1;
        speedIndex = (speedIndex < 0) ? 0 : speedIndex;
        speedIndex = (speedIndex >= speedSteps.Count) ? speedSteps.Count - 1 : speedIndex;
        State.Get<Hud>().ShowOnlineTimeText(speedSteps[speedIndex] + "x");

        raceMode.SetTimeScale(speedSteps[speedIndex]);
    }

    /// <summary>
    /// Returns if the race may switch to the finished state.
    /// </summary>
    /// <returns></returns>
    protected virtual bool CanFinishRace()
    {
        return true;
    }

    public virtual void SetCameraRig(GameMode gameMode, RaceType raceType, bool parallel)
    {
        cameraRig = CameraRig.Create(gameMode, raceType, parallel, true);
    }

    protected virtual float GetCountdownDuration()
    {
        // One second of finish countdown; derived states can change it.
        return 1f;
    }

    protected virtual List<string> GetExtraReportKeys()
    {
        return new List<string>();
    }

    /// <summary>
    /// Called on AbortRace calls from gameobject
    /// </summary>
    /// <param name="reason"></param>
    public void Disqualify(StateGameRaceDisqualified.DisqualifiedReason reason)
    {
        // The tier is stored for the breadcrumb in ExitRace. An unknown reason is reported and
        // leaves the tier unchanged; the switch below still happens.
        switch (reason)
        {
            case StateGameRaceDisqualified.DisqualifiedReason.REASON_CRASH:
                mLogevent = GameFlurryPluginManager.OptionTier.Option3;
                break;
            case StateGameRaceDisqualified.DisqualifiedReason.REASON_TIMEOUT:
                mLogevent = GameFlurryPluginManager.OptionTier.Option0;
                break;
            case StateGameRaceDisqualified.DisqualifiedReason.REASON_FLAGMISSED:
                mLogevent = GameFlurryPluginManager.OptionTier.Option4;
                break;
            default:
                Logger.ReportUnexpected();
                break;
        }

        // The switch only happens when the parent is a State. The player's race status is frozen
        // first, then the reason is handed to the disqualified state before switching to it.
        State parent = this.Parent as State;
        if (parent != null)
        {
            if (raceMode.RaceWorld.GetPlayerSkier() != null)
            {
                ((ISkier)raceMode.RaceWorld.GetPlayerSkier()).GetRaceStatus().Freeze();
            }
            State.Get<StateGameRaceDisqualified>().Reason = reason;

            SwitchState<StateGameRaceDisqualified>();
        }
    }

    protected virtual void CheckFinish()
    {

        // The ForceCompleteRace toggle treats the flags as passed.
        bool childHitFlags = ((ISkier)skier).GetRaceStatus().IsComplete();
        if (Logger.IsEnabled(FeatureToggles.ForceCompleteRace)) childHitFlags = true;

        // More laps remain when the round index is below the lap count minus one. Example: with 3
        // laps, round 1 goes to the round-finished state and round 2 falls through to the final
        // checks. A round with flags missing also falls through, to the flag check.
        if (skier.GameData.CurrentRoundIndex < raceMode.RaceWorld.GetNumLaps() - 1 && childHitFlags)
        {
            SwitchState<StateGameRaceRoundFinished>();
        }
        else
        {
            // The training ghost for the ranking state is the first entry that does not override
            // rank, or null if there is none.
            RaceGameData winner = null;

            for (int i = 0; i < raceMode.RaceInfo.GetEntryCount(); ++i)
            {
                RaceInfo2.RaceEntry info = raceMode.RaceInfo.GetEntry(i);
                if (info.OverridesRank == false)
                {
                    winner = info.RaceData;
                    break;
                }
            }
            State.Get<StateGameRaceRanking>().GhostDataTraining = winner;
            // Flags are only enforced outside training and replays.
            bool checkflags = !raceMode.IsTraining && !raceMode.IsReplay;
            if (checkflags && !childHitFlags)
            {
                Logger.Warning(LogCat.PHYSICS, "flag check failed. flags: " + ((ISkier)skier).GetRaceStatus().Flags.Count + " passed: " + ((ISkier)skier).GetRaceStatus().PassedFlags(), null);

                Disqualify(StateGameRaceDisqualified.DisqualifiedReason.REASON_FLAGMISSED);
                return;
            }
            // Set before switching so that ExitRace skips its save; it stays set even when
            // CanFinishRace refuses.
            HasExitedRace = true;
            if (raceMode.IsDuel)
            {
                SwitchState<StateGameRaceFinishedDuel>();
            }
            else if (CanFinishRace())
            {
                SwitchState<StateGameRaceFinished>();
            }
        }
    }
    /// <summary>
    /// Does nothing once the player's status is numerically at or past FINISHED. Otherwise a duel
    /// replay goes to the duel result, and anything else opens the pause child.
    /// </summary>
    protected virtual void Pause()
    {
        /// non interactive
        if (skier != null && (int)((ISkier)skier).GetStatus() >= (int)ISkier.SkierStatus.FINISHED)
            return;


        // The state stays non-interactive until a child enters, when OnChildEntered sets it back.
        SetInteractive(false);
        if (raceMode.IsDuel && raceMode.IsReplay)
            SwitchState<StateGameRaceDuelResult>();
        else
        {
            AddChildState<StateGameRacePaused>();
            if (Logger.GetPlatform() != MagicPlatform.MOBILE)
                Screen.showCursor = true;
        }
    }
    protected void Restart()
    {
        SwitchState<StateGameRaceRestart>();
    }
    /// <summary>
    /// This method will setup the speed steps list and the position in the list 
    /// where 1.0 is located.
    /// </summary>
    protected virtual void InitSpeedSteps()
    {
        // Index 1 points at 1.0, the normal speed.
        speedSteps = new List<float>() { 0.5f, 1.0f, 2.0f, 4.0f };
        speedIndex = 1;
    }
    protected virtual void PauseIfNotPaused()
    {
        if (!raceMode.IsPaused)
        {
            Pause();
        }
    }


    /// <summary>
    /// Pauses only when this state is interactive and a race is loaded and not already paused.
    /// </summary>
    public void OnApplicationPause()
    {
        if (!IsInteractive())
            return;

        if (raceMode != null && !raceMode.IsPaused)
        {
            Pause();
        }
    }


    /// <summary>
    /// Called for each CrashEvent. Vibration follows the user setting; the camera rig is always
    /// reset.
    /// </summary>
    protected void VibrateAndResetCamera()
    {
        if (userConfig.Vibration)
            PathUtility.Vibrate();

        cameraRig.Reset();
    }
    protected void BeginFinish()
    {
        // raceEnded is set first so that later updates do not start the finish again.
        raceEnded = true;
        CheckFinish();
    }
    protected void ApplyCameraCommand(CameraCommand ev)
    {
        cameraRig.Apply(ev);
    }
    protected void DispatchEvents()
    {
        // Events are taken from the front of the player's queue and removed before handling, so
        // each is handled once. Achievements get every event while interactive, then the HUD or
        // camera gets it by type; other types are only logged.
        SkierPhysic player = raceMode.RaceWorld.GetPlayerSkier();
        while (((ISkier)player).GetRaceStatus().Events.Count > 0 && raceMode != null)
        {

            SkierEvent ev = ((ISkier)player).GetRaceStatus().Events[0];

            ((ISkier)player).GetRaceStatus().Events.RemoveAt(0);


            Logger.Info(LogCat.GAMEPLAY, "Event: " + ev);
            if (State.Get<AchievementObserver>().IsInteractive())
                State.Get<AchievementObserver>().OnGameEvent(ev);
            // check type and notify Hud
            if (ev is CheckpointInfo)
            {
                State.Get<Hud>().OnCheckpoint(ev as CheckpointInfo);
            }
            else if (ev is CameraCommand)
            {
                ApplyCameraCommand(ev as CameraCommand);
            }
            else if (ev is HudStatusEvent)
            {
                State.Get<Hud>().OnJump(ev as HudStatusEvent);
            }
            else if (ev is CrashEvent)
            {
                VibrateAndResetCamera();
            }
            else if (ev is RaceStatusEvent)
            {
                State.Get<Hud>().OnRaceStatus(ev as RaceStatusEvent);
            }
            else if (ev is ScoreEvent)
            {
                State.Get<Hud>().OnTimeGain(ev as ScoreEvent);
            }
        }
    }

    protected virtual bool CanUpdateRace()
    {
        // Holding Escape keeps the race from starting.
        return StartPressed && PressInput.IsReady() && !Input.GetKey(KeyCode.Escape);
    }

    public virtual void StartRace()
    {
        // Live races hide the control hint. Private tournament restrictions are updated only on
        // the first round.
        if (!raceMode.IsReplay)
        {
            userConfig.ShowControlHint = false;
            ModeGameRace mode = State.Get<ModeGameRace>();
            if (mode.IsPrivateTournament && mode.RaceWorld.GetPlayerSkier().GameData.CurrentRoundIndex == 0)
                State.Get<ProfileManager>().CurrentProfile.UpdatePtRestrictions(mode.CurrentTournamentId);
        }
        State.Get<Hud>().SetState(Hud.HudState.STARTING);
        raceMode.RaceWorld.Start();
    }

    protected void RestoreStartCam()
    {
        // Runs once per StartCam. The animation stops, the camera goes back under its saved parent
        // unless it is already there, the world is reactivated, and StartCam is cleared.
        if (StartCam != null)
        {
            StartCam.GetComponent<Animation>().Stop();
            if (RaceCamEffect.transform.parent != StartCamParent)
            {
                RaceCamEffect.transform.parent = StartCamParent;
                RaceCamEffect.transform.localPosition = Vector3.zero;
                RaceCamEffect.transform.localRotation = Quaternion.identity;
                RaceCamEffect.transform.localScale = Vector3.one;
            }
            raceMode.RaceWorld.SetActive(true);
            StartCam = null;
        }
    }

    private void Update_Exit_Request_Log()
    {
        // Training and replays have no time limit.
        if (raceMode.IsTraining || raceMode.IsReplay)
            return;

        // Once time is up and the parent is a State, a duel is surrendered and any other race is
        // disqualified for timeout. Otherwise the HUD shows the seconds left.
        float timeLeft = TimeOnline - Logger.GetTime();
        if (timeLeft < 0f)
        {
            State Parent = this.Parent as State;
            if (Parent != null)
            {
                if (raceMode.IsDuel)
                {
                    SwitchState<StateGameRaceSurrenderDuel>();
                }
                else
                {
                    Disqualify(StateGameRaceDisqualified.DisqualifiedReason.REASON_TIMEOUT);
                }
            }
        }
        else
        {
            State.Get<Hud>().ShowOnlineTime(timeLeft);
        }
    }
}
