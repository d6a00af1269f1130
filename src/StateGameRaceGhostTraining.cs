/// <summary>
/// An empty state type that adds nothing to State.
/// </summary>
public class StateGameRaceGhostTraining : State
{
}
