/// <summary>
/// The screen for the player's own training ghost: its controls are set up on each entry and
/// the ghost settings are saved when it is left.
/// </summary>
public class StateGameRaceGhostTraining : State
{
	public override void OnEnter()
	{
		base.OnEnter();
		InitializeGhostTraining();
	}

	public override void OnExit()
	{
		SaveGhostSettings();
		base.OnExit();
	}

	/// <summary>Reads the layout and shows the stored training ghost; the platform screen does it.</summary>
	public virtual void InitializeGhostTraining() { }

	/// <summary>Stores the ghost settings in the user config; the platform screen does it.</summary>
	public virtual void SaveGhostSettings() { }
}
