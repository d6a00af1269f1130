/*
 * Runs the pre-race screen of a duel: both players, their levels and wins, a countdown, and
 * buttons to start, surrender, open ski or settings, or add the opponent as a friend. OnEnter
 * registers with MenuBarManager, queues network requests and builds the scene now or after loading
 * through InitializeDuelScene. That method loads the layout, wires the buttons and hangs the race
 * camera under an animated menu camera. UpdateOrdered syncs the menu bar with modal state and
 * ticks the countdown, surrendering when it runs out. The start button defers StartRacing, and
 * OnExit returns the camera to its old parent.
 */
using System.Collections.Generic;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;

public class StateGameRaceStartDuel : StateGameMenuBar {
    public Button ButtonAddFriend;

    public Button ButtonBack;

    public Button ButtonSettings;

    public Button ButtonSki;

    public Button ButtonStartDuel;

    public Button ButtonSurrender;

    public bool ForceNewGame;

    public Label LabelCountdown;

    public Label LabelP1;

    public Label LabelP2;
    
    public Label LabelWinsP1;

    public Label LabelWinsP2;
    
    public Label LabelLevelP1;

    public Label LabelLevelP2;

    private UnityEngine.GameObject raceCamera;

    /// <summary>
    /// Set once the credit expiry has been read, so the expiry stays fixed for the rest of this
    /// visit; OnEnter clears it.
    /// </summary>
    private bool countdownStarted;

    /// <summary>
    /// Last seen modal flag, so ShowBar is called only when the flag changes.
    /// </summary>
    private bool wasDisabledByModalState;

    private MenuBarManager menuBarManager;

    /// <summary>
    /// Saved in InitializeDuelScene so OnExit can put the race camera back.
    /// </summary>
    private UnityEngine.Transform raceCameraParent;

    private ModeGameRace raceMode;

    private bool isMenuActive;

    private UnityEngine.GameObject startMenuCamera;

    /// <summary>
    /// Measured on the clock of Client.Logger.J() and passed to the racing state as TimeOnline.
    /// </summary>
    private float duelExpireTime;

    protected override void OnChildStateClosed(State o) {
        if (CanvasContent != null) {
            CanvasContent.Visible = false;
        }

        // When the ski screen is the state passed in, it receives the current race settings as its
        // original.
        if (o is StateGameSki) {
            State.ar<StateGameSki>().SetOriginalSki(State.ar<ModeGameRace>().GetRaceSettings());
        }

        base.OnChildStateClosed(o);
        isMenuActive = false;
        // If a child state is still current, Back replaces Surrender; RefreshMenuButtons does the
        // reverse.
        if (GetCurrentState() != null) {
            ButtonSurrender.Visible = false;
            ButtonBack.Visible = true;
        }
    }

    /// <summary>
    /// Both the Back button and the back input land here; nothing changes if pending changes cannot
    /// be applied.
    /// </summary>
    protected override void RefreshMenuButtons() {
        if (!TryApplyPendingChanges()) {
            return;
        }

        if (CanvasContent != null) {
            CanvasContent.Visible = true;
        }

        ButtonSurrender.Visible = true;
        ButtonBack.Visible = false;
    }

    public override void OnDialogClosed(ControlNode o) {
        base.OnDialogClosed(o);
        if (o is StateConfirm) {
            StateConfirm p = o as StateConfirm;
            if (p.Confirmed) {
                this.aK<StateGameRaceSurrenderDuel>();
            }
        } else if (o is StateFriends) {
            string r = global::Client.Localizer.C("StateFriends.NowFriends");
            r = r.Replace("%name%", raceMode.Duel.aUC.arr);
            this.aK<StateMessage>().Text.A(r);
            UpdateAddFriendButton();
        }
    }

    public override void OnExit() {
        State.ar<MenuBarManager>().UnregisterState(this);
        base.OnExit();
        ForceNewGame = false;
        // Only needed when StartMenuCam was found: the camera goes back to its old parent with an
        // identity local transform, and is unpaused and reset.
        if (startMenuCamera != null) {
            startMenuCamera.GetComponent<UnityEngine.Animation>().Stop();
            raceCamera.transform.parent = raceCameraParent;
            raceCamera.transform.localPosition = UnityEngine.Vector3.zero;
            raceCamera.transform.localRotation = UnityEngine.Quaternion.identity;
            raceCamera.transform.localScale = UnityEngine.Vector3.one;
            TargetCameraBase o = raceCamera.GetComponent<TargetCameraBase>();
            o.Pause = false;
            o.Reset();
            o.B(0f);
        }

        // Cleared so a later entry starts without old camera references.
        raceCamera = null;
        raceCameraParent = null;
        startMenuCamera = null;
        isMenuActive = false;
    }

