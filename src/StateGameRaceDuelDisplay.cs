/*
 * Fills a duel panel from the running race with player names, levels and win counts. Only the
 * local player's labels and arrow are shown, and the other picture is dimmed to 0.3 alpha.
 * Initialize must run before OnControlEntered or the add-friend refresh, because both read
 * RaceMode, which Initialize sets. The revenge button fires CallbackRevenge. The add-friend button
 * opens the friends screen for the opponent once the race is completed, and entering that screen
 * shows a confirmation and re-checks the button.
 */
using System;
using System.Collections.Generic;
using Api.Requests;
using Client;
using Data.Models;
using Game2;
using Magic.Game.Common.User;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;

public class StateGameRaceDuelDisplay : State
{
	public Button ButtonAddFriend;

	public Button ButtonRevenge;

	public Action CallbackRevenge;

	public Canvas CanvasDisplay;

	public SendFriendDuelRequest.FriendDuelResult FriendDuelResult;

	public Image ImageArrowP1;

	public Image ImageArrowP2;

	public Image ImageP1;

	public Image ImageP2;

	public Label LabelLevelP1;

	public Label LabelLevelP2;

	public Label LabelP1;

	public Label LabelP2;

	public Label LabelWinsP1;

	public Label LabelWinsP2;

    protected bool IsPublicDuel;

	protected ModeGameRace RaceMode;

	public override void OnControlEntered(ControlNode node)
	{
		base.OnControlEntered(node);
        if (node is StateFriends) {
			var text = Localizer.GetUnityText("StateFriends.NowFriends");
			// The "now friends" message names the opponent, whichever side the local player is on.
			text = text.Replace("%name%", RaceMode.Duel.Opponent.arr);
			ShowState<StateMessage>().Text.SetText(text);
            RefreshAddFriendsPopup();
		}
	}

	/// <summary>
	/// With FriendDuelResult cleared, a later Initialize shows the players' own win counts instead
	/// of the duel's counts.
	/// </summary>
	public override void ClearDuelResult()
	{
		FriendDuelResult = null;
		base.ClearDuelResult();
	}

	public override void Initialize()
	{
		base.Initialize();
		// GetLayoutKeys selects the layout variant; the base class returns an empty list.
		Initialize((GuiLayout)Magic.Gui.Unity.Reader.GuiReader.LoadGui(this, "StateGameRaceDuelDisplay", GetLayoutKeys()));
		RaceMode = State.GetState<ModeGameRace>();
        IsPublicDuel = RaceMode.CurrentRaceType == RaceType.DUEL_PUBLIC;
		// Revenge is offered only in non-public duels and only to player two. Its handler is
		// attached only if CallbackRevenge was set before this call.
		ButtonRevenge.Visible = !IsPublicDuel && !RaceMode.Duel.amIPlayerOne;
		if (CallbackRevenge != null) {
			ButtonRevenge.ClickDelegate = ButtonRevengeClick;
		}
		if (ButtonAddFriend != null) {
			ButtonAddFriend.ClickDelegate = ButtonAddFriendsClick;
            // This refresh reads the opponent's name through RaceMode, so it must come after
            // RaceMode is assigned above.
            RefreshAddFriendsPopup();
		}

        LabelP1.SetVisible(RaceMode.Duel.amIPlayerOne);
        LabelWinsP1.SetVisible(RaceMode.Duel.amIPlayerOne);
        LabelLevelP1.SetVisible(RaceMode.Duel.amIPlayerOne);
        ImageP1.Modifier.Alpha = RaceMode.Duel.amIPlayerOne ? 1f : 0.3f;
        ImageArrowP1.Visible = RaceMode.Duel.amIPlayerOne;

        LabelP2.SetVisible(!RaceMode.Duel.amIPlayerOne);
        LabelWinsP2.SetVisible(!RaceMode.Duel.amIPlayerOne);
        LabelLevelP2.SetVisible(!RaceMode.Duel.amIPlayerOne);
        ImageP2.Modifier.Alpha = !RaceMode.Duel.amIPlayerOne ? 1f : 0.3f;
        ImageArrowP2.Visible = !RaceMode.Duel.amIPlayerOne;

        LabelP1.SetText(RaceMode.Duel.m_playerOne.displayName);
        LabelP2.SetText(RaceMode.Duel.m_playerTwo.displayName);
        // The P1 level always shows the local player's level, but that label is visible only when
        // the local player is player one.
        LabelLevelP1.SetText("" + State.GetState<XpManager>().CurrentLevel());
        LabelLevelP2.SetText("" + RaceMode.Duel.m_playerTwo.level);

        // The local player's count is shown one higher: if the local player is player one and
        // p1WinsCount is 2, LabelWinsP1 reads 3. In the final branch (a local player two, with no
        // friend-duel result) neither count changes.
        if (RaceMode.CurrentRaceType == RaceType.DUEL_FRIEND && FriendDuelResult != null) {
			var duel = RaceMode.Duel;

			if (RaceMode.Duel.amIPlayerOne) {
                LabelWinsP1.SetText("" + (duel.p1WinsCount + 1));
                LabelWinsP2.SetText("" + duel.p2WinsCount);
			} else {
                LabelWinsP1.SetText("" + duel.p1WinsCount);
                LabelWinsP2.SetText("" + (duel.p2WinsCount + 1));
			}
		} else if (RaceMode.Duel.amIPlayerOne) {
            LabelWinsP1.SetText((RaceMode.Duel.m_playerOne.winsCount + 1).ToString());
            LabelWinsP2.SetText(RaceMode.Duel.m_playerTwo.winsCount.ToString());
		} else {
            LabelWinsP1.SetText(RaceMode.Duel.m_playerOne.winsCount.ToString());
            LabelWinsP2.SetText(RaceMode.Duel.m_playerTwo.winsCount.ToString());
		}
	}

    /// <summary>
    /// Subclasses override this to pass extra keys to the layout loader.
    /// </summary>
    protected virtual List<string> GetLayoutKeys() {
        return new List<string>();
	}

	private void AddFriend() {
		var state = State.GetState<ModeGameRace>();
		// Clicks are ignored while there is no race world or the race is not completed.
		if (state.RaceWorld == null || !state.RaceWorld.CompletedRace) {
			return;
		}
		var name = state.Duel.Opponent.arr;
		State.GetState<StateFriends>().BeginAddFriend(name);
        ShowState<StateFriends>();
	}

	/// <summary>
	/// The add-friend button is hidden once the opponent's name matches a nick in the friend
	/// list.
	/// </summary>
	private void RefreshAddFriendsPopup()
	{
        // List.Find returns null when no entry matches, which keeps the button visible.
        var player = State.GetState<StateGameMenuFriendDuel>().Friends.Find(delegate (FriendGroup.FriendEntry p) {
            return p.nick == RaceMode.Duel.Opponent.arr;
            });
        if (ButtonAddFriend != null)
        {
            ButtonAddFriend.Visible = player == null;
        }
    }

	private void ButtonRevengeClick(Button button)
	{
		CallbackRevenge.Invoke();
	}

	private void ButtonAddFriendsClick(Button button)
	{
		AddFriend();
	}
}
