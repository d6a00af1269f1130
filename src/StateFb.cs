/*
 * Base state for Facebook flows that runs a login, then user info, then an outcome. OnEnter either
 * shows ConfirmMessage or goes straight to fbState, which shows a loading message and asks
 * FbPluginManager for "login" or "getUserInfo". HandleNodeMessage handles plugin replies: login
 * leads to getUserInfo, and user info leads to OnUserInfoReceived and then OnSessionReady. It
 * routes StateMultiMessage replies by currentPhase, which ShowMessage records. Subclasses override
 * OnSessionReady, GetMessageText and the outcome hooks. In silent mode ShowMessage runs its action
 * at once instead of showing anything.
 */
using System;

using Client;
using BuildConfiguration;
using Magic.Game.Common.Profile;
using UnityEngine;
using Logger = Client.Logger;

public class StateFb : State
{
    /// <summary>
    /// When non-empty, it is shown in the Confirm phase on entry. ResetState clears it.
    /// </summary>
    public string ConfirmMessage;
    /// <summary>
    /// In silent mode the state is not modal, does not register with the menu bar and shows no
    /// messages.
    /// </summary>
    public bool IsSilent;

    protected XmlAppEdition edition;
    protected enum Phase
    {
        Confirm,
        Loading,
        Failed,
        Succeeded,
        Retry
    }
    /// <summary>
    /// Set by ShowMessage and the outcome hooks. It decides how a StateMultiMessage reply is
    /// handled and what WasSuccess reports.
    /// </summary>
    protected Phase currentPhase;
    /// <summary>
    /// Reset to null on each OnEnter and set when user info arrives.
    /// </summary>
    protected FbSession.FacebookUser userInfo;
    public FbSession.FacebookUser FbGameUserInfo;

    public bool WasSuccess
    {
        get
        {
            return currentPhase == Phase.Succeeded;
        }
    }

    public FbSession.FacebookUser FbUserInfo
    {
        get
        {
            return userInfo;
        }
    }

    public override void HandleNodeMessage( ControlNode aCallingNode )
    {
        base.HandleNodeMessage( aCallingNode );

        FbPluginManager fbManager = aCallingNode as FbPluginManager;

        if( fbManager != null && fbManager.HasReturnParams() )
        {
            fbManager.PrintParams();
            // ReturnParams[0] names the plugin function that replied, and the following entries
            // are its results.
            String function = fbManager.ReturnParams[0];

            switch( function )
            {
                case "logout": {
                    OnLoggedOut();
                    break;
                }
                case "login": {
                    RequestUserInfo();
                    break;
                }
                case "getUserInfo": {

                    // A getUserInfo reply carries the user id, name and access token at indices 1
                    // to 3.
                    FbSession.FacebookUser result = new FbSession.FacebookUser();
                    result.UserId = fbManager.ReturnParams[1];
                    result.UserName = fbManager.ReturnParams[2];
                    result.AccessToken = fbManager.ReturnParams[3];

                    OnUserInfoReceived( result );
                    break;
                }
                case "general": {
                    // Both "error" and "facebook-error" lead to the error message. Any other value
                    // besides "cancel" is ignored.
                    if( fbManager.ReturnParams[1] == "error" || fbManager.ReturnParams[1] == "facebook-error" )
                    {
                        Logger.A( LogCat.FACEBOOK, "Fb error" );
                        ShowFacebookError();
                        break;
                    }

                    if( fbManager.ReturnParams[1] == "cancel" )
                    {
                        Logger.A( LogCat.FACEBOOK, "Fb cancel" );
                        OnCancelled();
                        break;
                    }
                    break;
                }
            }
        }
        else if( aCallingNode is StateMultiMessage )
        {
            StateMultiMessage mm = aCallingNode as StateMultiMessage;

            // The phase recorded by the last ShowMessage tells which message the user just
            // answered.
            switch( currentPhase )
            {
                case Phase.Confirm: {
                    //app choice between connect button or action button
                    if( mm.Confirmed )
                    {
                        OnProceed();
                    }
                    else
                    {
                        OnFailure();
                    }
                    break;
                }
                case Phase.Failed: {
                    OnFailure();
                    break;
                }
                case Phase.Retry: {
                    // On retry, aM is called on UserConfigManager, the loading message is shown
                    // and "login" is called again.
                    if( !mm.Retry )
                    {
                        OnFailure();
                    }
                    else
                    {
                        State.ar<UserConfigManager>().aM();
                        ShowMessage( Phase.Loading, GetMessageText(), (System.Action)null );
                        aK<FbPluginManager>().Call( "login" );
                    }
                    break;
                }
                case Phase.Succeeded: {
                    OnSucceeded();
                    break;
                }
                // A loading message that is closed counts as a failure.
                case Phase.Loading: {
                    OnFailure();
                    break;
                }
            }
        }
    }

