/*
 * Builds the friend duel list: every refresh destroys the previous rows and clones the hidden
 * template CanvasLine once per key of DuelsByFriend, bound with pending duel entries, then once
 * per key of openDuels, bound with win/loss stats. The clones live in LineCanvases, and the
 * replay-count update and row removal find them by the name "CanvasLine" plus the lower-cased
 * nickname. Each row sits at its index times LineSpacing, which OnLayoutUpdated measures once from
 * the template's height. RefreshView creates a fresh scroller over CanvasSwipe and then positions
 * the rows, and WatchRequest messages from the watch screen update one row's replay count.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

using Magic.Gui.Unity.Reader;
using Magic.Gui.Unity.Controls;
using Magic.Game.Common.User;

using Game2;
using Api.Requests;
using Caching;
using i;

///////////////////////////////////
// Classe StateGameMenuFriendDuel //
///////////////////////////////////

/* Ecran permettant de voir la liste de ses amis jouant à Duel */

public partial class StateGameMenuFriendDuel : StateGameFriendDuel
{
  // Constants
  protected const float                          OpaqueAlpha = 1.0f;
  /// <summary>
  /// Alpha given to the watch image when its canvas is disabled; OpaqueAlpha is used when it is
  /// enabled.
  /// </summary>
  protected const float                          DimmedAlpha = 0.5f;
  
  // Instancis de controls
  public Canvas                                  CanvasContent;
  public Canvas                                  CanvasLine;
  public Canvas                                  CanvasSwipe;
  
  // Variables
  protected bool                                 IsMobile               = false;
  /// <summary>
  /// Zero means not measured yet; until OnLayoutUpdated measures it, StartNextDuel stacks every row
  /// at Y 0.
  /// </summary>
  protected float                                LineSpacing            = 0;
  protected CanvasScroller                       SwipeHelper;     
  /// <summary>
  /// Rows in build order; a row's index in this list is its vertical slot.
  /// </summary>
  protected List<Canvas>                         LineCanvases           = new List<Canvas>();

  // Accesseurs
  public List<FriendGroup.FriendEntry> Friends
  {
    get
    { 
      // When GroupMembers is null or has no PRIVATE entry, a new empty list is returned that is
      // not stored, so items added to it are lost. The setter needs GroupMembers to be non-null.
      if (null != this.GroupMembers && this.GroupMembers.ContainsKey(FriendGroup.GroupType.PRIVATE))
      {
        return this.GroupMembers[FriendGroup.GroupType.PRIVATE];
      }
      return new List<FriendGroup.FriendEntry>();
    }
    set
    {
      this.GroupMembers[FriendGroup.GroupType.PRIVATE] = value;
    }
  }

  // Ré-affiche
  protected override void OnDataRefreshed()
  {
    // Liste bloquée
    this.CanvasLine.Visible = false;
    
    // Suppression éléments existantes
    if (null != this.LineCanvases)
    {
      // Previous rows are destroyed and the list is replaced, so name lookups only ever see rows
      // from this rebuild.
      foreach (var canvasLine in this.LineCanvases) 
      {
        canvasLine.Destroy();
      }
    }
    this.LineCanvases = new List<Canvas>();

    // En attente
    foreach (string playerName in this.DuelsByFriend.Keys)
    {
      string localNickname = playerName;
      // Canvas
      Canvas canvasLine = (Canvas)this.CanvasLine.Clone(true);
      canvasLine.Visible = true;
      // For "Bob" the row is named "CanvasLinebob". If a friend is a key in both dictionaries, two
      // rows share that name, and the lookups by name return the first one.
      canvasLine.Name = "CanvasLine" + localNickname.ToLower();
      this.BindFriendLine(canvasLine, localNickname);
      // Canvas
      this.LineCanvases.Add(canvasLine);
      this.CanvasSwipe.Add(canvasLine);
    }
    
    // Amis
    foreach (string friendName in this.openDuels.Keys)
    {
      string localNickname = friendName;
      // Canvas
      Canvas canvasLine = (Canvas)this.CanvasLine.Clone(true);
      canvasLine.Visible = true;
      canvasLine.Name = "CanvasLine" + localNickname.ToLower();
      // The key comes from the dictionary being iterated, so this indexer always finds it.
      GetFriendDuelStatsRequest.DuelStats record = this.openDuels[localNickname];
      this.BindFriendLineWithRecord(canvasLine, localNickname, record);
      // Canvas
      this.LineCanvases.Add(canvasLine);
      this.CanvasSwipe.Add(canvasLine);
    }

    this.OnLeave();
  }

