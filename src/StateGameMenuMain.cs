using System;
using UnityEngine;
using Client;
using BuildConfiguration;
using Magic.Game.Common.User;
using Magic.Gui.Unity;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using Magic.Game.Common;
using Magic_Application;

/// @ingroup GameMenu
/// @{
/// @defgroup GuiManagerStateGame StateGameMenuMain
/// @{

/// This state is shown when the game menu content is loaded and after the user has been logged in.
public class StateGameMenuMain : StateGameMenuBar
{
  // ################################################################################
  // Constants
  // ################################################################################

  /// Time to wait until the overlay show/hide animation is started
  private const float TimeBeforeOverlayAnimationSec = 5.0f;

  /// Show/hide overlay time
  private const float ShowHideOverlayTimeSec = .5f;

  /// Time the overlay remains on the screen
  private const float VisibleOverlayTimeSec = .1f;

  /// Time the overlay needs to disappear
  private const float HideOverlayTimeSec = .5f;

  // ################################################################################
  // Members
  // ################################################################################

  /// Button to show back button image
  public Button ButtonBack = null;

  /// Button for the credits state
  public Button ButtonCredits = null;

  /// Button for the exit state
  public Button ButtonExit = null;

  /// Button for the settings state
  public Button ButtonSettings = null;

  /// Overlay used to create fade in/fade out effect
  public Image ImageOverlay = null;

  /// Time that has passed from the first change state callback
  private float waitingTimeCount = 0;

  /// Button for the main menu
  public Button ButtonPlay = null;

  /// Login procedure has already been queued
  private bool loginProcedureRun = false;

  // knowledge if the menu content has been loaded
  private bool menuLoaded = false;

  // knowledge about the exit button state
  private bool exitOperational = false;

  /// Overlay fade in animation
  private App.Ui.ControlTween overlayFadeIn = null;

  /// Overlay fade out animation
  private App.Ui.ControlTween overlayFadeOut = null;

  /// The menu is loaded on the first late enable
  private bool awaitingLateEnable = true;

  // ################################################################################
  // Metods
  // ################################################################################

  protected override void OnChildStateOpened(State o) {
    // Dropping both tweens and zeroing the timer halts the overlay cycle while a child state
    // covers the menu; it restarts 5 s after the content is visible again.
    ResetOverlay();
    CanvasContent.Visible = false;
    ButtonBack.Visible   = true;
    ButtonExit.Visible     = false;
    if (o is StateGameOptions) {
      ModeGameMenu modeGameMenu = State.ar<ModeGameMenu>();
      modeGameMenu.EnabledCameraAds = false;
    } else if (o is StateGameAvatar) {
      ModeGameMenu modeGameMenu = State.ar<ModeGameMenu>();
      modeGameMenu.EnabledCameraAds = false;
    }
    base.OnChildStateOpened(o);
  }

  protected override void OnBackPressed() {
    if (CloseContent()) {
      ShowMenuContent();
    }
  }

  public override void OnControlNodeAdded(ControlNode o) {
    if (o is StateGameMenuLicense) {
      UpdateLicenseState(true);
    }
    base.OnControlNodeAdded(o);    
  }

  public override void OnClose() {
    State.ar<MenuBarManager>().UnregisterState(this);
    State.ar<StateIga>().UnregisterState(this);
    
    base.OnClose();
    ModeGameMenu modeGameMenu = State.ar<ModeGameMenu>();
    modeGameMenu.EnabledCameraAds = false;
  }

  /// <summary>
  /// Only handled while the back button is hidden, i.e. while the main content is showing. Setting
  /// o to true marks the request as consumed, and the exit state then opens.
  /// </summary>
  public override void OnExitRequested(ref bool o) {
    if (!ButtonBack.Visible) {
      o = true;
      RunDeferred(new System.Action(OpenExitState), true);
    }
  }

  /// <summary>
  /// The first menu load happens here rather than in OnEnter. Clearing awaitingLateEnable lets
  /// later OnEnter calls load the menu directly.
  /// </summary>
  protected override void OnLateEnable() {
    base.OnLateEnable();
    awaitingLateEnable = false;
    LoadMenu();
    AchievementsAndAds.AdCounter iConfig = State.ar<AdManagerIga>().aM().a();
    iConfig.A(iConfig.A() + 1);
  }