    public bool ShowSocialLogin
    {
        get
        {
            // Facebook game editions always read false. The setter writes the config value
            // whatever the edition.
            return State.ar<GameArgumentsBase>().Edition.FacebookGame ? false : State.ar<UserConfigManager>().Config.ShowSocialLogin;
        }
        set
        {
            State.ar<UserConfigManager>().Config.ShowSocialLogin = value;
        }
    }

    /// <summary>
    /// Unregisters from the menu bar and restores the default IsSilent and ConfirmMessage. Callers
    /// must set those fields before each entry.
    /// </summary>
    public override void ResetState()
    {
        State.ar<MenuBarManager>().UnregisterState( this );

        IsSilent = false;
        ConfirmMessage = null;
        base.ResetState();
    }

    public override void OnEnter()
    {
        base.OnEnter();
        edition = State.ar<GameArgumentsBase>().Edition;

        userInfo = null;

        // Set before any message is shown.
        IsModal = !IsSilent;

        if( !IsSilent )
        {
            State.ar<MenuBarManager>().RegisterState( this );
        }

        if( !String.IsNullOrEmpty( ConfirmMessage ) )
        {
            // OnProceed is run directly only in silent mode. Otherwise the answer to the Confirm
            // message arrives through HandleNodeMessage.
            ShowMessage( Phase.Confirm, ConfirmMessage, OnProceed );
        }
        else
        {
            fbState();
        }
    }

    protected virtual void OnSessionReady()
    {
    }


    protected virtual void OnProceed()
    {
        fbState();
    }

    protected virtual void OnFailure()
    {
        // Records Failed so WasSuccess is false, then calls b().
        currentPhase = Phase.Failed;
        b();
    }

    protected virtual string GetMessageText()
    {
        return string.Empty;
    }

    protected virtual void OnCancelled()
    {
        // By default a cancel is treated like a failure.
        OnFailure();
    }

    protected virtual void ShowFacebookError()
    {
        string message = Localizer.C( "Facebook.Error" );
        ShowMessage( Phase.Failed, message, OnFailure );
    }

    /// <summary>
    /// Stores the user. Facebook game editions always continue. Other editions continue when the
    /// profile has no SocialId or the same id. A different id shows a Retry message naming the
    /// stored social name. Example: profile SocialId "1" and session user "2" lead to Retry.
    /// </summary>
    protected virtual void OnUserInfoReceived( FbSession.FacebookUser FbUser )
    {
        userInfo = FbUser;

        //get current network id
        string currentFbId = State.ar<ProfileManager>().CurrentProfile.Player.SocialId;
        string currentFbName = State.ar<ProfileManager>().CurrentProfile.Player.SocialName;

        if( State.ar<GameArgumentsBase>().Edition.FacebookGame )
        {
            OnSessionReady();
        }
        else
        {
            //Continue if the current Facebook Id is the same to Facebook Session Id or if profile has no social id
            if( !string.IsNullOrEmpty( currentFbId ) && !currentFbId.Equals( FbUser.UserId ) )
            {
                string retryConnect = Localizer.C( "Facebook.Retry" );
                retryConnect = retryConnect.Replace( "%name%", currentFbName );
                // In silent mode this action runs immediately, so a silent mismatch fails instead
                // of offering a retry.
                ShowMessage( Phase.Retry, retryConnect, () =>
                {
                    OnFailure();
                } );
                return;
            }
            OnSessionReady();
        }
    }