  // Edite l'ecran défini par l'état
  protected override void OpenGroupEditor(FriendGroup.GroupType groupType)
  {
    // Listes bloquées
    this.CanvasContent.Visible = false;
    // Content stays hidden while the editor is open; OnEditGroup shows it again.
    base.OpenGroupEditor(groupType);
  }
  
  // Raffraichit l'affichage
  protected override void EnsureRootView()
  {
    // Loads the layout and hooks root layout changes to OnLayoutUpdated, so spacing is measured
    // and rows are repositioned whenever the root lays out.
    this.SetState(GuiReader.Read(this, "StateGameMenuFriendDuel"));
    
    // Racine
    this.RootControl.LayoutChanged = this.OnLayoutUpdated;
    
    // Listes bloquées
    this.CanvasLine.Visible = false;
  }

  // Reload
  protected override void RefreshView()
  {
    // Order matters: base refresh, then a new scroller over CanvasSwipe (HasDuelReplay replaces
    // SwipeHelper each time), then row positioning.
    base.RefreshView();
    this.HasDuelReplay();
    this.StartNextDuel();
  }

  // Raccourci
  public override void EnterState()
  {
    base.EnterState();    
    // Tooltips are attached by the bind methods only when this is false.
    this.IsMobile = Client.Logger.GetPlatform() == MagicPlatform.MOBILE;
  }
  
  // Edition terminée
  protected override void OnEditGroup(StateEditGroup editGroup)
  {
    // Affectation
    this.GroupMembers[editGroup.GroupType] = editGroup.Data;
    // Undoes the hiding done in OpenGroupEditor.
    this.CanvasContent.Visible = true;
    // On rafraichit l'affichage
    this.OnDuelListUpdated();
    // OnLayoutUpdated runs after the list is rebuilt, so the new lines get positioned and the scroller
    // updated.
    this.OnLayoutUpdated();
  }

  // Ré-affiche le watch
  protected override void OnFriendDuelsCleared()
  {
    // Rebuilds every row and then lays them out again.
    this.OnDataRefreshed();
    this.StartNextDuel();
  }
  
  // Initialisation du swipe
  protected virtual void HasDuelReplay()
  {
    // Swipe
    this.SwipeHelper = new CanvasScroller(this.CanvasSwipe, AppServices.iB.aYJ);
  }

  // Position des controls
  protected virtual void StartNextDuel()
  {
    // Position Y initiale
    for (int index = 0; index < this.LineCanvases.Count; index++)
    {
      // Slot is index times spacing: with a spacing of 40, the third row (index 2) lands at Y 80.
      Canvas line = this.LineCanvases[index];
      line.Y = index * this.LineSpacing;
      line.Invalidate();
    }
    
    // Ré-invalidation Swipe
    Vector2 p = this.CanvasSwipe.ScrollPosition;
    // The scroll offset is saved before invalidating and written back afterwards, so the re-layout
    // keeps the current scroll position.
    this.CanvasSwipe.Invalidate();
    this.CanvasSwipe.ScrollPosition = p;
  }

  // Met à jour l'état
  protected virtual void OnLayoutUpdated()
  {
    // RAZ Hauteur ligne
    if (null != this.CanvasLine && 0 == this.LineSpacing)
    {
      // PreferredHeight is nullable, and the transform height is the fallback. It is measured only
      // while the value is zero, so a later change to the template's height is not picked up.
      this.LineSpacing = null != this.CanvasLine.PreferredHeight ? this.CanvasLine.PreferredHeight.Value : this.CanvasLine.LocalTransform.height;
    }
    
    // Positionnement controls
    this.StartNextDuel();

    // Swipe
    if (null != this.SwipeHelper) this.SwipeHelper.Update();
  }

  // Raccourci invitation
  public override void UpdateReplayCounts(object source, ref bool eventConsumed)
  {
    // Base handling runs first. Only a WatchRequest whose friend has a row here changes anything;
    // any other source, or an unknown friend, is ignored.
    base.UpdateReplayCounts(source, ref eventConsumed);
    
    // Drapeau invitation
    StateGameMenuFriendDuelWatch.WatchRequest message = source as StateGameMenuFriendDuelWatch.WatchRequest;
    if (null != message)
    {
      // Recherche invitation
      Canvas line = this.LineCanvases.Find(x => x.Name == "CanvasLine" + message.FriendNick2.ToLower());
      if (null != line)
      {
        Label nbReplays = line.GetControlById<Label>("LabelValue");
        Canvas canvasWatch = line.GetControlById<Canvas>("CanvasWatch");            
        // Nb invitations
        var count = this.OfflineProfile.DuelReplays.FindAll(x => x.OpponentNick.Equals(message.FriendNick2)).Count;
        // The count uses a case-sensitive match on FriendNick2, for example "(3)", and the watch
        // area is hidden at zero.
        nbReplays.Text = "(" + count + ")";
        canvasWatch.Visible = count > 0;
      }
    }
  }
  
