/*
 * Runs the new-duel screen, which has a main panel, a players search panel and a friends panel
 * holding a vertically swiped list of friend rows. A typed nickname of at least three characters
 * enables Start. Start and the friend-search button both send their text to StateSearchPlayers,
 * and _triggerButton records which one asked. When the search reports back, OnControlNodeChanged
 * uses it to either begin adding the chosen player as a friend or start a duel. Friend rows are
 * rebuilt from StateGameMenuFriendDuel's list in OnLateEnable and whenever StateFriends reports a
 * change. Back closes an open search panel first, then the screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Ui;
using Client;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;

public class StateGameMobileMenuNewDuel : State
{
  public Button                         ButtonBack;
  public Button                         ButtonFriendSearch;
  public Button                         ButtonStart;
  public Button                         ButtonPlayers;
  public Button                         ButtonFriends;

  public Canvas                         CanvasContent;
  public Canvas                         CanvasFriends;
  public Canvas                         CanvasLine;
  public Canvas                         CanvasPage;
  public Canvas                         CanvasPlayers;
  public Canvas                         CanvasSwipe;
  public Canvas                         CanvasMain;
  public Canvas                         CanvasSwipeContent;
  public TextInput                      TextInputDuelNickname;
  public TextInput                      TextInputSearchFriend;

  /// <summary>
  /// Rows are kept in display order; UpdateScrollPosition places row i at i times the template row
  /// height.
  /// </summary>
  protected List<Canvas>                friendCanvases = new List<Canvas>();

  /// <summary>
  /// Set only when ShowPanel opens a search panel; it decides whether cancelling that panel closes
  /// the whole screen.
  /// </summary>
  private State                         _fromState;
  private XmlGameUserConfig             _userConfig;
  private string                        _nickName;
  /// <summary>
  /// Remembers which button started the player search until the search state reports back.
  /// </summary>
  private Button                        _triggerButton;
  /// <summary>
  /// The friends or players panel currently shown, or null while the main panel is showing.
  /// </summary>
  private Canvas                        _canvasActiveSearch;

  private SwipeController               _swipeController;


  public override void OnControlNodeChanged(ControlNode sender)
  {
    base.OnControlNodeChanged(sender);

    if (sender is StateSearchPlayers)
    {
      var statePlayers = sender as StateSearchPlayers;

      if (statePlayers.SelectedPlayer != null)
      {
        // The selected player is added as a friend when the search came from the friend-search
        // button, or challenged when it came from Start; any other trigger ignores the selection.
        if (_triggerButton == ButtonFriendSearch)
        {
          State.GetState<StateFriends>()
            .BeginAddFriend(statePlayers.SelectedPlayer.ucp_nickname);

          ShowModalState<StateFriends>();
        }
        else if (_triggerButton == ButtonStart)
        {
          StartDuel(statePlayers.SelectedPlayer.ucp_nickname);
        }
      }
      
      // The trigger is cleared even when no player was selected, so a later search result cannot
      // reuse it.
      _triggerButton = null;

      return;
    }

    if (sender is StateFriends)
    {
      StateFriends friendsState = sender as StateFriends;

      // Only a changed friend list rebuilds the rows, resets the swipe and repositions the rows.
      if (friendsState.FriendListUpdated)
      {
        UpdateFriendsList();
        _swipeController.Reset();
        UpdateScrollPosition();
      }
    }

    // Any notification from the duel track chooser closes this screen.
    if (sender is StateGameMenuDuelChooseTrack)
    {
      Close();
    }
  }

  public override void OnExit()
  {
    // The field text is saved so Initialize can restore it. When nothing was typed, this saved
    // text is the placeholder, which Initialize recognises and treats as no saved nickname.
    if (_userConfig != null && TextInputDuelNickname != null)
    {
      _userConfig.FriendDuelNick = TextInputDuelNickname.GetText();
    }

    // Matches the menu bar registration made in Initialize.
    State.GetState<MenuBarManager>().UnregisterState(this);

    base.OnExit();
  }

  public override void Initialize()
  {
    base.Initialize();

    IsModal = true;
    // Shows the StateGameMenuNewDuel layout; the control fields used below are only touched after
    // this call.
    Show(GuiReader.Show(this, "StateGameMenuNewDuel", null));
    // Any layout change repositions the friend rows and reinitialises the swipe.
    RootControl.LayoutChanged = this.UpdateScrollPosition;

    State.GetState<MenuBarManager>().RegisterState(this);

    // CanvasLine is the row template and stays hidden; UpdateFriendsList clones visible copies of
    // it.
    CanvasLine.Visible = false;
    CanvasPage.Visible = false;

    _userConfig = State.GetState<UserConfigManager>()
      .Config as XmlGameUserConfig;

    _canvasActiveSearch = null;

    _nickName = State.GetState<ProfileManager>().CurrentProfile.Player.Nickname;

    // A saved nickname is restored unless it is empty or equal to the translated placeholder, in
    // which case the placeholder is shown instead; both branches use the disabled text colour.
    if (!string.IsNullOrEmpty(_userConfig.FriendDuelNick)
      && _userConfig.FriendDuelNick != "StateGameMenuNewDuel.TextInputDuelNickname".Tr())
    {
      ((TextControl)TextInputDuelNickname).SetText(_userConfig.FriendDuelNick);
      TextInputDuelNickname.SetTextColor(TextInputDuelNickname.GetDisabledColor());
    }
    else
    {
      ((TextControl)TextInputDuelNickname).SetText("StateGameMenuNewDuel.TextInputDuelNickname".Tr());
      TextInputDuelNickname.SetTextColor(TextInputDuelNickname.GetDisabledColor());
    }

    TextInputDuelNickname.FocusChanged = this.OnNicknameFocusChanged;

    // The screen opens on the main panel with both search panels hidden.
    CanvasPlayers.Visible = false;
    CanvasFriends.Visible = false;
    CanvasMain.Visible = true;

    ButtonPlayers.OnButtonClick = this.EvtButtonClickPlayer;
    ButtonBack.OnButtonClick = this.EvtButtonClickBack;
    ButtonStart.OnButtonClick = this.EvtButtonClickStart;
    ButtonFriends.OnButtonClick = this.EvtButtonClickFriend;
    ButtonFriendSearch.OnButtonClick = this.EvtButtonClickFriendSearch;
  }

  protected override void OnLateEnable()
  {
    base.OnLateEnable();

    // Rows are built before the swipe controller exists and positioned once it does;
    // UpdateScrollPosition returns early while the controller is null.
    UpdateFriendsList();

    _swipeController = new SwipeController(
      CanvasSwipe, 
      AppServices.SwipeStyle.SwipeSpeedFactor, 
      SwipeController.SwipeMode.Vertical);

    UpdateScrollPosition();

  }

  public override void UpdateOrdered()
  {
    base.UpdateOrdered();

    if (ButtonStart != null && TextInputDuelNickname != null)
    {
      // Start accepts input only for three or more characters, the same minimum SearchPlayers
      // needs; for example "ab" keeps it disabled.
      ButtonStart.AllowInput(
        TextInputDuelNickname.GetText() != null 
        && TextInputDuelNickname.GetText().Length >= 3);
    }

    // Swiping updates only while the content is visible and no modal state disables this one.
    if (_swipeController != null && CanvasContent != null 
      && CanvasContent.Visible && !IsDisabledByModalState)
    {
 	    _swipeController.Update();
    }
  }

  /// <summary>
  /// Collects existing friends' nicknames so the player search can be given them.
  /// </summary>
  protected List<string> GetExistingFriendNicks()
  {
    var opponents = new List<string>();

    var friends = State.GetState<StateGameMenuFriendDuel>().Friends;
    foreach (var friend in friends)
    {
      opponents.Add(friend.PlayerNick);
    }

    return opponents;
  }

  public void ShowPanel(
    Canvas setActiveCanvas,
    State fromState)
  {
    // Only the friends and players panels can be opened this way; any other canvas is ignored and
    // _fromState keeps its old value.
    if (setActiveCanvas == CanvasFriends
      || setActiveCanvas == CanvasPlayers)
    {
      _fromState = fromState;

      SwitchSearchCanvas(setActiveCanvas);
    }
  }

  protected void SearchPlayers(
    TextInput sender, 
    Button triggerButton)
  {
    // A match with the player's own nickname, ignoring case under the current culture, shows an
    // error instead of searching.
    if (sender.GetText().Equals(
      _nickName, 
      StringComparison.CurrentCultureIgnoreCase))
    {
      // Self challenge not allowed

      ShowModalState<StateError>()
        .Text
        .SetText("StateGameMenuFriendDuel.ErrorChallengeSelf".Tr());
    }
    else
    {
      // The trigger is recorded even when the text is too short to search; in that case nothing
      // opens.
      _triggerButton = triggerButton;

      if(sender.GetText().Length >= 3)
      {
        // The pattern and the known friend nicknames are set on the search state before switching
        // to it.
        State.GetState<StateSearchPlayers>().Pattern = sender.GetText();
        State.GetState<StateSearchPlayers>().ExistingNicks = GetExistingFriendNicks();
        SwitchModalState(State.GetState<StateSearchPlayers>());
      }
    }
  }

  /// <summary>
  /// Removes the placeholder when the field gains focus and puts it back when the field loses focus
  /// while empty.
  /// </summary>
  protected void OnNicknameFocusChanged(bool focused)
  {
    if (focused)
    {
      if (TextInputDuelNickname.GetText() == "StateGameMenuNewDuel.TextInputDuelNickname".Tr())
      {
        TextInputDuelNickname.SetText(string.Empty);
        TextInputDuelNickname.SetTextColor(TextInputDuelNickname.GetDisabledColor());
      }
    }
    else
    {
      if (string.IsNullOrEmpty(TextInputDuelNickname.GetText()))
      {
        TextInputDuelNickname.SetText("StateGameMenuNewDuel.TextInputDuelNickname".Tr());
        TextInputDuelNickname.SetTextColor(TextInputDuelNickname.GetDisabledColor());
      }
    }
  }

  public override void HandleBackAction(ref bool handled)
  {
    // Back is always consumed here and handled the same way as the back button.
    handled = true;
    EvtButtonClickCancel();
  }

  private void EvtButtonClickCancel()
  {
    // An open search panel is closed first; with none open, the whole screen closes.
    if (_canvasActiveSearch != null)
    {
      CancelSearchCanvas();
    }
    else
    {
      Close();
    }
  }

  private void CancelSearchCanvas()
  {
    if (_canvasActiveSearch != null)
    {
      // A panel opened from the mobile friend-duel screen closes this screen on cancel; otherwise
      // the main panel comes back.
      if(_fromState is StateGameMobileMenuFriendDuel)
      {
        Close();
        _fromState = null;
      }
      else
      {
        CanvasMain.Visible = true;
      }

      // In both cases the panel is hidden and no search panel counts as active.
      _canvasActiveSearch.Visible = false;
      _canvasActiveSearch = null;
    }
  }

  private void UpdateFriendsList()
  {
    CanvasLine.Visible = false;

    // Old rows are destroyed before new ones are cloned, so repeated calls do not stack duplicate
    // rows.
    if (friendCanvases != null)
    {
      foreach(var line in friendCanvases)
      {
        line.Destroy();
      }
    }

    friendCanvases = new List<Canvas>();

    // Read Existing Friends

    var friends = State.GetState<StateGameMenuFriendDuel>().Friends;

    foreach(var friend in friends)
    {
      string nickname = friend.PlayerNick;

      // Create Line

      var canvasLine = CanvasLine.AddChildAndReplaceTemplate(true) as Canvas;
      canvasLine.Visible = true;

      // Each row is renamed after the lowercased nickname; for example Racer7 gives
      // CanvasContentracer7.
      canvasLine.RenameControl("CanvasContent" + nickname.ToLower());

      // The first label in the row shows the nickname.
      var labelNick = canvasLine.GetAllControlsByType<Label>().FirstOrDefault();
      labelNick.SetText(nickname);

      var buttonStart = canvasLine.GetControlsByName<Button>("ButtonRunDuel")
        .FirstOrDefault();
      // Each lambda captures the nickname variable declared inside this loop iteration, so each
      // row's buttons act on their own friend.
      buttonStart.OnButtonClick = (button) => 
      {
        this.StartDuel(nickname);
      };

      var buttonRemove = canvasLine.GetControlsByName<Button>("ButtonRemove")
        .FirstOrDefault();
      buttonRemove.OnButtonClick = (button) =>
      {
        this.RemoveFriend(nickname);
      };

      friendCanvases.Add(canvasLine);
      CanvasSwipeContent.AddChild(canvasLine);
    }
  }

  private void UpdateScrollPosition()
  {
    if(friendCanvases == null || _swipeController == null)
    {
      return;
    }

    // Rows stack downward by the template height: with a 60-unit template, rows 0, 1 and 2 sit at
    // y 0, 60 and 120.
    for (int i = 0; i < friendCanvases.Count; i++)
    {
      var ctl = friendCanvases[i];
      float y = CanvasLine.GetRect().height * i;
      ctl.SetPositionY(y);
    }

    // The swipe is reinitialised after positions change, and the first row, if any, becomes
    // selected.
    _swipeController.InitializeSwipe();

    if(friendCanvases.Count > 0 && friendCanvases[0] != null)
    {
      _swipeController.SelectControl(friendCanvases[0]);
    }
  }

  private void SwitchSearchCanvas(Canvas setActiveCanvas)
  {
    // Choosing the panel that is already active does nothing.
    if(_canvasActiveSearch == setActiveCanvas)
    {
      return;
    }

    // Opening the friends panel reinitialises the swipe and selects the first row, provided the
    // controller exists.
    if (setActiveCanvas == CanvasFriends 
      && _swipeController != null)
    {
      _swipeController.InitializeSwipe();

      if (friendCanvases.Count > 0 && friendCanvases[0] != null)
      {
        _swipeController.SelectControl(friendCanvases[0]);
      }
    }

    // The main panel hides whenever a search panel shows.
    CanvasMain.Visible = false;

    _canvasActiveSearch = setActiveCanvas;
    _canvasActiveSearch.Visible = true;
  }

  private void StartDuel(string friendName)
  {
    // The nickname is handed to StateGameFriendDuel's track chooser.
    State.GetState<StateGameFriendDuel>().OpenTrackChooser(friendName);
  }

  private void RemoveFriend(string friendName)
  {
    // Removal is started on StateFriends, then its modal opens; a changed list comes back through
    // OnControlNodeChanged.
    State.GetState<StateFriends>().BeginRemoveFriend(friendName);

    ShowModalState<StateFriends>();
  }

  private void EvtButtonClickBack(Button button)
  {
    EvtButtonClickCancel();
  }

  private void EvtButtonClickStart(Button button)
  {
    SearchPlayers(TextInputDuelNickname, button);
  }

  private void EvtButtonClickPlayer(Button button)
  {
    SwitchSearchCanvas(CanvasPlayers);
  }

  private void EvtButtonClickFriend(Button button)
  {
    SwitchSearchCanvas(CanvasFriends);
  }

  private void EvtButtonClickFriendSearch(Button button)
  {
    SearchPlayers(TextInputSearchFriend, button);
  }
}
