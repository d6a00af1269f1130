/*
 * Shows the result screen after a duel race and sends the player onward. Activate makes the screen
 * modal, pauses the race, registers it with the menu bar and builds it through ShowResult;
 * Deactivate removes the registration and clears SkipToReplay. The layout variant depends on the
 * race type and on pending friend-duel invitations. Optional buttons exist only in some variants,
 * which is why they are null-checked. The home, next-duel and new-friend-duel buttons all go
 * through StartNextDuel, and the replay button goes through RequestReplay.
 */
using System;
using System.Collections.Generic;
using Client;
using Data.Models;
using Game2;
using Magic.Game.Common.User;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;

public class StateGameRaceDuelResult : StateGameMenuBar
{
	public Button ButtonAddFriend;

	public Button ButtonHome;

	/// <summary>
	/// This and the other OptionalField members may be absent from the loaded variant, in which
	/// case they stay null.
	/// </summary>
	[OptionalField]
	public Button ButtonNewFriendDuel;
	
	[OptionalField]
	public Button ButtonNextDuel;
	
	[OptionalField]
	public Button ButtonNextFriendDuel;

	public Button ButtonReplay;

	public Canvas CanvasDuel;

	public Image ImageP1;

	public Image ImageP2;

	[OptionalField]
	public Label LabelInvitations;

	public Label LabelP1;

	public Label LabelP2;

	public Label LabelWinsP1;

	public Label LabelWinsP2;
    public Label LabelLevelP1;

    public Label LabelLevelP2;

	/// <summary>
	/// If this is set before Activate, ShowResult hides the menu bar and schedules RequestReplay
	/// with a delay of 2.0. Deactivate resets it.
	/// </summary>
	public bool SkipToReplay;

    public Image ImageArrowP1;

    public Image ImageArrowP2;

	public override void OnControlEntered(ControlNode node)
	{
		base.OnControlEntered(node);
		if (node is StateFriends) {
			var text = Localizer.GetUnityText("StateFriends.NowFriends");
			text = text.Replace("%name%", State.GetState<ModeGameRace>().Duel.Opponent.arr);
			ShowState<StateMessage>().Text.SetText(text);
			RefreshAddFriendsPopup();
		}
	}

	public override void Deactivate()
	{
		SkipToReplay = false;
		State.GetState<MenuBarManager>().UnregisterState(this);
		base.Deactivate();
	}

	public override void Activate()
	{
		base.Activate();
		IsModal = true;
		State.GetState<ModeGameRace>().SetPaused(true);
		State.GetState<MenuBarManager>().RegisterState(this);
		ShowResult();
	}

	/// <summary>
	/// Escape may always close this screen.
	/// </summary>
	public override void CanCloseOnEscape(ref bool canClose)
	{
		canClose = true;
	}

	/// <summary>
	/// Restores a time scale of 1, then queues duel info with the current race type and whether a
	/// new opponent is wanted, and switches to the duel menu. If OnlineCheckTimeout returns false,
	/// ModePlay returns to the menu. Home passes false, and the three next/new-duel buttons pass
	/// true.
	/// </summary>
	protected void StartNextDuel(bool isNewOpponent)
	{
		((ModeRace)State.GetState<ModeGameRace>()).SetTimeScale(1f);
		State.GetState<StateGameMenuDuel>().NextDuelInfo = new StateGameMenuDuel.DuelInfo(State.GetState<ModeGameRace>().CurrentRaceType, isNewOpponent, false);
		State.GetState<ModeGameMenu>().GotoSubMode(State.GetState<StateGameMenuDuel>());
		if (!State.GetState<StateLoading>().OnlineCheckTimeout()) {
			State.GetState<ModePlay>().ReturnToMenu();
		}
	}

	private void AddFriend() {
		var state = State.GetState<ModeGameRace>();
		// Clicks are ignored until the race world exists and the race is completed.
		if (state.RaceWorld == null || !state.RaceWorld.CompletedRace) {
			return;
		}
		var name = state.Duel.Opponent.arr;
		State.GetState<StateFriends>().BeginAddFriend(name);
		ShowState<StateFriends>();
	}

	private void RequestReplay() {
		// Runs only when the parent is a State. The race data is serialized first; then the last
		// race data and rank are handed to the replay state before switching to it.
		if (Parent is State) {
			var modeRace = State.GetState<ModeGameRace>();
			modeRace.RaceWorld.SerializeData();
			var startReplayState = State.GetState<StateGameRaceStartReplay>();
			startReplayState.ReplayData = modeRace.RaceWorld.GetLastRaceData().Data;
			startReplayState.RankInfo = modeRace.RaceInfo.Rank;
			GotoMenu<StateGameRaceStartReplay>();
		}
	}