  public virtual bool ReloadDuelData()
  {
    // Always returns true.
    return true;
  }

  #region Ligne joueur

  // Cancel invit
  protected void OnFriendNickChosen(string nickname)
  {
    // Recherche invitation
    Canvas line = this.LineCanvases.FirstOrDefault(x => x.Name == "CanvasLine" + nickname.ToLower());
    // The row leaves the list before it is destroyed, so the repositioning that follows closes the
    // gap. Only then are the friend's duels cancelled.
    if (null != line)
    {
      this.LineCanvases.Remove(line);
      line.Destroy();
      this.StartNextDuel();
      this.CancelFriendDuels(nickname);
      this.OnLeave();
    }
  }
  
  // Configure la ligne 
  protected void BindFriendLine(Canvas canvas, string nickname)
  {
    // Joueur
    GetFriendDuelsRequest.FriendDuelEntry entry = this.DuelsByFriend[nickname][0];
    Label labelName = canvas.GetControlById<Label>("LabelName");
    // entry is the first duel in this friend's list, so that list must not be empty. When the
    // entry has a Player2Profile, nickname is replaced by the profile's nickname, and every later
    // lookup and button closure below uses that value rather than the dictionary key.
    if (null != entry && null != entry.Player2Profile)
    {
      labelName.Text = entry.Player2Profile.Nickname;
      nickname = entry.Player2Profile.Nickname;
    }
    else
    {
      labelName.Text = nickname;
    }

    // Scores
    Label labelWins = canvas.GetControlById<Label>("LabelWins");
    labelWins.Text = "" + entry.Won;
    Label labelLost = canvas.GetControlById<Label>("LabelLoss");
    labelLost.Text = "" + entry.Lost;
    Button labelChallenge = canvas.GetControlById<Button>("ButtonChallenge");
    Image imageVs = canvas.GetControlById<Image>("ImageVs");

    // Wait Invitations
    Canvas canvasInvitations = canvas.GetControlById<Canvas>("CanvasInvitations");
    Label labelInvitations = canvasInvitations.GetControlById<Label>("LabelInvitations");
    // Counts duels not yet launched in which the local player is the opponent, meaning invitations
    // waiting for this player.
    var count = this.DuelsByFriend[nickname].FindAll(x => !x.Launched && x.OpponentName.Equals(this.localNickname)).Count; 
    // Counts above 99 are capped: 120 shows "99+" and 7 shows "7".
    labelInvitations.Text = string.Empty + (99 < count ? "99+" : count.ToString());
    
    // Recherche si une invitation ou on peut accepter le challenge
    GetFriendDuelsRequest.FriendDuelEntry accept = this.DuelsByFriend[nickname].FirstOrDefault(x => !x.Launched && x.OpponentName.Equals(this.localNickname));
    // The first waiting invitation, if any, decides the panel visibility, the button action, the
    // Vs image ("ImageVsIn" or "ImageVsOut") and the tooltip key.
    canvasInvitations.Visible = accept != null;
    // Si challenge invitation ou attente
    if (null == accept)
    {
      // With no waiting invitation the button opens the track chooser; otherwise it starts that
      // specific challenge.
      labelChallenge.Action = delegate(Button button)
      {
        this.OpenTrackChooser(nickname);
      };
    }
    else
    {
      labelChallenge.Action = delegate(Button button)
      {
        this.StartDuelChallenge(accept, nickname);
      };
    }

    // Image challenge
    imageVs.Texture = AssetBundleManager.LoadAssetWithDependencies(this, "Gui/Textures/ImageVs" + (null != accept ? "In" : "Out") + ".png", true) as UnityEngine.Texture2D;

    // Tooltip
    if (!this.IsMobile)
    {
      // The tooltip key ends in "AcceptChallenge" when an invitation is waiting, otherwise in
      // "Challenge".
      labelChallenge.Tooltip(Client.Localizer.C("StateGameMenuFriendDuel.Tooltip" + (accept != null ? "AcceptChallenge" : "Challenge")));
    }

    // WatchReplays
    Canvas canvasWatch = canvas.GetControlById<Canvas>("CanvasWatch");
    Button buttonWatch = canvasWatch.GetControlById<Button>("ButtonWatch");
    Label labelReplay = canvasWatch.GetControlById<Label>("LabelValue");
    // The variable is reused for the watch image inside the watch canvas.
    imageVs = canvasWatch.GetControlById<Image>("ImageWatch");  
    // Number of stored replays whose opponent matches nickname case-sensitively; the watch area is
    // shown only when at least one exists.
    count = this.OfflineProfile.DuelReplays.FindAll(x => x.OpponentNick.Equals(nickname)).Count; 
    labelReplay.Text = "(" + count + ")";
    var replay = this.OfflineProfile.DuelReplays.FirstOrDefault(x => x.OpponentNick.Equals(nickname));
    canvasWatch.Visible = null != replay;
    // Image Watch    
    imageVs.ButtonMesh.LocalColor.a = canvasWatch.Enable ? OpaqueAlpha : DimmedAlpha;    
    // FriendNick is set on the watch state before it is shown, because that screen filters its
    // replays and builds its title from it in OnShow.
    buttonWatch.Action = delegate(Button button)
    {
      State.Get<StateGameMenuFriendDuelWatch>().FriendNick = nickname;
      this.ShowState<StateGameMenuFriendDuelWatch>();
    };
    // Tooltip
    if (!this.IsMobile)
    {
      buttonWatch.Tooltip(Client.Localizer.C("StateGameMenuFriendDuel.TooltipWatch"));
    }

    // Remove invitation
    Button buttonRemove = canvas.GetControlById<Button>("ButtonRemove");
    // Removing the row also cancels this friend's duels through OnFriendNickChosen.
    buttonRemove.Action = delegate(Button button)
    {
      this.OnFriendNickChosen(nickname);
    };
  }
  
