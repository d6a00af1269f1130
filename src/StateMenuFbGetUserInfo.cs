/*
 * Runs the StateFb flow without its own UI changes, copies the received user into the public
 * UserInfo once the session is ready, then calls b().
 */
using BuildConfiguration;
using Magic.Game.Common.Profile;
using UnityEngine;

public class StateMenuFbGetUserInfo : StateFb
{
    public FbSession.FacebookUser UserInfo;

    protected override void OnSessionReady()
    {
        UserInfo = userInfo;
        b();
    }
}
