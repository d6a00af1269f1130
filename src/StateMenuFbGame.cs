/*
 * In Facebook game editions, finds or creates the player profile for the logged-in Facebook user.
 * On entry it runs a silent StateMenuFbGetUserInfo if the plugin is initialized, and otherwise
 * waits for an FbPluginManager.Gc notification. The returned user is stored in FbSession. A
 * non-default profile with the same SocialId is kept, and ProfileManager.j returning true also
 * ends the flow. Otherwise StateGetPlayersByFbId looks up nicks: a found nick leads to
 * StateMenuLoginFb, and none leads to a message and StateMenuRegisterFb. After login the profile
 * gets the Facebook id and name, and a ProfileChangedEvent is posted.
 */
using System;

using Client;
using BuildConfiguration;
using Magic.Game.Common.Profile;
using UnityEngine;
using Logger = Client.Logger;

public class StateMenuFbGame : State
{
    public override void HandleNodeMessage( ControlNode aCallingNode )
    {
        base.HandleNodeMessage( aCallingNode );

        // find open profile by fb id
        if( aCallingNode is StateGetPlayersByFbId )
        {
            StateGetPlayersByFbId fbIdLookup = aCallingNode as StateGetPlayersByFbId;

            // When several nicks are found, the first one is used.
            if( fbIdLookup.Nicks != null && fbIdLookup.Nicks.Count > 0 )
            {
                //log in with nickname found
                string nick = fbIdLookup.Nicks[0];
                Logger.A( LogCat.FACEBOOK, "nick found, logging in" );
                State.ar<StateMenuLoginFb>().Nick = nick;
                aK<StateMenuLoginFb>();
            }
            else
            {
                //profile not found, register new one
                Logger.A( LogCat.FACEBOOK, "no nicknames found, registering" );

                // mm is fetched before aK<StateMultiMessage>() and configured afterwards, then
                // StateMenuRegisterFb follows.
                StateMultiMessage mm = State.ar<StateMultiMessage>();
                aK<StateMultiMessage>();
                mm.Type = StateMultiMessage.MessageType.Retry;
                mm.A( StateMultiMessage.MessageCategory.Info );
                mm.A( StateMultiMessage.Ic.Continue );
                mm.J( Localizer.C( "StateMenuFbGame.Registration" ) );
                aK<StateMenuRegisterFb>();
            }

            return;
        }

        if( aCallingNode is StateMenuLoginFb )
        {
            //set social id on profile

            XmlProfile profile = State.ar<ProfileManager>().CurrentProfile;
            profile.Player.SocialNetworkType = 2; //facebook
            // FbSession.UserInfo was set earlier in this flow, from the StateMenuFbGetUserInfo
            // result.
            profile.Player.SocialId = State.ar<FbSession>().UserInfo.UserId;
            profile.Player.SocialName = State.ar<FbSession>().UserInfo.UserName;
            State.ar<ProfileManager>().aM();
            ControlNode.PostNotification( new ProfileManager.ProfileChangedEvent { HasValidProfile = true, FacebookImportSuccess = true }, true );

            b();
        }
        else if( aCallingNode is StateMenuFbGetUserInfo )
        {
            StateMenuFbGetUserInfo getUserInfoState =
                               aCallingNode as StateMenuFbGetUserInfo;

            // A null UserInfo means the silent lookup produced no user, and the flow ends with
            // b().
            if( getUserInfoState.UserInfo != null )
            {
                State.ar<FbSession>().UserInfo = getUserInfoState.UserInfo;

                // A default profile skips both local checks and goes straight to the server
                // lookup.
                bool isDefault = State.ar<ProfileManager>().CurrentProfile.IsDefaultProfile;

                if( !isDefault )
                {
                    //if we already have a profile check if it has the current facebook id

                    if( State.ar<ProfileManager>().CurrentProfile.Player.SocialId == getUserInfoState.UserInfo.UserId )
                    {
                        Logger.A( LogCat.FACEBOOK,
                              "logged in with existing profile: " + getUserInfoState.UserInfo.UserId
                              + " name: " + getUserInfoState.UserInfo.UserName );
                        b();
                        return;
                    }

                    // When ProfileManager.j returns true for this Facebook id, the flow ends here
                    // without a server lookup.
                    if( State.ar<ProfileManager>().j( getUserInfoState.UserInfo.UserId ) )
                    {
                        Logger.A( LogCat.FACEBOOK, "profile found, switched to profile with social id: "
                              + getUserInfoState.UserInfo.UserId
                              + " name: " + getUserInfoState.UserInfo.UserName );
                        b();
                        return;
                    }
                }
                // else search the servers for a profile with this facebook id

                State.ar<StateGetPlayersByFbId>().Fbid = getUserInfoState.UserInfo.UserId;
                aK<StateGetPlayersByFbId>();
            }
            else
            {
                b();
            }
        }
        else if( aCallingNode is StateMenuRegisterFb )
        {
            //back to login menu with the new profile
            b();
        }
    }

    public override void OnEnter()
    {
        base.OnEnter();

        XmlAppEdition edition = State.ar<GameArgumentsBase>().Edition;

        // Non-game editions and an already known Facebook user leave at once. With the plugin not
        // yet initialized, the state stays and waits for the Gc notification handled below.
        if( !edition.FacebookGame )
        {
            b();
            return;
        }

        if( State.ar<FbSession>().UserInfo != null )
        {
            b();
            return;
        }

        if( State.ar<FbPluginManager>().Initialized )
        {
            fbState();
            return;
        }
    }

    private void fbState()
    {
        Logger.A( LogCat.FACEBOOK, "GET USERINFO" );

        // Silent and with no confirm text, so the lookup shows no messages and OnSessionReady runs
        // without any user prompt.
        State.ar<StateMenuFbGetUserInfo>().ConfirmMessage = null;
        State.ar<StateMenuFbGetUserInfo>().IsSilent = true;

        aK<StateMenuFbGetUserInfo>();
    }

    public override void HandleNodeMessage( object aCallee, ref bool aIsConsumed )
    {
        base.HandleNodeMessage( aCallee, ref aIsConsumed );

        // The Gc notification starts the lookup that OnEnter could not start before the plugin was
        // initialized.
        if( aCallee is FbPluginManager.Gc )
        {
            fbState();
        }
    }
}
