/*
 * Posts to Facebook once StateFb reports the session ready. With ScreenShot set, it hands the
 * screenshot to FbPluginManager and sends "postScreenShot" with a message JSON. Otherwise it gets
 * a link and then a picture URL through StateRetreiveUrl, chained by FBPostGotLinkCallback and
 * FBPostGotPicUrlCallback, and then sends "post". A "post" or "postScreenShot" reply leads to
 * OnSucceeded, which also posts a PostPayload.
 */
using System;

using Client;
using BuildConfiguration;
using Magic.Game.Common.Profile;
using UnityEngine;
using Logger = Client.Logger;

public class StateFbPost : StateFb
{
    /// <summary>
    /// "%name%" in this text is replaced with the Facebook user name.
    /// </summary>
    public string PostMessage;
    public string Story = string.Empty;

    public FbPluginManager.Gd ScreenShot;

    protected override void OnSessionReady()
    {
        base.OnSessionReady();

        if( ScreenShot != null )
        {
            string fbFootprint = "\"message\":\"{0}\"";

            // Example: PostMessage "%name% won" for user "Ann" produces {"message":"Ann won"}.
            fbFootprint = string.Format( fbFootprint, PostMessage.Replace( "%name%", userInfo.UserName ) );
            Logger.A( LogCat.FACEBOOK, "calling post screenshot" );
            State.ar<FbPluginManager>().ScreenShotData = ScreenShot;

            aK<FbPluginManager>().Call( "postScreenShot", "{" + fbFootprint + "}" );
        }
        else
        {
            Logger.A( LogCat.FACEBOOK, "start with action" );

            // Without a held link, the two-step URL fetch runs first. ResetState clears the link,
            // so each run fetches it again.
            if( string.IsNullOrEmpty( mPostLink ) )
            {
                string postLink = Localizer.C( "FacebookPost.Link" );
                // postLink is passed by ref to WebViewPluginManager.A and may be changed before it
                // is used as the URL.
                State.ar<WebViewPluginManager>().A( ref postLink );

                State.ar<StateRetreiveUrl>().Url = postLink;
                State.ar<StateRetreiveUrl>().UrlReceivedCallback = FBPostGotLinkCallback;
                aK<StateRetreiveUrl>();
            }
            else
            {
                fbPost();
            }
        }
    }

    protected override string GetMessageText()
    {
        return Localizer.C( "StateFbPost.Message" );
    }

    private string mPostLink = string.Empty;
    private string mPostPic = string.Empty;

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
                case "post":
                    OnSucceeded();
                    break;
                case "postScreenShot":
                    OnSucceeded();
                    break;
            }
        }
    }

    public override void ResetState()
    {
        // Clears the per-post fields so the next entry starts with a fresh screenshot, story, link
        // and picture.
        ScreenShot = null;
        Story = string.Empty;
        mPostLink = string.Empty;
        mPostPic = string.Empty;
        base.ResetState();
    }

    public override void AllowClose( ref bool aGoingBack )
    {
        // overriden to disable the back button on this view
        aGoingBack = true;
    }

    protected override void OnSucceeded()
    {
        base.OnSucceeded();
        // hasScreenShot tells listeners which kind of post was made, and story carries Story.
        ControlNode.A( new PostPayload() { hasScreenShot = ScreenShot != null, story = Story }, true );
    }

    private void fbPost()
    {
        Logger.A( LogCat.FACEBOOK, "posting" );
        // The fbid is the profile's SocialId and the message is left empty. The description
        // carries PostMessage with the user name filled in, and the link and picture come from the
        // URL fetch.
        string fbFootprint =
            "\"fbid\":\"{0}\", \"message\":\"{1}\", \"name\":\"{2}\", \"link\":\"{3}\", " +
            "\"caption\":\"{4}\", \"description\":\"{5}\", \"picture\":\"{6}\"";

        fbFootprint = string.Format( fbFootprint,
                                     State.ar<ProfileManager>().CurrentProfile.Player.SocialId,
                                     string.Empty,
                                     Localizer.C( "FacebookPost.Name" ),
                                     mPostLink,
                                     Localizer.C( "FacebookPost.Caption" ),
                                     PostMessage.Replace( "%name%", userInfo.UserName ),
                                     mPostPic );

        Logger.A( LogCat.PLUGINS, "calling post" );
        aK<FbPluginManager>().Call( "post", "{" + fbFootprint + "}" );
    }

    private void FBPostGotLinkCallback( string postLink )
    {
        Logger.A( LogCat.FACEBOOK, "got fbpostlink: " + postLink );
        // Second step of the chain: with the link stored, the picture URL is requested next.
        mPostLink = postLink;

        State.ar<StateRetreiveUrl>().Url = Localizer.C( "FacebookPost.Pic" );
        State.ar<StateRetreiveUrl>().UrlReceivedCallback = FBPostGotPicUrlCallback;
        aK<StateRetreiveUrl>();
    }

    private void FBPostGotPicUrlCallback( string postPicUrl )
    {
        Logger.A( LogCat.FACEBOOK, "got fb pic url: " + postPicUrl );
        // Last step: both URLs are held, so the post is sent.
        mPostPic = postPicUrl;

        fbPost();
    }

    public class PostPayload
    {
        public string story;
        public bool hasScreenShot;
    }
}
