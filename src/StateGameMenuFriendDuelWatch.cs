/*
 * Shows a modal list of the duel replays stored against one friend, whose nickname FriendNick must
 * be set before the screen is shown. OnShow loads the layout, fills the title's "%p%" and "%me%"
 * placeholders, and clones the hidden template row once per offline-profile replay whose opponent
 * matches FriendNick, ignoring case. Watching a replay stores it in SelectedReplay and goes back.
 * Removing one or all replays deletes them from the offline profile, destroys their rows and posts
 * a WatchRequest carrying FriendNick, which the friend list uses to recount that friend's replays.
 * OnOpen reverts the offline profile and unregisters from the menu bar.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

using Magic.Gui.Unity.Reader;
using Magic.Gui.Unity.Controls;
using Magic.Game.Common.User;

using Caching;
using i;

////////////////////////////////////////
// Classe StateGameMenuFriendDuelWatch //
////////////////////////////////////////

/* Watch replay de deux joueurs */

public class StateGameMenuFriendDuelWatch : State
{
  // Instancis de controls
  public Button                                  ButtonBack;
  public Button                                  ButtonRemoveAll;
  public Canvas                                  CanvasContent;
  public Canvas                                  CanvasLine;
  public Canvas                                  CanvasSwipe;
  /// <summary>
  /// Used for the replay filter, the title and every WatchRequest posted from this screen.
  /// </summary>
  public string                                  FriendNick;
  
  // Variables
  private XmlGameOfflineProfile         offlineProfile;
  protected float                                LineSpacing            = 0;
  public  Label                                  LabelTitle;
  private CanvasScroller                         idSwipe;     
  private string                                 nickname;
  private List<Canvas>                           listCanvasLine         = new List<Canvas>();
  /// <summary>
  /// Null unless a watch button was used during the current showing.
  /// </summary>
  public  DuelReplay                             SelectedReplay;

  // Retour
  public override void OnOpen()
  {
    // Profile revert
    State.Get<OfflineProfileManager>().RevertProfile();
    // Retrait de la barre de menu
    State.Get<MenuBarManager>().UnregisterState(this);
    base.OnOpen();
  }

  // Au démarrage
  public override void OnShow()
  {
    base.OnShow();
    // On affiche systématiquement un popup
    this.IsModal = true;
    // Cleared on every showing, so a choice from an earlier visit is not reported again.
    this.SelectedReplay = null;
    State.Get<MenuBarManager>().RegisterState(this);
    // Chargement
    this.SetState(GuiReader.Read(this, "StateGameMenuFriendDuelWatch"));
    // Racine
    this.RootControl.LayoutChanged = this.OnLayoutUpdated;
    // Récupération du joueur Offline
    this.offlineProfile = (XmlGameOfflineProfile)State.Get<OfflineProfileManager>().CurrentProfile;
    this.nickname = State.Get<ProfileManager>().CurrentProfile.Player.Nickname;
    // Title
    string title = Client.Localizer.C(this.LabelTitle.TextKey);
    // With the title "%me% vs %p%", local player "Ann" and friend "Bob", the result is "Ann vs
    // Bob".
    title = title.Replace("%p%", this.FriendNick);
    title = title.Replace("%me%", this.nickname);
    this.LabelTitle.Text = title;
    // Liste bloquée
    this.CanvasLine.Visible = false;
    // Ajout a la liste
    this._addList();
    // Initialise les boutons
    this.ButtonRemoveAll.Action = this.OnRemoveReplays;
    // Same handler is used for back navigation as for the watch button's return, without selecting
    // a replay.
    this.ButtonBack.Action = this.OnBack;
    // Swipe
    this.idSwipe = new CanvasScroller(this.CanvasSwipe, AppServices.iB.aYJ);    
  }

  // Position des controls
  protected void OnLayoutUpdated()
  {
    // RAZ Hauteur ligne
    if (null != this.CanvasLine && 0 == this.LineSpacing)
    {
      // Measured only while zero: PreferredHeight when present, otherwise the template's transform
      // height.
      this.LineSpacing = null != this.CanvasLine.PreferredHeight ? this.CanvasLine.PreferredHeight.Value : this.CanvasLine.LocalTransform.height;
    }
    
    // Positionnement controls
    this._positionControls();

    // Swipe
    if (null != this.idSwipe) this.idSwipe.Update();
  }

  // Position des controls
  private void _positionControls()
  {
    // Position Y initiale
    for (int index = 0; index < this.listCanvasLine.Count; index++)
    {
      Canvas line = this.listCanvasLine[index];
      // Row i is placed at i times LineSpacing.
      line.Y = index * this.LineSpacing;
      line.Invalidate();
    }
    
    // Ré-invalidation Swipe
    Vector2 p = this.CanvasSwipe.ScrollPosition;
    // The scroll offset is kept across the invalidation.
    this.CanvasSwipe.Invalidate();
    this.CanvasSwipe.ScrollPosition = p;
  }

