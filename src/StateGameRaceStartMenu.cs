/*
 * Runs the pre-race menu: on entry it prepares the race, loads the layout, wires the buttons and
 * parks the racer avatar under the start-menu camera, and on exit it puts the avatar back. The
 * ghost, ski and settings buttons open child panels through ResolveChildState, which hides the
 * menu content until SaveSkiSettings shows it again and stores ski edits. Start defers
 * OnStartMode, which compares the ghost setup captured in OnEnter with the current user config.
 * Outside training it goes through StateWorldLeaders to a new game when that setup changed, the
 * credit is invalid or the race info waits. Back saves an open panel or returns to the menu.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using Magic.Gui.Unity.Controls;
using Magic.Game.Common.User;
using Client;

public class StateGameRaceStartMenu : StateGameMenuBar
{
  /// <summary>
  /// Read by OnStartMode to force the new-game path; OnStartMode also sets it when the ghost config
  /// changed, and OnExit clears it.
  /// </summary>
  public bool ForceNewGame;

  private GameObject Cam_;
  private GameObject avatar_;
  private bool Selectable_;
  private bool ModalSelectable_;
  private MenuBarManager menuBar_;
  /// <summary>
  /// HasMultiGhost_, IsSmartGhost_ and GhostNames_ form a snapshot of the ghost config taken in
  /// OnEnter, compared by MultiGhostIsConfigChange.
  /// </summary>
  private bool HasMultiGhost_;        // same as State::XmlUserConfig.MultiGhost
  private bool IsSmartGhost_;      // same as State::XmlUserConfig.Ghost::MultiModeManual
  private List<string> GhostNames_;   // same as State::XmlUserConfig.Ghost::MultiGhosts
  private Transform OriginalParent_;
  /// <summary>
  /// True after entering or after a panel is saved; ResolveChildState clears it while a child panel
  /// is open.
  /// </summary>
  protected bool initialized;

  public Button ButtonBack;
  public Button ButtonGhost;
  public Button ButtonSettings;
  public Button ButtonSki;
  public Button ButtonStart;

  /// <summary>
  /// Undoes BuildMenu's camera setup; the avatar is reparented back only when a camera was found,
  /// the one case in which BuildMenu moved it.
  /// </summary>
  private void OnDestroy_()
  {
    if (Cam_ != null)
    {
      // Foolproof stop the animation
      Cam_.GetComponent<Animation>().Stop();
      avatar_.transform.parent = OriginalParent_;
    }
    
    avatar_ = null;
    OriginalParent_ = null;
    Cam_ = null;

    initialized = false;
  }

  protected override void ResolveChildState(State nextNode_)
  {
    if (nextNode_ is StateGameSki)
    {
      // Attempt to feed the parameters with the current ski
      var stateGameRace_ = State.GetAs<ModeGameRace>();

      // A private tournament with forced ski settings opens the ski panel locked on them;
      // SaveSkiSettings then skips saving a locked ski.
      if (stateGameRace_.IsPrivateTournament && stateGameRace_.ForceSkiSettings != null)
      {
        State.GetAs<StateGameSki>().SetOriginalSki(stateGameRace_.ForceSkiSettings);
        State.GetAs<StateGameSki>().SetLockState(true);
      }
      else
      {
        State.GetAs<StateGameSki>().SetOriginalSki(State.GetAs<ModeGameRace>().GetRaceSettings());
      }
    }
    else if (nextNode_ is StateGameRaceGhost)
    { // Si entrar en config de ghost
      // The ghost button passes StateGameRaceGhost, which is swapped here for the training or
      // normal panel from GetGhostState.
      nextNode_ = GetGhostState();
    }

    base.ResolveChildState(nextNode_);
    this.initialized = false;

    // The panel lies over the menu's own buttons: they are hidden while it is open, so a tap reaches only the panel.
    if (CanvasContent != null)
    {
      CanvasContent.Visible = false;
    }
  }

  /// <summary>
  /// Get the ghost panel according to the mode (training or normal)
  /// </summary>
  protected virtual State GetGhostState()
  {
    if (State.GetAs<ModeGameRace>().IsTraining)
    {
      return State.GetAs<StateGameRaceGhostTraining>();
    }
    return State.GetAs<StateGameRaceGhost>();
  }


  /// <summary>
  /// HandleBack
  /// </summary>
  protected override void HandleBack()
  {
    // Back first tries to save an open panel; only when SaveSkiSettings returns false is the
    // return to the menu run, deferred.
    if (SaveSkiSettings() == false)
    {
      RunDeferred(new System.Action(ContinueToPlay), true);
    }
  }


  public override void OnTransferNode(ControlNode nodeBack_)
  {
    base.OnTransferNode(nodeBack_);

    if (nodeBack_ is StateWorldLeaders) // <-- WorldLeaders
    {
      // StateWorldLeaders is opened by OnStartMode for a new game; when it returns, the menu
      // switches to StateGameRaceNewGame and skips the achievement step.
      this.SwitchTo<StateGameRaceNewGame>(); // <--- StateGameRaceNewGame
      return;
    }

    var stateData_ = nodeBack_ as StateNetworkTransfer;
    if (stateData_ != null)
    {
      State.GetAs<AchievementManager>().OnNetworkTransferCompleted(this, stateData_);
    }
  }


  public override void OnExit()
  {
    State.GetAs<MenuBarManager>().UnregisterState(this);

    base.OnExit();

    State.GetAs<StateIga>().UnregisterState(this);

    // ForceNewGame lasts one visit: it is cleared on each exit.
    ForceNewGame = false;

    OnDestroy_();

  }

  /// <summary>
  /// OnEnter
  /// </summary>
  public override void OnEnter()
  {
    base.OnEnter();

    this.FindAs<StateTopBar>();

    // MenuBarManager
    menuBar_ = State.GetAs<MenuBarManager>();
    menuBar_.RegisterState(this);

    // Set modal Selectable
    ModalSelectable_ = IsDisabledByModalState;

    // Find multi ghost settings
    var config_ = State.GetAs<UserConfigManager>().Config as XmlGameUserConfig;
    // The ghost config is copied so OnStartMode can tell whether it changed during this visit;
    // e.g. names A, B at entry and A, C at start force a new game.
    HasMultiGhost_ = config_.MultiGhost;
    IsSmartGhost_ = config_.MultiModeManual;

    GhostNames_ = new List<string>();
    foreach (var ghostItem_ in config_.MultiGhosts)
    {
      GhostNames_.Add(ghostItem_.Name);
    }

    initialized = true;

    State.GetAs<ModeGameRace>().SetTimeScale(1f);

    // init
    if (State.GetAs<StateLoading>().IsActive())
    {
      // While the loading screen is active, BuildMenu is handed to the race mode under the key
      // InitScene instead of running now.
      State.GetAs<ModeGameRace>().Push("InitScene", BuildMenu);
    }
    else
    {
      BuildMenu();
    }

    if (State.GetAs<ModeGameRace>().SwitchToTournament)
    {
      State.GetAs<ModeGameRace>().SwitchToTournament = false;
    }

    // Show exceptional message
    if (State.GetAs<ModeGameRace>().CurrentRaceType == RaceType.TOURNAMENT)
    {
      // Selectable_ is set on the first tournament entry and OnExit does not reset it, so the
      // tournament message text is set once per instance.
      if (Selectable_ == false)
      {
        Selectable_ = true;
        var message = Localizer.Get("StateGameRaceStartMenu.TournamentMessage");
        // Concatenating with an empty string turns a null track name into an empty key instead of
        // passing null.
        message = message.Replace("%track%", Localizer.Get("" + State.GetAs<ModeGameRace>().CurrentTrackName));
        this.FindAs<StateMessage>().Text.SetText(message);
      }
    }


    // Outside training, pending achievement and ranking commands are queued, and FindAs is called
    // for the transfer state only when at least one command was added.
    if (State.GetAs<ModeGameRace>().IsTraining == false)
    {
      var achievementData_ = State.GetAs<AchievementManager>().CreateSendAchievementsCommand();
      if (achievementData_ != null)
      {
        State.GetAs<StateNetworkTransfer>().AddCommand(achievementData_);
      }

      var achievementReplays_ = State.GetAs<AchievementManager>().CreateRankingCommands();
      if (achievementReplays_.Count > 0)
      {
        State.GetAs<StateNetworkTransfer>().AddCommands(achievementReplays_);
      }

      if (achievementData_ != null || achievementReplays_.Count > 0)
      {
        this.FindAs<StateNetworkTransfer>();
      }
    }
  }


  public override void ConsumeBackInput(ref bool Esc_)
  {
    // While the global menu bar cannot take input, the back key is left unconsumed.
    if (CanvasMenuBar.GlobalCanInteract == false)
    {
      return;
    }

    Esc_ = true;
    HandleBack();
  }

  protected override bool SaveSkiSettings()
  {
    // The focus is read before the base call so the branches below act on the panel that was open
    // when saving began.
    State stateFocus_ = GetStateFocus();

    if (base.SaveSkiSettings())
    {
      initialized = true;

      if (CanvasContent != null)
      {
        CanvasContent.Visible = true;
      }

      if (stateFocus_ is StateGameAvatar)
      {
        State.GetAs<ModeGameRace>().RefreshProfileSettings();
      }
      else if (stateFocus_ is StateGameSki)
      {
        StateGameSki stateSki_ = State.GetAs<StateGameSki>();
        // A locked ski, from forced private tournament settings, is neither validated nor saved.
        if (stateSki_.WasLocked == false)
        {
          var modeRace_ = State.GetAs<ModeGameRace>();
          var editedSki = stateSki_.EditedSki;
          var onlineSaved_ = State.GetAs<ProfileManager>().CurrentProfile.Settings.OnlineSaved;
          bool isOnlineSaved_ = false;
          // A missing OnlineSaved value counts as false.
          if (onlineSaved_.HasValue)
          {
            isOnlineSaved_ = onlineSaved_.Value;
          }

          // A ski not valid for the current mode, track and weather is reset to its default preset
          // before it is stored.
          if (modeRace_ != null && (editedSki.IsValidFor(modeRace_.CurrentGameMode, modeRace_.CurrentTrackName, modeRace_.CurrentWeather)) == false)
          {
            editedSki.ApplyDefaultPreset();
          }

          // OnlineSaved is only lowered here: when it was true it stays true only if the ski was
          // not changed.
          if (isOnlineSaved_)
          {
            State.GetAs<ProfileManager>().CurrentProfile.Settings.OnlineSaved = !stateSki_.HasSkiChanged;
          }

          if (modeRace_ != null)
          {
            modeRace_.SetRaceSettings(editedSki);
          }

          editedSki.SaveToProfile();
        }
      }

      return true;
    }

    return false;
  }

  /// <summary>
  /// Update
  /// </summary>
  public override void UpdateOrdered()
  {
    base.UpdateOrdered();

    // Update ModalSelectable
    if (RootControl != null && GetStateFocus() == null)
    {
      // The bar is re-shown only when the modal flag changes while no child panel has focus, and
      // is selectable when no modal state disables the menu.
      if (ModalSelectable_ != IsDisabledByModalState)
      {
        bool isSelectable_ = !IsDisabledByModalState;
        ModalSelectable_ = IsDisabledByModalState;
        menuBar_.ShowBar(this, isSelectable_);
      }
    }
  }

  // ----------------------------------------------------------------------------------------------
  protected virtual void DeferDecideNextState()
  {
    RunDeferred(new System.Action(OnStartModeDeferred), true);
  }

  /// <summary>
  /// Get the keys for the gui reader
  /// </summary>
  protected virtual System.Collections.Generic.List<string> GetGuiReaderKeys()
  {
    return new System.Collections.Generic.List<string>() { };
  }

  /// <summary>
  /// Continue to play
  /// </summary>
  protected void ContinueToPlay()
  {
    if ((State.GetAs<StateLoading>().IsActive()) == false)
    {
      State.GetAs<ModePlay>().ReturnToMenu();
    }
  }

  protected virtual bool BuildMenu()
  {
    // Check init conditions
    var stateRace_ = State.GetAs<ModeGameRace>();
    // Returns false without building when the race world is missing or not done.
    if (stateRace_.RaceWorld == null || stateRace_.RaceWorld.IsDone == false)
    {
      return false;
    }

    // Init race
    stateRace_.StartRace();
    stateRace_.SetReplay(false);

    if (stateRace_.CurrentTrackTypeIsParallel == false)
    {
      stateRace_.CreateSkier();
    }

    stateRace_.RaceInfo.Init();

    State.GetAs<Hud>().Reset();

    // Control Init
    this.SetLayout(Magic.Gui.Unity.Reader.GuiReader.LoadDesignForState(this, "StateGameRaceStartMenu", GetGuiReaderKeys()));
    this.LoadXML();

    State.GetAs<StateIga>().RegisterState(this);
    State.GetAs<StateIga>().ApplyAds(this.RootControl, null, true);

    // Init controls
    ButtonStart.OnClick = new Action<Button>(ButtonStart_OnClick);
    // In a private tournament Start is enabled only while the profile has starts left for that
    // tournament; 0 left disables it.
    if (stateRace_.IsPrivateTournament)
    {
      // Disable when no start applicable
      ButtonStart.ToggleControl(State.GetAs<ProfileManager>().CurrentProfile.StartsLeft(stateRace_.CurrentTournamentId) > 0);
    }

    ButtonBack.OnClick = new Action<Button>(ButtonBack_OnClick);
    ButtonSettings.OnClick = new Action<Button>(ButtonSettings_OnClick);
    ButtonSki.OnClick = new Action<Button>(ButtonSki_OnClick);
    ButtonGhost.OnClick = new Action<Button>(ButtonGhost_OnClick);

    // Update controls
    RootControl.Update();

    // Find the node that contains the racer that will appear on the starting page
    Cam_ = GameObject.Find("StartMenuCam");
    // The racer is moved to the camera's origin with no rotation and unit scale, its camera target
    // paused and the camera animation played; OnDestroy_ reverses the parenting.
    if (Cam_ != null)
    {
      avatar_ = stateRace_.RaceWorld.DiverNode;
      OriginalParent_ = avatar_.transform.parent;
      avatar_.transform.parent = Cam_.transform;
      avatar_.transform.localPosition = UnityEngine.Vector3.zero;
      avatar_.transform.localRotation = UnityEngine.Quaternion.identity;
      avatar_.transform.localScale = Vector3.one;

      var diver_ = avatar_.GetComponent<TargetCameraBase>();
      diver_.Pause = true;

      Cam_.GetComponent<Animation>().Play();
    }

    State.GetAs<AchievementManager>().ApplyBonus();

    return true;
  }

  private bool MultiGhostIsConfigChange()
  {
    var configUser_ = State.GetAs<UserConfigManager>().Config as XmlGameUserConfig;

    // A change of either multi-ghost flag, of the ghost count or of any name at the same index
    // counts; the same names in a new order also do.
    if (HasMultiGhost_ != configUser_.MultiGhost || IsSmartGhost_ != configUser_.MultiModeManual)
    {
      return true;
    }

    if (GhostNames_.Count != configUser_.MultiGhosts.Count)
    {
      return true;
    }

    for (int i = 0; i < configUser_.MultiGhosts.Count; ++i)
    {
      var o = configUser_.MultiGhosts[i];
      if (o.Name != GhostNames_[i])
      {
        return true;
      }
    }

    return false;
  }

  private void OnStartMode()
  {
    var stateRace_ = State.GetAs<ModeGameRace>();

    if (stateRace_.CheckSwitchToTournament())
    {
      // When the race mode asks to switch to a tournament, the configured race type is set to 3
      // and the menu returns to play instead of starting.
      State.GetAs<UserConfigManager>().Config.RaceType = 3;
      ContinueToPlay();
      return;
    }

    if (ForceNewGame == false)
    {
      // An already forced new game stays forced; otherwise a ghost config change forces one.
      ForceNewGame |= MultiGhostIsConfigChange();
    }

    // Outside training a new game is started when the credit is invalid, the race info waits or a new game is forced
    if (stateRace_.IsTraining == false && ((stateRace_.IsCreditValid == false) || stateRace_.RaceInfo.Wait == true || ForceNewGame))
    {
      this.FindAs<StateWorldLeaders>();
    }
    else
    {
      this.SwitchTo<StateGameRaceRacing>();
    }

    // Unused asset bundles are released after either path.
    AssetBundleManager.ReleaseUnusedAssets();
  }

  // ----------------------------------------------------------------------------------------------
  private void OnStartModeDeferred()
  {
    OnStartMode();
  }

  private void ButtonStart_OnClick(Button selectedControl_)
  {
    DeferDecideNextState();
  }

  private void ButtonBack_OnClick(Button selectedControl_)
  {
    HandleBack();
  }

  private void ButtonSettings_OnClick(Button selectedControl_)
  {
    SetButtonMenuSelect(ButtonSettings);
    ResolveChildState(State.GetAs<StateGameOptions>());
  }

  private void ButtonSki_OnClick(Button selectedControl_)
  {
    SetButtonMenuSelect(ButtonSki);
    ResolveChildState(State.GetAs<StateGameSki>());
  }

  private void ButtonGhost_OnClick(Button selectedControl_)
  {
    SetButtonMenuSelect(ButtonGhost);
    ResolveChildState(State.GetAs<StateGameRaceGhost>());
  }
}
