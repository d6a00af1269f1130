/*
 * Shows the help window and hides the menu's help element while it is open, restoring it on exit.
 */
using UnityEngine;

public class StateMenuHelp : State
{
  public override void Exit()
  {
    FindCommandObject<ModeMenu>().SetHelpVisible( true );
    base.Exit();
  }

  public override void Enter()
  {
    base.Enter();

    LoadWindow( Magic.Gui.Unity.Reader.GuiReader.Read( this, "StateMenuHelp", null ) );

    FindCommandObject<ModeMenu>().SetHelpVisible( false );
  }
}