  // Remplir la liste
  private void _addList()
  {
    // Suppression éléments existantes
    this.listCanvasLine = new List<Canvas>();
    // Only replays against FriendNick, matched ignoring case.
    List<DuelReplay> replays = this.offlineProfile.DuelReplays.FindAll(this.OnWatchReplays);
    foreach (var replay in replays)
    {
      DuelReplay currentReplay = replay;
      // Canvas
      Canvas canvasLine = (Canvas)this.CanvasLine.Clone(true);
      canvasLine.Visible = true;
      // For ReplayId 12 the row is named "CanvasLine12", which is how _removeList finds it.
      canvasLine.Name = "CanvasLine" + currentReplay.ReplayId;

      Label labelWon = canvasLine.GetControlById<Label>("LabelWon");
      Label labelLost = canvasLine.GetControlById<Label>("LabelLost");
      Label labelGame = canvasLine.GetControlById<Label>("LabelGame");
      Button buttonRemove = canvasLine.GetControlById<Button>("ButtonRemove");
      Button buttonWatch = canvasLine.GetControlById<Button>("ButtonWatch");
      XmlGameEdition window = (XmlGameEdition)State.Get<GameArgumentsBase>().Edition;
      // Track
      XmlAppTrack track = window.GetTracks().FirstOrDefault(x => x.Id == currentReplay.Index);
      string trackName = String.Empty;
      if (null != track)
      {
        trackName = track.Name;
      }
      // Rounds is cast to Weather and GameMode to GameMode. The game mode's enum name builds the
      // localization key.
      var weather = (Weather)currentReplay.Rounds;
      var gameMode = (GameMode)(currentReplay.GameMode);

      string description = Client.Localizer.C("StateMenuModeSelection." + gameMode);
      description += " " + Client.Localizer.C(trackName);
      // Weather is appended only for tracks that are not parallel tracks.
      if (!window.IsParallelTrack(trackName))
      {
        description += ", " + Client.Localizer.C(weather.ToString());
      }
      labelGame.Text = description;

      // Remove
      buttonRemove.Action = delegate(Button button)
      {
        // Each closure captures its own currentReplay, so every button removes its own replay.
        this._removeList(currentReplay.ReplayId);
      };
      // Watch
      if (Client.Logger.GetPlatform() != MagicPlatform.MOBILE)
      {
        buttonWatch.Tooltip(Client.Localizer.C("StateGameMenuFriendDuelWatch.TooltipWatch"));
      }
      buttonWatch.Action = delegate(Button button)
      {
        // The choice is stored before going back, so the previous screen can read SelectedReplay.
        this.SelectedReplay = currentReplay;
        this.GoBack();
      };
      // Won / Lost
      if (null != currentReplay.Scores)
      {
        // Scores are initialized before the winner is read. When Scores is null, neither label is
        // touched.
        currentReplay.Scores.Initialize();
        // Vainqueur
        bool player1Won = currentReplay.HasPlayer1Won();
        // Won is shown only when player 1 won and the upper-left VIP's nickname equals the local
        // nickname, ignoring case. Every other case shows Lost.
        bool vainqueur = player1Won && currentReplay.Scores.UpperLeft.Vip.Nickname.Equals(nickname, StringComparison.OrdinalIgnoreCase);
        labelWon.Visible = vainqueur;
        labelLost.Visible = !vainqueur;
      }

      // Canvas
      this.listCanvasLine.Add(canvasLine);
      this.CanvasSwipe.Add(canvasLine);
    }
  }

  // Supprime de la liste
  private void _removeList(int index)
  {
    Canvas line = this.listCanvasLine.FirstOrDefault(x => x.Name == "CanvasLine" + index);
    if (null != line)
    {
      // The replay is deleted from the profile by id first, then its row is dropped and destroyed.
      this.offlineProfile.DuelReplays.RemoveAll(x => x.ReplayId == index);
      this.listCanvasLine.Remove(line);
      line.Destroy();
      // Posted so the friend list's UpdateReplayCounts recounts this friend's replays.
      ControlNode.Add(new WatchRequest() { FriendNick2 = this.FriendNick }, true);
      this._positionControls();
    }
  }
  
  // Supprime de la liste
  private void _removeAll()
  {
    // Suppression éléments existantes
    if (null != this.listCanvasLine)
    {
      foreach (var canvasLine in this.listCanvasLine)
      {
        canvasLine.Destroy();
      }
    }
    // This clears only this friend's stored replays. listCanvasLine keeps
    // its destroyed canvases, so the positioning below still walks them.
    this.offlineProfile.DuelReplays.RemoveAll(this.OnWatchReplays);
    // Same notification as single removal, so the friend list's count and watch area update.
    ControlNode.Add(new WatchRequest() { FriendNick2 = this.FriendNick }, true);
    this._positionControls();
  }

  // Raccourcis
  private void OnRemoveReplays(Button button)
  {
    this._removeAll();
  }

  // Retour
  private void OnBack(Button button)
  {
    this.GoBack();
  }

  // Recherche les replays de l'ami
  private bool OnWatchReplays(DuelReplay replay)
  {
    // Case-insensitive match of the replay's opponent against the friend being shown.
    return replay.OpponentNick.Equals(this.FriendNick, StringComparison.OrdinalIgnoreCase);
  }
  
  #region Message

  // For menu update
  public class WatchRequest
  {
    /// <summary>
    /// Friend nickname; the receiver lower-cases it to find the matching row.
    /// </summary>
    public string                FriendNick2;
  }

  #endregion
}
