/*
 * Shows a modal quick-help window, registered with the menu bar while it is open, and OK finishes
 * it. Its text is looked up by the text control's name joined with the parent state's type name.
 */
using UnityEngine;

public class StateMenuQuickHelp
  : State
{
  public Magic.Gui.Unity.Controls.Button ButtonOk;
  public Magic.Gui.Unity.Controls.Text Text;

  public override void Exit()
  {
    FindCommandObject<MenuBarManager>().UnregisterState( this );
    base.Exit();
  }

  public override void Enter()
  {
    IsModal = true;

    FindCommandObject<MenuBarManager>().RegisterState( this );

    LoadWindow(Magic.Gui.Unity.Reader.GuiReader.Read(this, "StateMenuQuickHelp", null));
    
    ButtonOk.ClickHandler = OnClickCancel;
    Text.SetText( Client.Localizer.Get( Text.GetName() + "." + Parent.GetType().Name ) );
  }

  private void OnClickCancel( Magic.Gui.Unity.Controls.Button button )
  {
    Finish();
  }
}
