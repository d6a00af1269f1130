using UnityEngine;

/// <summary>
/// Ensures there is an online profile: signup for the default profile, terms for a pending terms
/// update, otherwise finishes at once as valid.
/// </summary>
public class StateMenuOnline
  : State
{
  public bool HasValidOnlineProfile;
  public bool SignupHadError;
  public bool WasRegister;
  public bool SignupCancelled;

  public override void HandleNodeResult( ControlNode commandNode )
  {
    base.HandleNodeResult(commandNode);
    // A step that hands over to the next one (signup to login or terms, terms to register) is no result yet.
    if ( commandNode is State && (commandNode as State).IsBeingReplaced )
    {
      return;
    }
    // Results are only taken over from signup, login or register; any other child still finishes
    // this state with the values set on entry.
    if ( HandleKindOfState( commandNode ) )
    {
      HasValidOnlineProfile = !FindCommandObject<ProfileManager>().CurrentProfile.IsDefaultProfile;
      SignupHadError = HandleSignUpError(commandNode);
      SignupCancelled = commandNode is StateMenuSignup && (commandNode as StateMenuSignup).Cancelled;
      WasRegister = commandNode is StateMenuRegister;
    }
    Finish();
  }

  bool HandleSignUpError( ControlNode commandNode )
  {
    StateMenuLogin state_login = commandNode as StateMenuLogin;
    if (state_login != null)
    {
      return state_login.HadError;
    }
    StateMenuRegister state_register = commandNode as StateMenuRegister;
    if (state_register != null)
    {
      return state_register.HadError;
    }
    // Unknown state types count as an error.
    return true;
  }

  public override void Enter()
  {
    base.Enter();

    HasValidOnlineProfile = false;
    SignupCancelled = false;
    WasRegister = false;
    SignupHadError = false;

    // make sure there is an active profile
    var profile = FindCommandObject<ProfileManager>().CurrentProfile;

    if ( profile.IsDefaultProfile )
    {
      TransitionTo<StateMenuSignup>();
    }
    else if ( profile.Player.ShowAgb )
    {
      //send arguments to the agb controller at navigating to the agb screen (in case when the profile version is older)
      FindCommandObject<StateMenuAgb>().AgbChanged = true;

      TransitionTo<StateMenuAgb>();
    }
    else
    {
      HasValidOnlineProfile = true;
      Finish();
    }
  }
  bool HandleKindOfState( ControlNode commandNode )
  {
    return commandNode is StateMenuSignup || commandNode is StateMenuLogin || commandNode is StateMenuRegister ;
  }
}
