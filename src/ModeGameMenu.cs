/// <summary>
/// The game's menu mode: enters StateGameMenuInit first, or the sub state set with SetNextState.
/// </summary>
public class ModeGameMenu : ModeMenu
{
	/// <summary>Whether the menu camera shows ads.</summary>
	public bool EnabledCameraAds { get; set; }

	public override void OnEnter()
	{
		base.OnEnter();
		// A sub state set with SetNextState is entered by the framework instead.
		if (_nextState == null)
		{
			State first = State.ar<StateGameMenuInit>();
			SetFirstChild(first);
			AddState(first);
		}
	}

	/// <summary>Closes the current sub state of the menu and enters the given one.</summary>
	public void GotoSubMode(State state)
	{
		for (int i = ChildList.Count - 1; i >= 0; i--)
		{
			State child = ChildList[i] as State;
			if (child != null)
			{
				child.Close();
			}
		}
		AddState(state);
	}

	public void ChangeState(State state) { GotoSubMode(state); }
	public void a(State state) { GotoSubMode(state); }
}
