/*
 * Links the current profile to a Facebook account. OnEnter leaves through b() when Facebook is
 * disabled or the profile already has a SocialId. Otherwise it sets a confirm text for non-game
 * editions and runs the StateFb flow. When the session is ready, it queues a
 * FacebookConnectRequest on StateNetworkTransfer. On the transfer's reply, a successful request
 * stores the Facebook id and name on the profile and shows success; anything else fails.
 */
using System;

using Client;
using BuildConfiguration;
using Game2;
using Magic.Game.Common.Profile;
using UnityEngine;
using Logger = Client.Logger;

public class StateMenuFbConnect : StateFb
{
    /// <summary>
    /// Filled by OnUserInfoReceived before the base call, because the base call can reach
    /// OnSessionReady, which reads them.
    /// </summary>
    private string mFbid;
    private string mFbname;

    protected override void OnSessionReady()
    {
        //Connect always, even if FB session and profile seems to have a valid connection
        Logger.A( LogCat.FACEBOOK, "Fb connect getUserInfo success" );
        // The user name, UTF-8 Base64-encoded, is the second argument of the request.
        string base64token = Convert.ToBase64String( System.Text.Encoding.UTF8.GetBytes( mFbname ) );
        FacebookConnectRequest connectToS = new FacebookConnectRequest( mFbid, base64token );
        State.ar<StateNetworkTransfer>().AddCommand( connectToS );
        aK<StateNetworkTransfer>();
    }

    protected override string GetMessageText()
    {
        return Localizer.C( "StateMenuFbConnect.Connect" );
    }

    public override void HandleNodeMessage( ControlNode aCallingNode )
    {
        base.HandleNodeMessage( aCallingNode );

        StateNetworkTransfer networkTransfer = aCallingNode as StateNetworkTransfer;

        if( networkTransfer != null )
        {
            // Failure covers a transfer error, a missing request, or a2cs.e() returning true.
            bool transfer_failed = false;

            //Handle connection as success only if "ConnectToSocialNetwork" transfer succedeed
            if( !networkTransfer.HadError )
            {
                FacebookConnectRequest a2cs = networkTransfer.FindCommand<FacebookConnectRequest>();

                if( a2cs != null && a2cs.e() == false )
                {
                    //store social id in current profile
                    XmlProfile profile = State.ar<ProfileManager>().CurrentProfile;
                    // Network type 2 is the value StateMenuFbProfileDelete checks for.
                    profile.Player.SocialNetworkType = 2; //facebook
                    // The id stored on the profile comes from the request's GetFacebookId, not
                    // from mFbid.
                    profile.Player.SocialId = a2cs.GetFacebookId();
                    profile.Player.SocialName = mFbname;
                    State.ar<ProfileManager>().aM();
                    string message = Localizer.C( "Facebook.Success" );
                    message = message.Replace( "%name%", mFbname );
                    // "%name%" in the success text becomes the Facebook user name.
                    ShowMessage( Phase.Succeeded, message, OnSucceeded );
                }
                else
                {
                    transfer_failed = true;
                }
            }
            else
            {
                transfer_failed = true;
            }

            if( transfer_failed )
            {
                OnFailure();
            }
        }
    }

    public override void OnEnter()
    {
        XmlAppEdition edition = State.ar<GameArgumentsBase>().Edition;

        if( !edition.IsFacebookEnabled() )
        {
            //FB not enabled
            b();
            return;
        }

        if( !string.IsNullOrEmpty( State.ar<ProfileManager>().CurrentProfile.Player.SocialId ) )
        {
            //already connected
            b();
            return;
        }

        // FB Game always automatically connects to FB the user is already logged in with
        ConfirmMessage = edition.FacebookGame ? null : Localizer.C( "StateMenuFbConnect.Confirm" );

        base.OnEnter();
    }

    protected override void ShowFacebookError()
    {
        // Clears the profile's social link, with network type -1, before showing the error.
        XmlProfile profile = State.ar<ProfileManager>().CurrentProfile;
        profile.Player.SocialId = string.Empty;
        profile.Player.SocialName = string.Empty;
        profile.Player.SocialNetworkType = -1;

        base.ShowFacebookError();
    }

    protected override void OnUserInfoReceived( FbSession.FacebookUser FbUser )
    {
        mFbname = FbUser.UserName;
        mFbid = FbUser.UserId;

        base.OnUserInfoReceived( FbUser );
    }
}
