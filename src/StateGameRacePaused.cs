/*
 * Pause menu shown during a race. OnEnter pauses ModeGameRace, loads the duel or default layout,
 * wires the buttons and stacks the overlay under the parent; ResumeGame unstacks it and moves to
 * the resume state. Surrender, and replay in a live duel, go through StateConfirm, and a confirmed
 * answer switches the parent to the duel surrender state. Restart, back and replay change the
 * parent state rather than this one.
 */
using Magic.Gui.Unity;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;

using Magic.Game.Common.User;

using Client;

public class StateGameRacePaused : StateGameMenuBar {

	public Button ButtonBack, ButtonReplay, ButtonSettings;
	
	[OptionalField] 
	public Button ButtonRestart;
	
	[OptionalField] 
	public Button ButtonSurrender;

	/// <summary>
	/// Reset on entry and set only by ResumeGame; OnExit passes it to SetPaused.
	/// </summary>
	private bool mHasResumed = false;

	private ModeGameRace mMode;

	private bool mIsBackHandled = false;

	protected override void OnShown(State state)
	{
		// Make sure tha overlay state is not visible
		State.Get<StateGameRaceOverlay>().SetContentVisible(false);

		base.OnShown(state);

		mIsBackHandled = false;
		
		// While a child is shown, back takes the place of surrender; OnBackPressed swaps them back
		// once the child is closed.
		if (GetCurrentState () != null && ButtonSurrender != null) {
			ButtonSurrender.IsVisible = false;
			ButtonBack.IsVisible = true;
		}
	}

	/// <summary>
	/// When TryHandleBack closed a child, the overlay content returns. Otherwise the back button
	/// fades, and the parent goes to the race start menu.
	/// </summary>
	protected override void OnBackPressed()
	{
		if (TryHandleBack())
		{
			State.Get<StateGameRaceOverlay>().SetContentVisible(true);
			
			if (ButtonSurrender != null) {
				ButtonSurrender.IsVisible = true;
				ButtonBack.IsVisible = false;
			}
		}
		else
		{
			RequireFadeButton(ButtonBack);

			RunDeferred(new System.Action(ButtonBack_OnClick));
		}
	}

	/// <summary>
	/// True when the open confirm is the replay question, false when it is the surrender question.
	/// A confirmed replay question also sets SkipToReplay before the switch.
	/// </summary>
	private bool mAskedAvanture;
	public override void OnConfirmResult(ControlNode state)
	{
		base.OnConfirmResult(state);

		if (state is StateConfirm) 
		{

			StateConfirm s = state as StateConfirm;
			
			if (s.Confirmed)
			{
				if( mAskedAvanture )
				{
					State.Get<StateGameRaceDuelResult>().SkipToReplay = true; //Skip the race result back to the replay
					State root = Parent as State;
					root.ChangeToState<StateGameRaceSurrenderDuel>();
				}
				else
				{
					State root = Parent as State;
					root.ChangeToState<StateGameRaceSurrenderDuel>();
				}
			}
		}
	}

	public override void OnExit()
	{
		base.OnExit();
		State.Get<ModeGameRace>().SetPaused(mHasResumed);
		State.Get<MenuBarManager>().UnregisterState(this);

		mIsBackHandled = false;
	}

	public override void OnEnter()
	{
		mHasResumed = false;
		
		base.OnEnter();
		
		GetState<StateTopBar>().HideAvatarButton(); //Don't delete this please: We need this always.
		State.Get<MenuBarManager>().RegisterState(this);

		// The layout variant is "duel" in a duel and "default" otherwise.
		System.Collections.Generic.List<string> list = new System.Collections.Generic.List<string>() {
			(State.Get<ModeGameRace>().IsDuel) ? "duel" : "default"
		};
			
		SetLayout(GuiReader.GetGuiBuilder(this, "StateGameRacePaused", list));

		CheckControlConstraint();

		mMode = State.Get<ModeGameRace>();
		mMode.SetPaused(true);

		// Restart is optional in the layout. In a private tournament it is enabled only while
		// starts are left.
		if (ButtonRestart != null)
		{
			ButtonRestart.OnClicked = new System.Action<Button>(this.ButtonRestart_OnClick);

			ModeGameRace mode = State.Get<ModeGameRace>();
			if (mode.IsPrivateTournament)
			{
				bool canStart = State.Get<ProfileManager>().CurrentProfile.StartsLeft (mode.CurrentTournamentId) > 0;
				ButtonRestart.SetEnabled(canStart);
			}
		}

		// Layouts that have a surrender button show it in place of back.
		if ( ButtonSurrender != null ) {
			ButtonSurrender.OnClicked = new System.Action<Button>(this.ButtonSurrender_OnClick);
			ButtonBack.IsVisible = false;
			ButtonSurrender.IsVisible = true;
		}
		ButtonBack.OnClicked = new System.Action<Button>(this.ButtonBack_OnClick);
		ButtonReplay.OnClicked = new System.Action<Button>(this.ButtonReplay_OnClick);
		ButtonSettings.OnClicked = new System.Action<Button>(this.ButtonSettings_OnClick);

		// Replay stays disabled when the race world has no replay available.
		ButtonReplay.SetEnabled(mMode.RaceWorld.IsReplayAvailable());

		// The overlay is stacked with this state as its reference; ResumeGame unstacks it.
		Parent.StackNode(State.Get<StateGameRaceOverlay>(), this);
		
		mIsBackHandled = true;
	}