    public override void OnEnter() {
        base.OnEnter();
        if (State.ar<StateTopBar>().au()) {
            State.ar<StateTopBar>().b();
        }

        this.aK<StateTopBar>();
        countdownStarted = false;
        menuBarManager = State.ar<MenuBarManager>();
        menuBarManager.RegisterState(this);
        // Captured here so the first UpdateOrdered does not toggle the bar without a change.
        wasDisabledByModalState = IsDisabledByModalState;
        isMenuActive = true;
        raceMode = State.ar<ModeGameRace>();
        raceMode.SetTimeScale(1f);
        StateLoading o = State.ar<StateLoading>();
        // While StateLoading.au() is true, scene setup waits as the "InitScene" post-loading
        // action.
        if (o.au()) {
            raceMode.AddPostLoadingAction("InitScene", InitializeDuelScene);
        } else {
            InitializeDuelScene();
        }

        State.ar<OfflineProfileManager>().aM();
        // Training races send nothing; the transfer state is pushed only when at least one command
        // was queued.
        if (!raceMode.IsTraining) {
            i.INetworkRequest p = State.ar<AchievementManager>().CreateSendAchievementsCommand();
            if (p != null) {
                State.ar<StateNetworkTransfer>().AddCommand(p);
            }

            System.Collections.Generic.List<i.INetworkRequest> q = State.ar<AchievementManager>().CreateRankingCommands();
            if (q.Count > 0) {
                State.ar<StateNetworkTransfer>().AddCommands(q);
            }

            if (p != null || q.Count > 0) {
                this.aK<StateNetworkTransfer>();
            }
        }
    }

    public override void ConsumeBackInput(ref bool o) {
        // Handled only while the menu bar is visible; otherwise the input is left unconsumed.
        if (!CanvasMenuBar.Visible) {
            return;
        }

        o = true;
        RefreshMenuButtons();
    }

    protected override bool TryApplyPendingChanges() {
        State o = GetCurrentState();
        if (base.TryApplyPendingChanges()) {
            isMenuActive = true;
            if (o is StateGameAvatar) {
                raceMode.RefreshProfileSettings();
            } else if (o is StateGameSki) {
                StateGameSki p = State.ar<StateGameSki>();
                ModeGameRace q = State.ar<ModeGameRace>();
                Ghosts.SkiSettings r = p.EditedSki;
                var s = State.ar<ProfileManager>().CurrentProfile.Settings;
                // t is true only when OnlineSaved's a() holds and its C() returns true.
                var t = s.OnlineSaved.a() ? s.OnlineSaved.C() : false;
                // Settings that are not valid for the current mode, track and weather fall back to
                // the default preset before being applied and saved.
                if (!r.IsValidFor(q.CurrentGameMode, q.CurrentTrackName, q.CurrentWeather)) {
                    r.ApplyDefaultPreset();
                }

                if (t) {
                    // An OnlineSaved value of true stays true only if the ski was not changed.
                    s.OnlineSaved = (BuildConfiguration.OptionalValue<bool>)!p.HasSkiChanged;
                }

                q.SetRaceSettings(r);
                r.SaveToProfile();
            }

            return true;
        }

        return false;
    }

    public override void UpdateOrdered() {
        base.UpdateOrdered();
        // Runs only once the layout exists and no child state is open.
        if (RootControl != null && GetCurrentState() == null) {
            if (wasDisabledByModalState != IsDisabledByModalState) {
                var op = !IsDisabledByModalState;
                wasDisabledByModalState = IsDisabledByModalState;
                menuBarManager.ShowBar(this, op);
            }

            UpdateCountdown();
        }
    }

    protected virtual void QueueRaceStart() {
        this.RunDeferred(OnRaceStartQueued, true);
    }

    protected void EnsurePlayModeStarted() {
        if (!State.ar<StateLoading>().au()) {
            State.ar<ModePlay>().ReturnToMenu();
        }
    }