  public void StopMenuMusic() {
    GameObject audioObject = GameObject.FindWithTag("MenuMusic");
    if (audioObject != null) {
      ScriptSoundGroup soundGroup = audioObject.GetComponent<ScriptSoundGroup>();
      if (soundGroup != null) {
        soundGroup.ag();
      }
    }
  }

  /// Resets the overlay and its animations
  private void ResetOverlay() {
    waitingTimeCount = 0;
    overlayFadeIn = null;
    overlayFadeOut = null;
    if (ImageOverlay != null) {
      ImageOverlay.Color.a = 0;
    }
  }

  /// Load game menu main screen
  public override void OnEnter() {
    base.OnEnter();
    ResetOverlay();
    // Cleared so that re-entering the state builds the menu again; LoadMenu returns early while
    // this is true.
    menuLoaded = false;

    // Before the first late enable the load is left to OnLateEnable, so the menu is never built
    // twice.
    if (!awaitingLateEnable) {
      LoadMenu();
    }

    ((ControlNode)this).d((ControlNode)State.ar<StateGameLoadDlcs>());
    // If the "Ads" DLC is not usable yet, the same method is registered as a callback for when the
    // DLC is delivered.
    if (!ApplyAdvertisementsFromDlc("Ads")) {
      State.ar<StateGameLoadDlcs>().RequestDlc("Ads", ApplyAdvertisementsFromDlc);
    }
  }

  /// Starts overlay fade out animation
  private void StartOverlayFadeOut() {
    // Fades to alpha 0 over 0.5 s with no delay, then restarts the cycle. A full cycle is 0.5 s
    // fade-in + 0.1 s hold + 0.5 s fade-out = 1.1 s.
    overlayFadeOut = new App.Ui.ControlTween(ImageOverlay, HideOverlayTimeSec, 0, new System.Action(this.RestartOverlayAnimation), 0, 0);
    overlayFadeOut.Start();
  }

  /// Starts overlay fade-in animation
  private void StartOverlayFadeIn() {
    // The null check makes repeated calls from UpdateOrdered after the 5 s threshold harmless;
    // only RestartOverlayAnimation clears it to begin a new cycle.
    if (overlayFadeIn == null) {
      overlayFadeIn = new App.Ui.ControlTween(ImageOverlay, ShowHideOverlayTimeSec, 1.0f, new System.Action(this.StartOverlayFadeOut), 0, VisibleOverlayTimeSec);
      overlayFadeIn.Start();
    }
  }

  /// Update game menu main screen
  /// Adds overlay animation
  public override void UpdateOrdered() {
    base.UpdateOrdered();
    // Running tweens keep advancing even while a modal state is open; only the idle timer below is
    // paused.
    if (overlayFadeIn != null && overlayFadeIn.IsRunning) {
      overlayFadeIn.Update();
    }
    if (overlayFadeOut != null && overlayFadeOut.IsRunning) {
      overlayFadeOut.Update();
    }
    // The idle timer only counts while the menu content is visible and no modal state is open.
    if (IsDisabledByModalState
      || (CanvasContent != null && CanvasContent.Visible == false)) {
      return;
    }
    waitingTimeCount += Time.deltaTime;

    if (waitingTimeCount >= TimeBeforeOverlayAnimationSec) {
      StartOverlayFadeIn();
    }
  }

  /// Shows game menu main
  protected virtual bool LoadMenu() {
    // Guard against building controls and registering with the menu bar and ad managers twice.
    if (menuLoaded) {
      return false;
    }

    menuLoaded = true;

    State.B("menu_main", null);
    A(GuiReader.A(this, "StateMenuMain"));

    State.ar<MenuBarManager>().RegisterState(this);
    
    InitializeMenuBarAppearance();

    ImageOverlay.Color.a = 0;
    State.ar<StateIga>().RegisterState(this);
    State.ar<StateIga>().ApplyAds(RootControl, null, true);

    XmlGameUserConfig configuration = (XmlGameUserConfig)State.ar<UserConfigManager>().Config;
    // A negative visit count disables counting; a value of -1 stays -1.
    if (configuration.MainMenuVisits > -1) {
      configuration.MainMenuVisits++;
    }

    ModeGameMenu modeGameMenu = State.ar<ModeGameMenu>();
    modeGameMenu.EnabledCameraAds = true;

    RootControl.PerformLayout();
    // The exit button is never offered on iPhone; ShowMenuContent restores this same value.
    exitOperational = Application.platform != RuntimePlatform.IPhonePlayer;
    ButtonPlay.OnAction = OnPlayClicked;
    ButtonBack.Visible    = false;
    ButtonSettings.OnAction = OnSettingsClicked;
    ButtonCredits.OnAction  = OnCreditsClicked;
    ButtonBack.OnAction       = OnBackClicked;
    ButtonExit.OnAction         = OnExitClicked;
    ButtonExit.Visible           = exitOperational;

    UpdateLicenseState(false);

    Game game = State.ar<Game>();
    game.CheckPendingPts = false;

    aK<StateTopBar>();
    CheckLoginProcedure();

    return true;
  }

