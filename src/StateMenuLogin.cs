using UnityEngine;

using X = Magic.Gui.Unity.Controls;
using Magic.Game.Common.Profile;

/// <summary>
/// Collects nickname and password and hands them to StateLoginProcedure.
/// </summary>
public class StateMenuLogin
  : State
{
  public X.Button ButtonBack;
  public X.Button ButtonNext;
  public bool EditData;
  public bool HadError;
  public X.TextInput TextInputNickname;
  public X.TextInput TextInputPassword;

  [OptionalField(new MagicPlatform[] { MagicPlatform.MOBILE })]
  public X.Button ButtonPassword;

  public override void HandleNodeResult( ControlNode commandNode )
  {
    base.HandleNodeResult( commandNode );

    if ( commandNode is StateLoginProcedure )
    {
      StateLoginProcedure state_login = commandNode as StateLoginProcedure;
      // If the profile is an invalid profile or if we are represented the login Menu to change a nickname
      // the default profile is returned, so it should can show the login menu again
      if( ! state_login.HadError || EditData )
      {
        Finish();
        return;
      }
    }
  }

  public override void Exit()
  {
    FindCommandObject<MenuBarManager>().UnregisterState( this );
    EditData = false;
    base.Exit();
  }

  public override void Enter()
  {
    base.Enter();

    IsModal = true;

    FindCommandObject<MenuBarManager>().RegisterState( this );

    // Stays true until Finish copies the result from the login procedure.
    HadError = true;

    LoadWindow( Magic.Gui.Unity.Reader.GuiReader.Read( this, "StateMenuLogin", null ) );

    ButtonBack.ClickHandler = OnBackClick;
    ButtonNext.ClickHandler = OnNextClick;
    ButtonNext.SetVisible( false );

    if ( ButtonPassword != null )
    {
      string url = Client.Localizer.Get( "ForgottenPwdLink" );
      FindCommandObject<WebViewPluginManager>().EncodeUrlToCountryCode( ref url );
      
      if ( string.IsNullOrEmpty( url ) )
      {
        ButtonPassword.SetVisible( false );
      }
      else
      {
        ButtonPassword.ClickHandler = button => TransitionTo<WebViewPluginManager>().OpenUrl( url );
      }
    }

    XmlProfile controller = FindCommandObject<ProfileManager>().CurrentProfile;
    // fill the Fields with controller and player data in case of the i'll click with Edit Flag
    // this can also happen when the login information are corrupted
    if(!(PreviousState is StateMenuSignup ) && !controller.IsDefaultProfile)
    {
      TextInputNickname.SetText(controller.Player.Nickname);
      TextInputNickname.SetEnabled(false);
    }
  }

  public override void UpdateOrdered()
  {
    base.UpdateOrdered();

    if ( ButtonNext != null )
    {
      // Next is shown only while both inputs have a valid length.
      ButtonNext.SetVisible( TextInputPassword.IsLengthValid() && TextInputNickname.IsLengthValid() );
    }
  }

  public override void Finish()
  {
    HadError = FindCommandObject<StateLoginProcedure>().HadError;
    base.Finish();
  }

  private void OnBackClick( X.Button button )
  {
    if ( PreviousState is StateMenuSignup )
    {
      ReplaceState<StateMenuSignup>();
    }
    else
    {
      Finish();
    }
  }

  private void OnNextClick( X.Button button )
  {
    FindCommandObject<StateLoginProcedure>().Nickname = TextInputNickname.GetText();
    // Only the encoded password is handed on to the login procedure.
    FindCommandObject<StateLoginProcedure>().EncodedPassword = Client.Logger.EncodePassword( TextInputPassword.GetText() );
    FindCommandObject<StateLoginProcedure>().EditData = EditData;

    TransitionTo<StateLoginProcedure>();
  }
}
