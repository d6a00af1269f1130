/*
 * Hub menu for duels. On entry it registers with the menu bar, opens the top bar and builds its
 * GUI. When NextDuelInfo names a public or friend duel, it routes through the online state and
 * remembers the wanted list in pendingState. Child-state callbacks then chain three steps: online
 * check, duel-track update, and finally showing the remembered list. The back button returns to
 * mode selection.
 */
using Magic.Game.Common.User;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;

public class StateGameMenuDuel : StateGameMenuBar
{
	public Button ButtonBack;
	public DuelInfo NextDuelInfo;
	/// <summary>
	/// Set only by OpenOnlineWithState. It is read once the track update finishes, to choose which
	/// duel list to show.
	/// </summary>
	private State pendingState;

	public StateGameMenuDuel()
		: base()
	{
	}

	protected override void ShowModeSelection()
	{
		CloseContent();
		aL<StateGameMenuModeSelection>();
	}

	public override void OnChildStateChanged(ControlNode node)
	{
		base.OnChildStateChanged(node);

		if (node is StateMenuOnline)
		{
			StateMenuOnline online = node as StateMenuOnline;
			if (online.HasValidOnlineProfile)
			{
				aK<StateGameMenuUpdateDuelTracks>();
			}
			else
			{
				// Without a valid online profile, the track update is skipped and mode selection
				// is passed to a.
				a(State.Manager<StateGameMenuModeSelection>());
			}
		}
		else if (node is StateGameMenuUpdateDuelTracks)
		{
			// If pendingState is neither duel list type, nothing is shown after the track update.
			if (pendingState is StateGameMenuPublicDuel)
			{
				A(State.Manager<StateGameMenuPublicDuel>());
			}
			else if (pendingState is StateGameMenuFriendDuel)
			{
				A(State.Manager<StateGameMenuFriendDuel>());
			}
		}
	}

	public override void OnExit()
	{
		// Unregistering happens before base exit, mirroring OnEnter, which registers after base
		// entry.
		State.Manager<MenuBarManager>().UnregisterState(this);

		base.OnExit();
	}

	public override void OnEnter()
	{
		base.OnEnter();

		State.Manager<MenuBarManager>().RegisterState(this);

		aK<StateTopBar>();

		A(GuiReader.A(this, "StateGameMenuDuel"));
		ButtonBack.OnAction = OnBackClicked;

		if (TryOpenNextDuel())
		{
			return;
		}
	}

	protected bool TryOpenNextDuel()
	{
		if (NextDuelInfo != null)
		{
			if (NextDuelInfo.Race == RaceType.DUEL_PUBLIC)
			{
				OpenOnlineWithState(State.Manager<StateGameMenuPublicDuel>());
				return true;
			}
			else if (NextDuelInfo.Race == RaceType.DUEL_FRIEND)
			{
				OpenOnlineWithState(State.Manager<StateGameMenuFriendDuel>());
				return true;
			}
		}

		return false;
	}

	public void OpenOnlineWithState(State state)
	{
		pendingState = state;
		// The mode selection calls this before the hub is entered: the gate opens with the hub.
		SetNextState(State.Manager<StateMenuOnline>());
	}

	/// <summary>Opens the public or friend duel list as the hub's content.</summary>
	public void A(State state) { ShowContent(state); }

	private void OnBackClicked(Button button)
	{
		ShowModeSelection();
	}

	public class DuelInfo
	{
		public RaceType Race;

		public bool FirstFlag;

		public bool SecondFlag;
		public bool Ie => FirstFlag;
		public bool IF => SecondFlag;
		public bool Public => Race == RaceType.DUEL_PUBLIC;

		public DuelInfo(RaceType race, bool firstFlag, bool secondFlag)
		{
			Race = race;
			FirstFlag = firstFlag;
			SecondFlag = secondFlag;
		}
	}
}