    protected virtual void OnLoggedOut()
    {
        // After a logout the social login is offered again.
        ShowSocialLogin = true;
        State.ar<UserConfigManager>().aM();
    }

    protected virtual void RequestUserInfo()
    {
        // Once logged in, the social login is hidden and the user info is requested.
        ShowSocialLogin = false;
        State.ar<UserConfigManager>().aM();
        Logger.A( LogCat.FACEBOOK, "calling getUserInfo" );
        aK<FbPluginManager>().Call( "getUserInfo" );
    }

    protected virtual void ShowMessage( Phase aState, string message, System.Action aSuccess )
    {
        // The phase is recorded even in silent mode, so later replies and WasSuccess see it.
        // Outside silent mode aSuccess is not used.
        currentPhase = aState;

        if( IsSilent )
        {
            if( aSuccess != null )
            {
                aSuccess();
            }

            return;
        }

        StateMultiMessage mm = State.ar<StateMultiMessage>();

        if( !mm.au() )
        {
            aK<StateMultiMessage>();
        }

        // The view type is set from currentPhase before the text is passed to mm.J.
        initMultiMessageView();

        mm.J( message );
    }

    protected void CloseMessage()
    {
        StateMultiMessage mm = State.ar<StateMultiMessage>();

        if( mm.au() )
        {
            e( mm );
        }
    }

    private void initMultiMessageView()
    {
        StateMultiMessage mm = State.ar<StateMultiMessage>();

        // Confirm and Loading both use Info. Retry also sets the RetryLogin id and the Negative
        // and DontSaveConfig categories.
        switch( currentPhase )
        {
            case Phase.Confirm: {
                mm.Type = StateMultiMessage.MessageType.Info;
                break;
            }
            case Phase.Retry: {
                mm.Type = StateMultiMessage.MessageType.Retry;
                mm.A( StateMultiMessage.MessageId.RetryLogin );
                mm.A( StateMultiMessage.MessageCategory.Negative | StateMultiMessage.MessageCategory.DontSaveConfig );
                break;
            }
            case Phase.Loading: {
                mm.Type = StateMultiMessage.MessageType.Info;
                break;
            }
            case Phase.Failed: {
                mm.Type = StateMultiMessage.MessageType.Error;
                break;
            }
            case Phase.Succeeded: {
                mm.Type = StateMultiMessage.MessageType.Success;
                break;
            }
        }
    }

    protected virtual void OnSucceeded()
    {
        currentPhase = Phase.Succeeded;
        b();
    }

    private void fbState()
    {
        // The loading message comes first. When already logged in, or when the social login is
        // hidden, getUserInfo is called. Only a logged-out session with ShowSocialLogin set calls
        // "login".
        ShowMessage( Phase.Loading, GetMessageText(), (System.Action)null );

        if( FB.IsLoggedIn )
        {
            Logger.A( LogCat.FACEBOOK, "calling getUserInfo" );
            aK<FbPluginManager>().Call( "getUserInfo" );
        }
        else if( ShowSocialLogin )
        {
            Logger.A( LogCat.FACEBOOK, "calling login because of ShowSocialLogin" );
            aK<FbPluginManager>().Call( "login" );
        }
        else
        {
            Logger.A( LogCat.FACEBOOK, "calling getUserInfo" );
            aK<FbPluginManager>().Call( "getUserInfo" );
        }
    }
}