    protected virtual bool InitializeDuelScene() {
        // Returns false without changing anything when the race world is missing or its Tz is
        // false.
        if (raceMode.RaceWorld == null || !raceMode.RaceWorld.Tz) {
            return false;
        }

        raceMode.StartRace();
        raceMode.SetReplay(false);
        if (!raceMode.CurrentTrackTypeIsParallel) {
            raceMode.CreateSkier();
        }

        raceMode.RaceInfo.B();
        State.ar<Hud>().Reset();
        XmlGameEdition p = (XmlGameEdition)State.ar<GameArgumentsBase>().Edition;
        // Picks the layout variant by whether the edition has dress customization.
        string value = p.DressCustomization ? "avatar" : "non-avatar";
        A((Client.GuiLayout)GuiReader.A(this, "StateGameRaceStartDuel", new List<string>(new[] { value })));
        InitializeMenuBarAppearance();
        if (ButtonAddFriend != null) {
            ButtonAddFriend.OnAction = OnAddFriendClicked;
            UpdateAddFriendButton();
        }

        ButtonBack.Visible = false;
        ButtonStartDuel.OnAction = OnStartDuelClicked;
        ButtonSurrender.OnAction = OnSurrenderClicked;
        ButtonBack.OnAction = OnBackClicked;
        ButtonSettings.OnAction = OnSettingsClicked;
        ButtonSki.OnAction = OnSkiClicked;
        LabelP1.A(raceMode.Duel.aUc.arr);
        LabelP2.A(raceMode.Duel.aUC.arr);

        LabelLevelP1.A(string.Empty + State.ar<XpManager>().CurrentLevel());
        LabelLevelP2.A(string.Empty + raceMode.Duel.aUC.arV);

        // Friend duels show the duel's own win counts; other duel types show each player's aru
        // value.
        if (raceMode.CurrentRaceType == Magic.Game.Common.User.RaceType.DUEL_FRIEND) {
            LabelWinsP1.A(global::System.Convert.ToString(raceMode.Duel.aUb));
            LabelWinsP2.A(global::System.Convert.ToString(raceMode.Duel.aUB));
        } else {
            LabelWinsP1.A(global::System.Convert.ToString(raceMode.Duel.aUc.aru));
            LabelWinsP2.A(global::System.Convert.ToString(raceMode.Duel.aUC.aru));
        }

        RootControl.PerformLayout();
        startMenuCamera = UnityEngine.GameObject.Find("StartMenuCam");
        // The race camera is parented under StartMenuCam with an identity local transform, so the
        // menu animation moves it; its target camera stays paused until OnExit.
        if (startMenuCamera != null) {
            raceCamera = raceMode.RaceWorld.Ty;
            raceCameraParent = raceCamera.transform.parent;
            raceCamera.transform.parent = startMenuCamera.transform;
            raceCamera.transform.localPosition = UnityEngine.Vector3.zero;
            raceCamera.transform.localRotation = UnityEngine.Quaternion.identity;
            raceCamera.transform.localScale = UnityEngine.Vector3.one;
            TargetCameraBase targetCamera = raceCamera.GetComponent<TargetCameraBase>();
            targetCamera.Pause = true;
            startMenuCamera.GetComponent<UnityEngine.Animation>().Play();
        }

        State.ar<AchievementManager>().ApplyBonus();
        return true;
    }

    private void OpenAddFriend() {
        ModeGameRace o = State.ar<ModeGameRace>();
        if (o.RaceWorld == null || !o.RaceWorld.Tz) {
            return;
        }

        string p = o.Duel.aUC.arr;
        State.ar<StateFriends>().BeginAddFriend(p);
        this.aK<StateFriends>();
    }

    private void AskSurrender() {
        this.aK<StateConfirm>().Text.A(global::Client.Localizer.C("Duel.AskSurrender"));
    }

    private void StartRacing() {
        this.aL<StateGameRaceRacing>();
        State.ar<StateGameRaceRacing>().TimeOnline = duelExpireTime;
        AssetBundleManager.ReleaseUnusedAssets();
    }

    private void UpdateAddFriendButton() {
        // The add-friend button shows only when no friend entry matches the opponent.
        var value = State.ar<StateGameMenuFriendDuel>().Friends.Find(IsOpponent);
        if (ButtonAddFriend != null) {
            ButtonAddFriend.Visible = value == null;
        }
    }

    private void UpdateCountdown() {
        if (!countdownStarted && raceMode.CreditExpireTimestamp > 0f) {
            countdownStarted = true;
            duelExpireTime = raceMode.CreditExpireTimestamp;
            float o = global::Client.Logger.J();
            // Expiry is capped at now plus the race time limit: with now at 1000, expiry at 1500
            // and a limit of 300, the result is 1300.
            if (duelExpireTime > o + raceMode.RaceTimeMax) {
                duelExpireTime = o + raceMode.RaceTimeMax;
            }
        }

        float p = duelExpireTime - global::Client.Logger.J();
        if (p < 0f) {
            this.aL<StateGameRaceSurrenderDuel>();
            return;
        }

        // Remaining seconds are shown as minutes and zero-padded seconds: 125.7 gives 2 and 5,
        // shown as "2:05".
        int q = (int)p / 60;
        int r = (int)(p - q * 60);
        string s = q + ":" + r.ToString("00");
        if (LabelCountdown != null) {
            LabelCountdown.A(s);
        }
    }

    private void OnRaceStartQueued() {
        StartRacing();
    }

    private void OnAddFriendClicked(Button o) {
        OpenAddFriend();
    }

    private void OnStartDuelClicked(Button o) {
        QueueRaceStart();
    }

    private void OnSurrenderClicked(Button o) {
        AskSurrender();
    }

    private void OnBackClicked(Button o) {
        RefreshMenuButtons();
    }

    /// <summary>
    /// The settings and ski buttons pass their target states straight to OnChildStateClosed.
    /// </summary>
    private void OnSettingsClicked(Button o) {
        OnChildStateClosed(State.ar<StateGameOptions>());
    }

    private void OnSkiClicked(Button o) {
        OnChildStateClosed(State.ar<StateGameSki>());
    }

    private bool IsOpponent(Game2.FriendGroup.FriendEntry o) {
        // Compares the entry's arx to the opponent name shown in LabelP2.
        return o.arx == raceMode.Duel.aUC.arr;
    }
}