  protected virtual void CheckLoginProcedure() {
    // Only a non-default profile has credentials to log in with; the queue is started in either
    // case.
    bool loggedIn = !State.ar<ProfileManager>().CurrentProfile.IsDefaultProfile;
    // A social game first finds (or registers) the social user's account; other editions pass it at once.
    State.ar<StateQueueManager>().a(State.ar<StateMenuFbGame>());
    if (loggedIn) {
      // run login procedure in the background
      State.ar<StateQueueManager>().A(RunLoginProcedure);
    }
    State.ar<StateQueueManager>().aH();
  }

  private void RunLoginProcedure(StateQueueManager o) {
    // If the login already ran for this instance, the entry removes itself from the queue, so the
    // login is queued at most once per instance.
    if (loginProcedureRun) {
      State.ar<StateQueueManager>().a(RunLoginProcedure);
      return;
    }

    loginProcedureRun = true;

    State.ar<StateGameLoginProcedure>().Nickname        = State.ar<ProfileManager>().CurrentProfile.Player.Nickname;
    // A social game's account has no password: it logs in by its social id, as the transfer's relogin does.
    State.ar<StateGameLoginProcedure>().EncodedPassword = State.ar<GameArgumentsBase>().Edition.FacebookGame
      ? State.ar<ProfileManager>().CurrentProfile.Player.SocialId
      : State.ar<ProfileManager>().CurrentProfile.Player.Password;

    // Hands the login state to the queue manager that invoked this entry.
    o.a(State.ar<StateGameLoginProcedure>());
  }

  protected virtual void ShowMenuContent() {
    // Reverses what OnChildStateOpened hid: content visible, camera ads on, back hidden, exit
    // restored.
    CanvasContent.Visible = true;
    ModeGameMenu modeGameMenu = State.ar<ModeGameMenu>();
    modeGameMenu.EnabledCameraAds = true;
    ButtonBack.Visible   = false;
    ButtonExit.Visible     = exitOperational;
  }

  private bool UpdateLicenseState(bool force = false) {
    return false;
  }

  private bool ApplyAdvertisementsFromDlc(string name) {
    DlcManager.LoadState result;
    bool applied = 
      DlcManager.Ready && DlcManager.LoadedDlcs.TryGetValue(name, out result) && result == DlcManager.LoadState.Loaded
        ;
    if (applied) ShopTextureSwitcher.LoadShopTextures(this, name);
    Client.Logger.A(LogCat.DLC, this.GetType().FullName + "::ApplyAdvertisementsFromDlc() -> " + applied);
    return applied;
  }

  private void OpenExitState() {
    aK<StateMenuExit>();
  }

  private void RestartOverlayAnimation() {
    overlayFadeIn = null;
    StartOverlayFadeIn();
  }

  private void OnPlayClicked(Button button) {
    // Opening the mode selection is deferred through A; OnExitClicked passes false instead of
    // true.
    RunDeferred(new System.Action(OpenModeSelection), true);
  }

  private void OnSettingsClicked(Button button) {
    OnChildStateOpened(State.ar<StateGameOptions>());
  }

  private void OnCreditsClicked(Button button) {
    // Called before opening credits; its result is ignored here, unlike in OnBackPressed.
    CloseContent();
    a(State.ar<StateMenuCredits>());
  }

  private void OnBackClicked(Button button) {
    OnBackPressed();
  }

  private void OnExitClicked(Button button) {
    RunDeferred(new System.Action(ShowExitState), false);
  }

  private void OpenModeSelection() {
    aL<StateGameMenuModeSelection>();
  }

  private void ShowExitState() {
    aK<StateMenuExit>();
  }
}
