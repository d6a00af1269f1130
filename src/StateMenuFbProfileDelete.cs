/*
 * Before a profile is deleted, a Facebook-linked profile, meaning network type 2 with a non-empty
 * SocialId, turns the social login back on. In Facebook editions with an initialized plugin it
 * also calls "logout". The base deletion always runs afterwards.
 */
using BuildConfiguration;
using Magic.Game.Common.Profile;
using UnityEngine;

public class StateMenuFbProfileDelete : StateMenuProfileDelete
{
    protected override void DeleteProfile()
    {
        if( !string.IsNullOrEmpty( Profile.Player.SocialId ) && Profile.Player.SocialNetworkType == 2 )
        {
            // Writes the user config value, so the next StateFb entry offers login again.
            State.ar<StateFb>().ShowSocialLogin = true;

            if( State.ar<GameArgumentsBase>().Edition.Facebook
                && State.ar<FbPluginManager>().Initialized )
            {
                aK<FbPluginManager>().Call( "logout" );
            }
        }

        base.DeleteProfile();
    }
}
