
/// <summary>
/// Entry state that switches straight to the main game menu once enabled.
/// </summary>
public class StateGameMenuInit : State
{
  public StateGameMenuInit()
  {
  }

  protected override void OnLateEnable()
  {
    base.OnLateEnable();
    // Called after the base late-enable logic has run.
    GoToState<StateGameMenuMain>();
  }
}
