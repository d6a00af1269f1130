/*
 * The mode selection screen builds one swipe page per game type of the current edition and fills
 * each page with a card on a later frame, one card per frame. The swipe controller reports page
 * changes, and the game type of the page in view is saved in the user config. Tapping a card's
 * play button either shows a locked toast or saves the choice and routes to the duel, online or
 * track selection state. Locale, profile, login and unlock events refresh titles, invitation
 * counts and lock overlays of the cards that exist so far.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Client;
using BuildConfiguration;
using Magic.Game.Common.User;
using Magic.Gui.Unity;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using Magic_Application;
using UnityEngine;
using Magic.Game.Common;
using Canvas = Magic.Gui.Unity.Controls.Canvas;

/// @ingroup GameMenu
/// @{
/// @defgroup GuiManagerStateGameModeSelection StateGameMenuModeSelection
/// @{

/// This state is shown when the user decides to launc the game from the main menu.
/// It lets the user choose between several game types.
public class StateGameMenuModeSelection : StateGameMenuBar
{
  // ################################################################################
  // Constants
  //

  /// Modes that appear in the **GamesmodeSelection** screen.
  [ObfuscatorSkipType]
  [System.Xml.Serialization.XmlType("GameTypeId")]
  public enum GameType : int
  {
    /// <summary>
    /// The member names become part of asset and text keys, since the enum is concatenated into
    /// strings: WORLDCUP gives the texture "Gui/Textures/ImageModeWORLDCUP.png" and the title key
    /// "StateMenuModeSelection.WORLDCUP", so renaming a member changes which assets and texts are
    /// found.
    /// </summary>
    PRACTICE     = 0,
    WORLDCUP     = 1,
    BONUSCUP     = 2,
    FRIENDDUEL   = 3,
    TEAMRACE     = 4,
    PUBLICDUEL   = 5,
  }

  // ################################################################################
  // Types
  //

  /// Knowledge about a single mode that is available in **GameModeSelection** screen
  protected class ModeCard
  {
    /// <summary>
    /// These controls are looked up by id in the constructor and stay null when the card is built
    /// without content.
    /// </summary>
    public Button ButtonPlay = null;
    public Canvas CanvasInvitations = null;
    public Label LabelInvitations = null;
    public Label LabelTitle = null;

    // ################################################################################
    // Members
    //

    /// Control that holds the whole mode and it's configuration inside
    public Canvas cardCanvas = null;

    /// The game type
    public GameType gameType;

    /// Image that holds the mode icon
    public Magic.Gui.Unity.Controls.Image ImageMode = null;

    /// textual information about tha game mode
    public Text TextInfo = null;

    // mode locked
    public Canvas CanvasLocked    = null;
    public Magic.Gui.Unity.Controls.Label LabelUnlock    = null;
    /// <summary>
    /// Set by RefreshUnlockState through an out argument; null means the game type has no unlock
    /// rule, which counts as unlocked at level 1.
    /// </summary>
    private XmlUnlockGameType unlock  = null;

    public Canvas CanvasTournament = null;
    /// <summary>
    /// True while a cup event of this game type is running; it switches the card between its normal
    /// and tournament backgrounds.
    /// </summary>
    private bool isTournament = false;

    // ################################################################################
    // Methods
    //

    public ModeCard(GameType type, Canvas controlTemplate, Canvas controlContent) {
      // The page canvas is stored as the card's identity: OnPageChanged and SelectSavedCard find a
      // card by comparing it with a page canvas.
      cardCanvas = controlTemplate;
      gameType = type;

      // Without content only the page and type are set; RefreshTitle, RefreshUnlockState and
      // SetInvitationCount use the controls fetched below, so they need a card built with content.
      if (controlContent != null) {
        // get the information for this mode
        isTournament = State.ar<StateGameMenuModeSelection>().IsTimedGameTypeActive(type);

        Magic.Gui.Unity.Controls.Image imageBgMode       = controlContent.GetControlById<Magic.Gui.Unity.Controls.Image>("ImageBg");
        Magic.Gui.Unity.Controls.Image imageBgModeTitle  = controlContent.GetControlById<Magic.Gui.Unity.Controls.Image>("ImageBgTitle");
        Magic.Gui.Unity.Controls.Image imageBgModeTitleTournament = controlContent.GetControlById<Magic.Gui.Unity.Controls.Image>("ImageBgTitleTournament");
        Magic.Gui.Unity.Controls.Image imageBgModeTournament = controlContent.GetControlById<Magic.Gui.Unity.Controls.Image>("ImageBgTournament");
        Magic.Gui.Unity.Controls.Image imageBorderTournament = controlContent.GetControlById<Magic.Gui.Unity.Controls.Image>("ImageBorderTournament");

        // The normal and tournament backgrounds are shown exclusively: exactly one of the two sets
        // is visible for any card.
        imageBgMode.Visible  = imageBgModeTitle.Visible = !isTournament;

        imageBgModeTitleTournament.Visible  = imageBgModeTournament.Visible = imageBorderTournament.Visible = isTournament;

        LabelTitle     = controlContent.GetControlById<Magic.Gui.Unity.Controls.Label>("LabelTitle");
        ButtonPlay     = controlContent.GetControlById<Magic.Gui.Unity.Controls.Button>("ButtonPlay");
        LabelInvitations = controlContent.GetControlById<Magic.Gui.Unity.Controls.Label>("LabelInvitations");
        CanvasInvitations  = controlContent.GetControlById<Magic.Gui.Unity.Controls.Canvas>("CanvasInvitations");
        CanvasTournament = controlContent.GetControlById<Magic.Gui.Unity.Controls.Canvas>("CanvasTournament");

        CanvasLocked       = controlContent.GetControlById<Magic.Gui.Unity.Controls.Canvas>("CanvasLocked");
        LabelUnlock        = controlContent.GetControlById<Magic.Gui.Unity.Controls.Label>("LabelUnlock");

        ImageMode      = controlContent.GetControlById<Magic.Gui.Unity.Controls.Image>("ImageMode");
        ImageMode.A(AssetBundleManager.LoadAssetWithDependencies(State.ar<StateGameMenuModeSelection>(), "Gui/Textures/ImageMode" + type + ".png", true) as Texture2D);

        CanvasTournament.Visible = isTournament;

        TextInfo       = controlContent.GetControlById<Magic.Gui.Unity.Controls.Text>("TextInfo");
        // Must run after CanvasLocked and LabelUnlock are fetched above, because it writes to
        // both.
        RefreshUnlockState();

        ButtonPlay.a("ButtonPlay" + type);
        // Invitations stay hidden until SetInvitationCount reports a count above zero.
        CanvasInvitations.Visible = false;
      }
    }


    // ################################################################################
    // Properties

    public bool IsLocked() {
      return unlock != null ? unlock.IsLocked() : false;
    }

    public int GetLevel() {
      return unlock != null ? unlock.Level : 1;
    }

    // ################################################################################
    // Methods

    public void RefreshUnlockState() {
      // The bool result is ignored; the lock comes from the returned entry's own IsLocked check.
      AppConfigStore.GetSection<XmlUnlocks>().IsGameTypeLocked(gameType, out unlock);
      CanvasLocked.Visible = IsLocked();

      if (unlock != null) {
        string unlockReason = Localizer.C(LabelUnlock.TextKey);
        // The localized text is read from the label's TextKey each time, so with Level 5 every
        // %level% in it is replaced by 5.
        unlockReason = unlockReason.Replace("%level%", "" + unlock.Level);
        LabelUnlock.A(unlockReason);
      }
    }

    /// Updates texts in card deck
    public void RefreshTitle() {
      LabelTitle.A(Localizer.C("StateMenuModeSelection." + gameType));
      // The info key is the control's own TextKey plus a dot and the enum name, so each game type
      // needs its own entry under that key.
      TextInfo.A(Localizer.C(TextInfo.TextKey + "." + gameType));
    }

    public void SetInvitationCount(int count) {
      // A count of 0 hides the bubble, 42 shows "42" and 150 shows "99+".
      CanvasInvitations.Visible = count > 0;
      LabelInvitations.A(string.Empty + (count > 99 ? "99+" : count.ToString()));
      CanvasInvitations.Visible = count > 0;
    }
  }

  // ################################################################################
  // Members
  //

  public Button ButtonBack = null;
  public Button ButtonSettings = null;

  public Canvas CanvasDots = null;
  public Canvas CanvasModeSwipe = null;
  public Canvas CanvasPage = null;
  public Canvas CanvasSwipeContent = null;
  public Magic.Gui.Unity.Controls.Image ImageDots = null;

  /// <summary>
  /// One canvas per game type; the list index is the swipe page index passed to OnPageChanged. Null
  /// before OnLateEnable and after OnClose.
  /// </summary>
  protected System.Collections.Generic.List<Canvas> pageCanvases = null;
  protected XmlGameUserConfig userConfig = null;
  protected XmlGameEdition edition = null;

  /// <summary>
  /// Filled one card per frame by CreateModeCards, so it can hold fewer cards than pageCanvases has
  /// pages while that runs.
  /// </summary>
  protected System.Collections.Generic.List<ModeCard> modeCards;
  protected ModeCard selectedCard;

  private App.Ui.SwipeController swipeController = null;

  /// <summary>
  /// Kept so OnClose can stop card creation that is still in progress.
  /// </summary>
  private IEnumerator cardRoutine = null;
  /// <summary>
  /// Game types still waiting for a card; AddModeCard takes them from the front, so cards follow
  /// the edition's order.
  /// </summary>
  private List<GameType> remainingGameTypes = null;


  // ################################################################################
  // Methods

  protected override void OnChildStateOpened(State o) {
    CanvasContent.Visible = false;

    // Only the options state turns camera ads off here; other child states leave them as they are.
    if (o is StateGameOptions) {
      ModeGameMenu modeGameMenu = State.ar<ModeGameMenu>();
      modeGameMenu.EnabledCameraAds = false;
    }
    base.OnChildStateOpened(o);
  }

  protected override void UpdateSaleSuggestion() {
    // Back first tries to close open content and shows the cards again; only when nothing was
    // closed does it return to the main menu.
    if (CloseContent()) {
     CanvasContent.Visible = true; 
    } else {
      RunDeferred(new System.Action(OpenMainMenu), true);
    }    
  }

  /// Update layout
  protected override void LayoutPages() {
    // Guards against layout before BuildPages or after OnClose, when there are no pages.
    if(pageCanvases == null) {
      return;
    }

    base.LayoutPages();

    int mode = 0;
    foreach (Magic.Gui.Unity.Controls.Canvas canvasMode in pageCanvases) {
      // Pages sit side by side at index times page width: with 800 wide pages, page 2 is placed at
      // 1600.
      canvasMode.C(mode * canvasMode.LocalRect.width);
      mode++;
    }

    // Centres the visible part of the dot strip: a UvRect width of 0.4 gives factor 0.3, and with
    // a 200 wide image x is 60, added to CanvasDots' left edge.
    float factor = (1f - ImageDots.UvRect.width) * .5f;
    float x = ImageDots.LocalRect.width * factor;
    CanvasDots.C(CanvasDots.LocalRect.xMin + x);

    swipeController.A();

    // On the first layout from OnLateEnable no card exists yet, so the lookup finds nothing and
    // selectedCard becomes null.
    SelectSavedCard();
    CanvasDots.Visible = true;
  }

  private void SelectSavedCard() {
    // Null when the saved game type has no card, either because it is not in this edition or
    // because its card is not built yet.
    selectedCard = modeCards.Find(card => card.gameType == userConfig.GameType);
    if (selectedCard != null) {
      swipeController.a(selectedCard.cardCanvas);
    }
  }

  public override void OnOnlineStateAdded(ControlNode o) {

    base.OnOnlineStateAdded(o);

    if (o is StateMenuOnline) {
      StateMenuOnline onlineState = o as StateMenuOnline;
      // Team race continues to StateGamePt only once the online state has a valid online profile.
      if (selectedCard.gameType == GameType.TEAMRACE && onlineState.HasValidOnlineProfile) {
        OpenStateDeferred(State.ar<StateGamePt>());
      }
    }
  }

  public override void OnClose() {
    // Stops card creation so no card is added after close; clearing pageCanvases makes LayoutPages
    // and OnPageChanged return early.
    if (cardRoutine != null)
      StopCoroutine(cardRoutine);
    cardRoutine = null;

    UserConfigManager userConfigManager = State.ar<UserConfigManager>();
    userConfigManager.aM();

    State.ar<MenuBarManager>().UnregisterState(this);

    pageCanvases.Clear();
    pageCanvases = null;

    base.OnClose();
  }

  public override void OnEventReceived(object o, ref bool p) {
    if (o is LocaleUtility.LocaleDefaults) {
      // A locale change retitles every existing card and then also refreshes the invitation count
      // below.
      foreach (var game in modeCards) {
        game.RefreshTitle();
      }
    }

    if (o is ProfileManager.ProfileChangedEvent || o is LocaleUtility.LocaleDefaults) {
      // Switching to the default profile resets the friend-duel challenge count to 0 before it is
      // shown.
      if (o is ProfileManager.ProfileChangedEvent && State.ar<ProfileManager>().CurrentProfile.IsDefaultProfile) {
        StateGameMenuFriendDuel stateDuel = State.ar<StateGameMenuFriendDuel>();
        stateDuel.NewChallenges = 0;
      }
      RefreshInvitations();
    }
    else if (o is StateGameLoginProcedure.LoginFinishedEvent) {
      RefreshInvitations();
    } else if (o is XpManager.PendingUnlocks) {
      XpManager.PendingUnlocks xpEvent = o as XpManager.PendingUnlocks;
      // Only game-type unlocks matter here; each matching card rechecks its lock, and types
      // without a card yet are skipped.
      List<XmlUnlock> unlockedContent = xpEvent.Unlocks.FindAll(item => item is XmlUnlockGameType);
      foreach (XmlUnlockGameType item in unlockedContent) {
        ModeCard modeToUnlock = modeCards.Find(game => game.gameType == item.Id);
        if (modeToUnlock != null)
          modeToUnlock.RefreshUnlockState();
      }
    }

    base.OnEventReceived(o, ref p);
  }

  /// Show game mode section. Let's player choose between different game modes.
  public override void OnEnter() {
    base.OnEnter();
    aK<StateTopBar>();
    userConfig = State.ar<UserConfigManager>().Config as XmlGameUserConfig;
    edition = State.ar<GameArgumentsBase>().Edition as XmlGameEdition;

    // The edition chooses which GUI subfolder the screen layout is read from.
    string subFolder = edition.IsFacebookEnabled() ? "facebook" : "non-facebook";
    A(GuiReader.A(this, "StateMenuModeSelection", new System.Collections.Generic.List<string> { subFolder }));

    State.ar<MenuBarManager>().RegisterState(this);

    InitializeMenuBarAppearance();

    // CanvasPage is only the template cloned in BuildPages; the dots are shown once LayoutPages
    // has placed them.
    CanvasPage.Visible   = false;
    CanvasDots.Visible = false;

    ButtonSettings.OnAction = OnSettingsClicked;
    ButtonBack.OnAction = OnBackClicked;
  }

  protected override void OnLateEnable() {
    base.OnLateEnable();

    // Order matters: pages must exist before the swipe controller is built on their container,
    // LayoutPages calls the controller, and the card coroutine then fills the laid-out pages.
    BuildPages();

    swipeController = new App.Ui.SwipeController(CanvasModeSwipe, i.AppServices.iB.aYi, App.Ui.SwipeController.SwipeMode.Paged);
    swipeController.axS = OnPageChanged;

    LayoutPages();

    StartCoroutine(cardRoutine = CreateModeCards());
  }

  /// Update swipe scrolling behaviour.
  public override void UpdateOrdered() {
    base.UpdateOrdered();
    if (swipeController != null 
      && CanvasContent != null  
      && CanvasContent.Visible 
      && IsDisabledByModalState == false) {

      // Swiping is only processed while the cards are visible and no modal state blocks this one.
      swipeController.Update();
    }
  }

  /// Called when a game mode is selected in the mode swipe scrollview. Saves the selected game type in user configuration
  protected virtual void OnPageChanged(int pageIndex, int previousPageIndex) {
    if(pageCanvases != null) {
      // pageIndex indexes pageCanvases, and the card is found by its page reference. The choice is
      // saved right away so that SelectSavedCard restores it; a page whose card is not made yet saves none.
      selectedCard = modeCards.Find(mode => mode.cardCanvas == pageCanvases[pageIndex]);
      if (selectedCard != null)
        userConfig.GameType = selectedCard.gameType;
    }
  }

  protected void SelectGameType(ModeCard o) {
    selectedCard = o;

    XmlGameUserConfig configuration = State.ar<UserConfigManager>().Config as XmlGameUserConfig;
    if (configuration == null) {
      Client.Logger.A("XmlGameUserConfig is null");
    }
    else {
      // Each selection saves the type and resets GameMode to DEFAULT before routing.
      configuration.GameType = selectedCard.gameType;
      configuration.GameMode = GameMode.DEFAULT;
      if (o.gameType == GameType.FRIENDDUEL) {
        OpenStateDeferred(State.ar<StateGameMenuDuel>());
        State.ar<StateGameMenuDuel>().OpenOnlineWithState(State.ar<StateGameMenuFriendDuel>());
        return;
      }

      if (o.gameType == GameType.PUBLICDUEL) {
        OpenStateDeferred(State.ar<StateGameMenuDuel>());
        State.ar<StateGameMenuDuel>().OpenOnlineWithState(State.ar<StateGameMenuPublicDuel>());
        return;
      }

      if (o.gameType == GameType.TEAMRACE) {
        aK<StateMenuOnline>();
        return;
      }
      
      if(o.gameType == GameType.PRACTICE) {
        // PRACTICE stores race type 0; every other type that reaches this point stores 2.
        configuration.RaceType = 0;
      } else {
        configuration.RaceType = 2;
      }

      OpenStateDeferred(State.ar<StateGameMenuTrackSelection>());
    }
  }


  /// Called in OnLateEnable().
  /// Creates all pages for the game modes and registers them to the carddeck holder.
  protected virtual void BuildPages() {
    // Both lists are recreated on every build, dropping any cards from an earlier build.
    pageCanvases   = new System.Collections.Generic.List<Magic.Gui.Unity.Controls.Canvas>();
    modeCards      = new System.Collections.Generic.List<ModeCard>();

    remainingGameTypes = new List<GameType>();
    remainingGameTypes.AddRange(edition.GameTypes);

    // one page a game type: each page holds one card
    int amountOfModes = remainingGameTypes.Count;
    // Each page is cloned from the CanvasPage template, kept hidden until a card fills it, and
    // named Content0, Content1 and so on.
    for (int i = 0; i < amountOfModes; i++) {
      var canvasMode = (Magic.Gui.Unity.Controls.Canvas)CanvasPage.b(true);
      CanvasSwipeContent.AddChild(canvasMode);
      canvasMode.Visible = false;
      canvasMode.a("Content" + i);
      pageCanvases.Add(canvasMode);
    }

    // update amount of dots also
    Rect r = ImageDots.UvRect;
    // Each page adds 0.1 to the dot strip width, clamped to 1: 4 pages give 0.4, and 12 or more
    // give 1.
    r.width = Mathf.Clamp01(pageCanvases.Count * 0.1f);
    ImageDots.A(r);
  }

  /// Creates the mode cards for all pages, one page per frame.
  private IEnumerator CreateModeCards() {
    // Page and content are the same canvas, and yielding after each card spreads creation over one
    // frame per page.
    foreach (Canvas modePage in pageCanvases) {
      AddModeCard(modePage, modePage, ref remainingGameTypes);
      yield return null;
    }
  }

  /// Creates the card for the next remaining game type, or hides the content when none is left.
  private void AddModeCard(Canvas page, Canvas content, ref List<GameType> gameTypes) {
    // With no game type left the page's content is hidden and no card is added.
    if (gameTypes.Count == 0) {
      content.Visible = false;
      return;
    }

    GameType gameType = gameTypes[0];
    gameTypes.RemoveAt(0);

    ModeCard modeInfo = new ModeCard(gameType, page, content);
    page.Visible = true;
    modeInfo.RefreshTitle();
    modeCards.Add(modeInfo);

    // The lambda captures this card, so each play button plays its own game type.
    modeInfo.ButtonPlay.OnAction = button => TryPlay(modeInfo);
  }

  protected virtual void OnTitleChanging(ref string title) {
  }

  /// Returns true if an event of the passed game type is currently running.
  public bool IsTimedGameTypeActive(GameType type) {
    // Only BONUSCUP and WORLDCUP can be timed; every other type returns false at once.
    if (type != GameType.BONUSCUP && type != GameType.WORLDCUP) {
      return false;
    }

    DateTime utcNow = DateTime.UtcNow;
    List<XmlAppTrack> gameTracks = edition.GetTracksByGameType(type);

    // compare current time with event time
    if (State.ar<StateServerTimeManager>().Received) {
      // The server time is used once it has been received; before that the local UTC clock
      // decides.
      utcNow = State.ar<StateServerTimeManager>().CurrentServerTimeUtc;
    }

    XmlGameUserConfig configuration = (XmlGameUserConfig)State.ar<UserConfigManager>().Config;
    List<XmlTrackActivatorEntry> trackEntries = configuration.TrackActivation.GetDecoded().Tracks.ToList();
    // Qualifier entries are skipped, and an entry counts only if its track belongs to this game
    // type.
    List<XmlTrackActivatorEntry> cupEntries = trackEntries.FindAll(x => x.IsQualifier == false);
    foreach (XmlTrackActivatorEntry trackEntry in cupEntries) {
      if (gameTracks.Find(x => x.Id == trackEntry.TrackId) == null)
        continue;

      // Start is inclusive and end exclusive: for a window from 10:00 to 12:00, 10:00 counts and
      // 12:00 does not.
      if (utcNow >= trackEntry.StartDateUtc && utcNow < trackEntry.EndDateUtc)
        return true;
    }
    return false;
  }

  /// Refresh number of invitations beside the Friends Icon
  protected virtual void RefreshInvitations() {
    int newInvitations = State.ar<StateGameMenuFriendDuel>().NewChallenges;
    // Only the FRIENDDUEL card shows invitations; nothing happens while that card does not exist.
    ModeCard friends = modeCards.Find(x => x.gameType == GameType.FRIENDDUEL);
    if (friends != null)
      friends.SetInvitationCount(newInvitations);
  }

  private void OpenStateDeferred(State targetState) {
    // Opening is deferred through RunDeferred instead of done during the current call.
    RunDeferred(new System.Action(() => a(targetState)), true);
  }

  /// Navigate to game menu main
  private void OpenMainMenu() {
    aL<StateGameMenuMain>();
  }

  /// Presents toast if game type is locked, otherwise calls Play
  private void TryPlay(ModeCard gameType) {
    // A locked card never selects; it shows a toast with %level% and %mode% replaced, unless the
    // toast state's au() check returns true.
    if (gameType.IsLocked()) {
      StateToast toastState = State.ar<StateToast>();
      if (toastState.au() == false) {
        string unlockInfo = Localizer.C("StateMenuModeSelection.Toast.GameTypeLocked");
        unlockInfo = unlockInfo.Replace("%level%", "" + gameType.GetLevel());
        unlockInfo = unlockInfo.Replace("%mode%", Localizer.C("StateMenuModeSelection." + gameType.gameType));

        ((ControlNode)this).d((ControlNode)toastState);
        toastState.Text.A(unlockInfo);
      }
    } else {
      SelectGameType(gameType);
    }
  }

  private void OnSettingsClicked(Button button) {
    OnChildStateOpened(State.ar<StateGameOptions>());
  }

  private void OnBackClicked(Button button) {
    // Back runs the same close-or-return logic as UpdateSaleSuggestion.
    UpdateSaleSuggestion();
  }
}