	private void ShowResult()
	{
		// Builds the layout key: "public", or "private" followed by "next" when invitations are
		// waiting and "new" otherwise. So 3 invitations give "privatenext", and 0 give
		// "privatenew".
		var isPublic = State.GetState<ModeGameRace>().CurrentRaceType == RaceType.DUEL_PUBLIC;
		var menuIdentifier = isPublic ? "public" : "private";
		var invitations = 0;
		if (!isPublic) {
			invitations = State.GetState<StateGameMenuFriendDuel>().GetFriendDuelCount();
			menuIdentifier += invitations > 0 ? "next" : "new";
		}
		var appendix = new List<string> { menuIdentifier };
		Initialize((GuiLayout)Magic.Gui.Unity.Reader.GuiReader.LoadGui(this, "StateGameRaceDuelResult", appendix));
		InitializeMenuBarAppearance();
		if (LabelInvitations != null) {
			// Counts above 99 display as "99+".
			LabelInvitations.SetText(string.Empty + (invitations > 99 ? "99+" : invitations.ToString()));
		}
		if (SkipToReplay) {
			State.GetState<MenuBarManager>().ShowBar(this, false);
			Timer.Schedule(RequestReplay, 2.0);
		}
		ButtonHome.ClickDelegate = ButtonHomeClick;
		ButtonReplay.ClickDelegate = ButtonReplayClick;
		// Replay is offered only when the controlled player completed the race.
		ButtonReplay.SetVisible(State.GetState<ModeGameRace>().RaceWorld.controlledPlayerCompletedRace());
		if (ButtonNextDuel != null) {
			ButtonNextDuel.ClickDelegate = ButtonNextDuelClick;
		}
		if (ButtonNextFriendDuel != null) {
			ButtonNextFriendDuel.ClickDelegate = ButtonNextFriendDuelClick;
		}
		if (ButtonNewFriendDuel != null) {
			ButtonNewFriendDuel.ClickDelegate = ButtonNewFriendDuelClick;
		}
		if (ButtonAddFriend != null) {
			ButtonAddFriend.ClickDelegate = ButtonAddFriendsClick;
			RefreshAddFriendsPopup();
		}
		RootControl.PerformLayout();
		var raceState = State.GetState<ModeGameRace>();
		
		var duel = raceState.Duel;
		// shouldShowDuelResult decides only whether the duel panel is visible; the labels below
		// are filled either way.
		CanvasDuel.Visible = State.GetState<ModeGameRace>().Duel.shouldShowDuelResult;
		LabelP1.SetText(duel.m_playerOne.displayName);
		LabelP2.SetText(duel.m_playerTwo.displayName);
		LabelLevelP1.SetText("" + State.GetState<XpManager>().CurrentLevel());
		LabelLevelP2.SetText("" + duel.m_playerTwo.level);

		LabelP1.SetVisible(duel.amIPlayerOne);
		LabelWinsP1.SetVisible(duel.amIPlayerOne);
		ImageP1.Modifier.Alpha = duel.amIPlayerOne ? 1f : 0.3f;
		LabelLevelP1.SetVisible(duel.amIPlayerOne);
		ImageArrowP1.Visible = duel.amIPlayerOne;

		LabelP2.SetVisible(!duel.amIPlayerOne);
		LabelWinsP2.SetVisible(!duel.amIPlayerOne);
		ImageP2.Modifier.Alpha = !duel.amIPlayerOne ? 1f : 0.3f;
		LabelLevelP2.SetVisible(!duel.amIPlayerOne);
		ImageArrowP2.Visible = !duel.amIPlayerOne;

		// Friend duels use the duel's own win counts, and other duels use the players' counts. In
		// both cases the local player's count shows one higher, except for a local player two
		// outside friend duels, where neither count changes. Unlike the display panel, no
		// FriendDuelResult is required here.
		if (raceState.CurrentRaceType == RaceType.DUEL_FRIEND) {
			if (duel.amIPlayerOne) {
				LabelWinsP1.SetText("" + (duel.p1WinsCount + 1));
				LabelWinsP2.SetText("" + duel.p2WinsCount);
			} else {
				LabelWinsP1.SetText("" + duel.p1WinsCount);
				LabelWinsP2.SetText("" + (duel.p2WinsCount + 1));
			}
			return;
		}
		if (duel.amIPlayerOne) {
			LabelWinsP1.SetText((duel.m_playerOne.winsCount + 1).ToString());
			LabelWinsP2.SetText(duel.m_playerTwo.winsCount.ToString());
			return;
		}
		LabelWinsP1.SetText(duel.m_playerOne.winsCount.ToString());
		LabelWinsP2.SetText(duel.m_playerTwo.winsCount.ToString());
	}

	private void RefreshAddFriendsPopup() {
		// Find returns null when no friend's nick equals the opponent's name, which leaves the
		// button visible.
		var name = State.GetState<ModeGameRace>().Duel.Opponent.arr;
        var player = State.GetState<StateGameMenuFriendDuel>().Friends.Find(delegate (FriendGroup.FriendEntry p)
        {
            return p.nick == name;
        });
		if (ButtonAddFriend != null) {
			ButtonAddFriend.Visible = player == null;
		}
	}

	private void ButtonHomeClick(Button button)
	{
		StartNextDuel(false);
	}

	private void ButtonAddFriendsClick(Button button) {
		AddFriend();
	}

	private void ButtonReplayClick(Button button) {
		// A replay started from the button runs behind a loading screen, unlike the timed
		// automatic replay.
		ShowLoadingScreenAndExecute(RequestReplay);
	}

	private void ButtonNextDuelClick(Button button)
	{
		StartNextDuel(true);
	}

	private void ButtonNextFriendDuelClick(Button button)
	{
		StartNextDuel(true);
	}

	private void ButtonNewFriendDuelClick(Button button)
	{
		StartNextDuel(true);
	}
}
