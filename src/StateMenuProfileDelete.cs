/*
 * Deletes a profile after confirmation. Profile defaults to the current one. After deletion, if
 * the manager's new current profile is not the default one, it is logged in over the network. The
 * profile store is then written and the state finishes. Cancelled records a declined prompt.
 */
using Magic.Game.Common.Profile;

public class StateMenuProfileDelete : StateMenuBar
{
  public XmlProfile Profile;

  public Magic.Gui.Unity.Controls.Button ButtonCancel;
  public Magic.Gui.Unity.Controls.Button ButtonDelete;
  public Magic.Gui.Unity.Controls.Text Text;

  public bool Cancelled;

  public override void HandleNodeResult( ControlNode commandNode )
  {
    base.HandleNodeResult( commandNode );

    if ( commandNode is StateConfirm )
    {
      StateConfirm state_confirm = commandNode as StateConfirm;

      if ( state_confirm.Confirmed )
      {
        DeleteProfile();
      }
      else
      {
        Cancelled = true;
        Finish();
      }
    }
    else if ( commandNode is StateNetworkTransfer )
    {
      FinalizeWithData();
    }
  }

  public override void ClearState()
  {
    // Cleared so that the next entry falls back to the current profile unless a caller sets one.
    Profile = null;
    base.ClearState();
  }

  public override void Enter()
  {
    base.Enter();

    Cancelled = false;

    if ( Profile == null )
    {
      Profile = FindCommandObject<ProfileManager>().CurrentProfile;
    }

    string text = Client.Localizer.Get("StateMenuProfileDelete.Text");
    text = string.Format( text, Profile.Player.Nickname );

    TransitionTo<StateConfirm>().Text.SetText( text );
  }

  protected virtual void DeleteProfile()
  {
    var mgr = FindCommandObject<ProfileManager>();
    mgr.Delete( Profile );
    // From here on, Profile refers to whatever the manager made current after the deletion.
    Profile = mgr.CurrentProfile;

    if( !Profile.IsDefaultProfile )
    {
      FindCommandObject<StateNetworkTransfer>().Login( Profile.Player.Nickname, Profile.Player.Password );
      TransitionTo<StateNetworkTransfer>();
      return;
    }

    FinalizeWithData();
  }

  private void FinalizeWithData()
  {
    FindCommandObject<ProfileManager>().WriteCurrentProfile();
    Finish();
  }
}
