/// <summary>
/// Activates one track (see StateGameMenuActivateTracks) before a race on it starts, then closes
/// with the Result for the state that entered it.
/// </summary>
public class StateGameMenuActivateSingleTrack : State
{
	/// <summary>Name of the track to activate.</summary>
	public string Track;

	public StateGameMenuActivateTracks.ActivationResult Result;

	public override void OnEnter()
	{
		base.OnEnter();
		Result = StateGameMenuActivateTracks.ActivationResult.RESULT_NONE;
	}

	protected override void OnLateEnable()
	{
		base.OnLateEnable();
		Result = State.Get<StateGameMenuActivateTracks>().ActivateTrack(Track);
		Close();
	}
}
