/*
 * Once the StateFb session is ready, sends "inviteFriends" with a localized message and title as
 * JSON. An "inviteFriends" reply counts as success; errors and cancels come through the base
 * handler.
 */
using Client;
using BuildConfiguration;
using Magic.Game.Common.Profile;
using UnityEngine;
using Logger = Client.Logger;

public class StateMenuFbInvite : StateFb
{
    protected override void OnSessionReady()
    {
        // Builds {"message":"...", "title":"..."} from the two localized texts.
        string fbFootprint =
            "\"message\":\"{0}\", " +
            "\"title\":\"{1}\"";

        fbFootprint = string.Format( fbFootprint,
                                     Localizer.C( "FacebookInvite.Message" ),
                                     Localizer.C( "FacebookInvite.Title" ) );

        Logger.A( LogCat.FACEBOOK, "calling invite friends" );
        aK<FbPluginManager>().Call( "inviteFriends", "{" + fbFootprint + "}" );
    }

    protected override string GetMessageText()
    {
        return Localizer.C( "StateMenuFbInvite.Message" );
    }

    public override void HandleNodeMessage( ControlNode aCallingNode )
    {
        base.HandleNodeMessage( aCallingNode );

        FbPluginManager fbManager =
                    aCallingNode as FbPluginManager;

        if( fbManager != null && fbManager.HasReturnParams() )
        {
            string function = fbManager.ReturnParams[0];

            switch( function )
            {
                // Replies for other function names are left to the base handler.
                case "inviteFriends": {
                    Logger.A( LogCat.FACEBOOK, "Fb inviteFriends okay" );
                    OnSucceeded();
                    break;
                }
            }
        }
    }
}
