using Client;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;

/// <summary>
/// Shown when the racing state disqualifies the player (crash, timeout, missed flag). After
/// UO seconds (the camera keeps showing the race meanwhile) the screen with the reason appears;
/// it offers the replay of the run and the way back to the start menu.
/// </summary>
public class StateGameRaceDisqualified : StateGameMenuBar
{
	public enum DisqualifiedReason
	{
		REASON_CRASH,
		REASON_TIMEOUT,
		REASON_FLAGMISSED
	}

	public Button ButtonBack, ButtonReplay;

	public Label LabelReason;

	/// <summary>Why the race was ended; set by StateGameRaceRacing before switching here.</summary>
	public DisqualifiedReason Reason;

	/// <summary>Seconds before the screen is shown.</summary>
	protected float UO;

	private float mWaited;
	private bool mShown;

	public override void OnEnter()
	{
		base.OnEnter();
		mWaited = 0f;
		mShown = false;
		InitializeScreen();
		if (UO <= 0f)
		{
			ShowScreen();
		}
	}

	/// <summary>Reads the layout and binds the buttons; the screen stays hidden until ShowScreen.</summary>
	public virtual void InitializeScreen()
	{
		GuiReader.LoadState(this, "StateGameRaceDisqualified", null);
		State.Get<MenuBarManager>().RegisterState(this);
		ButtonBack.OnAction = OnButtonBack;
		ButtonReplay.OnAction = OnButtonReplay;
		ButtonReplay.Visible = State.Get<ModeGameRace>().RaceWorld.IsReplayAvailable();
		if (LabelReason != null)
		{
			LabelReason.Set(Localizer.Get("StateGameRaceDisqualified." + Reason));
		}
		RootControl.Visible = false;
	}

	/// <summary>Tells whether the run counts as disqualified; if so the screen is shown (H).</summary>
	public virtual void MarkDisqualified(ref bool disqualified)
	{
		disqualified = true;
		H();
	}

	/// <summary>Shows the screen.</summary>
	public void H()
	{
		mShown = true;
		RootControl.Visible = true;
	}

	public override void UpdateOrdered()
	{
		base.UpdateOrdered();
		if (mShown)
		{
			return;
		}
		mWaited += UnityEngine.Time.deltaTime;
		if (mWaited >= UO)
		{
			ShowScreen();
		}
	}

	private void ShowScreen()
	{
		bool disqualified = false;
		MarkDisqualified(ref disqualified);
		if (!disqualified)
		{
			OnButtonBack(null);
		}
	}

	public override void OnExit()
	{
		State.Get<MenuBarManager>().UnregisterState(this);
		base.OnExit();
	}

	/// <summary>Opens another state (the shop) in place of this screen.</summary>
	public void A(State state)
	{
		GotoState(state);
	}

	private void OnButtonBack(Button button)
	{
		ChangeToState<StateGameRaceStartMenu>();
	}

	private void OnButtonReplay(Button button)
	{
		ModeGameRace mode = State.Get<ModeGameRace>();
		mode.RaceWorld.RemoveRaceFinishRequest();
		StateGameRaceStartReplay replay = State.Get<StateGameRaceStartReplay>();
		replay.ReplayData = mode.RaceWorld.GetPlayerRecorder().Replay;
		replay.RankInfo = mode.RaceInfo.PlayerRankingInfo;
		ChangeToState<StateGameRaceStartReplay>();
	}
}