  #endregion
  
  #region Ligne ami

  // Configure la ligne 
  protected void BindFriendLineWithRecord(Canvas canvas, string nickname, GetFriendDuelStatsRequest.DuelStats record)
  {
    // Joueur
    Label labelName = canvas.GetControlById<Label>("LabelName");
    // Stats rows apply the same nickname replacement from the record's Player2Profile.
    if (null != record && null != record.Player2Profile)
    {
      labelName.Text = record.Player2Profile.Nickname;
      nickname       = record.Player2Profile.Nickname;
    }
    else
    {
      labelName.Text = nickname;
    }

    // Scores
    Label labelWins   = canvas.GetControlById<Label>("LabelWins");
    labelWins.Text    = string.Empty + record.Won;
    Label labelLost   = canvas.GetControlById<Label>("LabelLoss");
    labelLost.Text    = string.Empty + record.Lost;
    Button labelChallenge = canvas.GetControlById<Button>("ButtonChallenge");
    Image imageVs = canvas.GetControlById<Image>("ImageVs");
    // Stats rows carry no pending invitation, so the challenge button always opens the track
    // chooser.
    labelChallenge.Action = delegate(Button button)
    {
      this.OpenTrackChooser(nickname);
    };

    // Tooltip
    if (!this.IsMobile)
    {
      labelChallenge.Tooltip(Client.Localizer.C("StateGameMenuFriendDuel.TooltipChallenge"));
    }

    // Wait Canvas
    Canvas canvasInvitations = canvas.GetControlById<Canvas>("CanvasInvitations");
    // The invitations panel is always hidden on stats rows.
    canvasInvitations.Visible = false;

    // WatchReplays
    Canvas canvasWatch = canvas.GetControlById<Canvas>("CanvasWatch");
    Button buttonWatch = canvasWatch.GetControlById<Button>("ButtonWatch");
    Label labelReplay = canvasWatch.GetControlById<Label>("LabelValue");
    imageVs = canvasWatch.GetControlById<Image>("ImageWatch");  
    // Same replay count and visibility rule as pending rows.
    var count = this.OfflineProfile.DuelReplays.FindAll(x => x.OpponentNick.Equals(nickname)).Count; 
    labelReplay.Text = "(" + count + ")";
    var replay = this.OfflineProfile.DuelReplays.FirstOrDefault(x => x.OpponentNick.Equals(nickname));
    canvasWatch.Visible = null != replay;
    // Image Watch    
    imageVs.ButtonMesh.LocalColor.a = canvasWatch.Enable ? OpaqueAlpha : DimmedAlpha;    
    buttonWatch.Action = delegate(Button button)
    {
      // Hands the friend to the watch screen before showing it.
      State.Get<StateGameMenuFriendDuelWatch>().FriendNick = nickname;
      this.ShowState<StateGameMenuFriendDuelWatch>();
    };
    // Tooltip
    if (!this.IsMobile)
    {
      buttonWatch.Tooltip(Client.Localizer.C("StateGameMenuFriendDuel.TooltipWatch"));
    }

    // Remove Friend
    Button buttonRemove = canvas.GetControlById<Button>("ButtonRemove");
    buttonRemove.Action = delegate(Button button)
    {
      // Removal goes through the same path as pending rows.
      this.OnFriendNickChosen(nickname);
    };
  }
  
  #endregion
}