	/// <summary>
	/// Esc is consumed only while the menu bar is visible. It closes an open child and brings back
	/// the overlay content, or otherwise resumes the race.
	/// </summary>
	public override void HandleEscKey(ref bool disableInput)
	{
		if (!CanvasMenuBar.IsVisible)
			return;

		disableInput = true;

		if (TryHandleBack())
		{
			State.Get<StateGameRaceOverlay>().SetContentVisible(true);
		}
		else
		{
			ResumeGame();
		}
	}
	
	protected override bool TryHandleBack()
	{
		if (base.TryHandleBack())
		{
			mIsBackHandled = true;
			return true;
		}
		
		return false;
	}

	protected virtual void OnButtonClicked(Button button)
	{
	}

	/// <summary>
	/// Removes the overlay and lets TryHandleBack close any open child before the switch; the
	/// overlay's resume button calls this too.
	/// </summary>
	public void ResumeGame()
	{
		Parent.UnstackNode(State.Get<StateGameRaceOverlay>());
		TryHandleBack();

		mHasResumed = true;

		ChangeToState<StateGameRaceResume>();
	}

	public override void OnHideMenu()
	{
		SetMenuVisible(false);
		base.OnHideMenu();
	}
	
	private void ButtonRestart_OnClick(Button obj)
	{
		RunDeferred(new System.Action(ButtonRestart_OnClick));
	}

	private void ButtonSurrender_OnClick(Button obj)
	{
		ChangeToSurrenderConfirm();
	}
	
	private void ButtonBack_OnClick(Button obj)
	{
		OnBackPressed();
	}

	private void ButtonReplay_OnClick(Button obj)
	{
		// The confirm step runs later, through Timer.CallLater with 1, instead of in this click.
		TryHandleBack();

		Timer.CallLater(new System.Action(ChangeToCorniceConfirm), 1);
	}

	private void ButtonSettings_OnClick(Button obj)
	{
		ChangeToState(State.Get<StateGameOptions>());
	}

	/// <summary>
	/// Drops the pending finish request, then hands the player's recording and ranking info to the
	/// replay start state.
	/// </summary>
	private void ButtonReplay_Coroutine()
	{
		if (Parent is State)
		{
			ModeGameRace mode = State.Get<ModeGameRace>();
			mode.RaceWorld.RemoveRaceFinishRequest();

			var replay = State.Get<StateGameRaceStartReplay>();
			replay.ReplayData = mode.RaceWorld.GetPlayerRecorder().Replay;
			replay.RankInfo = mode.RaceInfo.PlayerRankingInfo;

			State root = Parent as State;
			root.ChangeToState<StateGameRaceStartReplay>();
		}
	}
	
	private void ButtonRestart_OnClick()
	{
		if (Parent is State)
		{
			RequireFadeButton(ButtonRestart);

			State root = Parent as State;
			root.ChangeToState<StateGameRaceRestart>();
		}
	}
	
	private void ButtonBack_OnClick()
	{
		if (Parent is State)
		{
			State root = Parent as State;
			root.ChangeToState<StateGameRaceStartMenu>();
		}
	}

	private void ChangeToSurrenderConfirm()
	{	
		mAskedAvanture = false;
		GetState<StateConfirm>().Text.SetText(Localizer.Get("Duel.AskSurrender"));
		
		if (State.Get<StateConfirm>().ImageBackground != null)
		{
			State.Get<StateConfirm>().ImageBackground.IsVisible = false;
		}
	}

	/// <summary>
	/// In a live duel the replay has to be confirmed, and the confirmed answer leads to the
	/// surrender state (see OnConfirmResult). In every other case the replay starts through
	/// RunDeferred.
	/// </summary>
	private void ChangeToCorniceConfirm()
	{
		
		if( mMode.IsDuel && !mMode.IsReplay )
		{
			mAskedAvanture = true;
			GetState<StateConfirm>().Text.SetText(Localizer.Get("Duel.AskReplay"));
			
			if (State.Get<StateConfirm>().ImageBackground != null)
			{
				State.Get<StateConfirm>().ImageBackground.IsVisible = false;
			}
		} 
		else 
		{
			RunDeferred(new System.Action(ButtonReplay_Coroutine));
		}
	
	}
}
