/// <summary>
/// The screen for choosing a ghost to race against: its controls are set up on each entry and
/// the chosen settings are saved when it is left.
/// </summary>
public class StateGameRaceGhost : State
{
	public override void OnEnter()
	{
		base.OnEnter();
		InitializeGhostControls();
	}

	public override void OnExit()
	{
		SaveGhostSettings();
		base.OnExit();
	}

	/// <summary>Reads the layout and shows the saved ghost choice; the platform screen does it.</summary>
	public virtual void InitializeGhostControls() { }

	/// <summary>Stores the ghost choice in the user config; the platform screen does it.</summary>
	public virtual void SaveGhostSettings() { }
}
