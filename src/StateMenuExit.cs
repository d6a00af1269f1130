/// <summary>
/// Asks for confirmation on entry and quits the application if the user confirms; a declined prompt
/// only finishes this state.
/// </summary>
public class StateMenuExit
  : State
{
  public override void Enter()
  {
    base.Enter();

    AddState<StateConfirm>().Text.SetText( Client.Localizer.Get("StateMenuExit.Text") );
  }

  public override void HandleNodeResult( ControlNode commandNode )
  {
    base.HandleNodeResult( commandNode );

    if ( commandNode is StateConfirm )
    {
      StateConfirm state_confirm = commandNode as StateConfirm;

      if ( state_confirm.Confirmed )
      {
        Client.Logger.Quit();
      }
      else
      {
        Finish();
      }
    }
  }
}
