using UnityEngine;
using System.Collections.Generic;

using Magic.Game.Common.User;

using Constants = Magic.Game.Common.Constants;

/// <summary>
/// Registers the device for push messages, then polls the plugin each frame for its reply. The
/// token is sent to the server only when it or its validity has changed.
/// </summary>
public class StateInitPushMessage : State
{
    #region Plugin data

    private PushMessagePluginManager pushPlugin;

    #endregion

    /// <summary>
    /// used for switch-case as replacement for string-EqualityComparer
    /// </summary>
    private static Dictionary<string, int> responseIds;

    #region State methods

    public override void OnTransferCompleted(ControlNode node)
    {
        base.OnTransferCompleted(node);
        // The transfer state added by TokenSuccessReceived closes this state once it has its answer.
        var stateMultiMessage = node as StateNetworkTransferShop;
        if (stateMultiMessage != null)
        {
            b();
        }
    }

    public override void OnEnter()
    {
        base.OnEnter();

        //initialize
        XmlGameSettings xmlGameSettings = (XmlGameSettings)ar<GameArgumentsBase>().GameSettings;

        pushPlugin = ar<PushMessagePluginManager>();
        pushPlugin.RegisterDevice(xmlGameSettings.PushMessageId);
    }

    public override void UpdateOrdered()
    {
        base.UpdateOrdered();


        //register / unregister plugin responses
        if (pushPlugin != null)
        {
            // ReturnParams[0] names the reply kind and [1] holds its payload. The parameters are
            // cleared after each handled reply, so each reply is processed only once.
            if (pushPlugin.aR())
            {
                string returnParams0 = pushPlugin.ReturnParams[0];
                if (returnParams0 != null)
                {
                    //use dictionary instead of String-ComparisonSeach
                    if (responseIds == null)
                    {
                        responseIds = new Dictionary<string, int>(3)
                        {
                            {"register", 0},
                            {"unregister", 1},
                            {"general", 2}
                        };
                    }

                    // Unknown reply kinds fall through and are only cleared.
                    int outInt = -1;

                    if (responseIds.TryGetValue(returnParams0, out outInt))
                    {
                        switch (outInt)
                        {
                            case 0:
                                string deviceToken = pushPlugin.ReturnParams[1];
                                TokenSuccessReceived(deviceToken, true);
                                break;
                            case 1:
                                string errorToken = pushPlugin.ReturnParams[1];
                                TokenSuccessReceived(errorToken, false);
                                break;
                            case 2:

                                string errorMessage = pushPlugin.ReturnParams[1];

                                // Only the literal "error" ends the state. Other general replies
                                // are ignored and the state keeps waiting.
                                if (errorMessage == "error")
                                {
                                    b();
                                }

                                break;
                        }
                    }
                }

                //reset
                pushPlugin.ReturnParams = null;
            }
        }
    }

    #endregion

    /// <summary>
    /// Either save sent pushMessage-token and send to server or go to next state
    /// </summary>
    /// <param Name="token"></param>
    private void TokenSuccessReceived(string token, bool tokenValid)
    {
        // An unregister reply stores its token with tokenValid false. A change in either value
        // triggers the update.
        XmlUserConfig userSave = ar<UserConfigManager>().Config;
        //If deviceToken corresponds to the saved token and we don't need to update the info on the server
        bool needUpdateTokenValid = !(userSave.PushMessageToken.Equals(token) && userSave.PushMessageTokenValid == tokenValid);

        //always redo if we are in editor, this way the register-state can be called as often as we need to with different parameters
        if (Application.isEditor)
        {
            needUpdateTokenValid = true;
        }

        if (needUpdateTokenValid)
        {
            Client.Logger.A(LogCat.PLUGINS, "StateInitPushMessage: token or tokenValid changed, updating token on server");

            userSave.PushMessageToken = token;
            userSave.PushMessageTokenValid = tokenValid;

            // The config is saved before the request, so the next start compares against the new
            // token.
            ar<UserConfigManager>().aM();

            GameArgumentsBase args = ar<GameArgumentsBase>();
            string editionId = args.Edition.Id;

            ar<StateNetworkTransferShop>().AddCommand(new Api.Requests.RegisterInstallationDeviceRequest(this, editionId, userSave.Language, tokenValid ? token : null /*if tokenIsNotValid the token is null and the token will be deleted in DB*/));

            aK<StateNetworkTransferShop>();
        }
        else
        {
            //finished
            b();
        }
    }
}
