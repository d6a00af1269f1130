/*
 * Runs a nickname-and-register flow for a Facebook user as a chain of sub-states. On entry it goes
 * to StateCreateNickname, a non-empty nick triggers a register request, and a successful register
 * logs analytics and hands the nick to StateMenuLoginFb. When that login state returns, a silent
 * StateMenuFbConnect follows. m_pendingNick carries the chosen nick between these steps.
 */
using UnityEngine;
using Magic.Game.Common.Profile;
using System.Collections.Generic;
using Magic.Game.Common.User;

public class StateMenuRegisterFb : State
{	
	private string m_pendingNick;
	
    public override void HandleNodeMessage(ControlNode node)
    {
        base.HandleNodeMessage(node);

        if (node is StateMenuFbConnect)
        {
        	OnError();
        }
        else if(node is StateCreateNickname)
        {
        	StateCreateNickname stateCreateNick = node as StateCreateNickname;
        	// An empty nick is ignored and the state stays where it is.
        	if(!string.IsNullOrEmpty(stateCreateNick.Nick))
        	{
        		m_pendingNick = stateCreateNick.Nick;
        		StateRegister();
        	}
        }
        else if (node is StateMenuLoginFb)
        {
            StateFbConnect();
        }
        else if (node is StateNetworkTransfer)
        {
            StateNetworkTransfer stateNetworkTransfer = node as StateNetworkTransfer;
            
            if(stateNetworkTransfer != null)
            {
                // A transfer with an error or without a register command is ignored. A register
                // command that reports Error() also stops here, without logging analytics or
                // logging in.
                if (!stateNetworkTransfer.HadError && stateNetworkTransfer.HasRegisterCommand())
                {
                	Data.Models.RegisterCommand protocol = stateNetworkTransfer.FindCommand<Data.Models.RegisterCommand>();
	            	if (protocol.Error()) 
	            	{
	                    return;
	            	}

					XmlProfile pro = State.ar<ProfileManager>().CurrentProfile;
					Magic.Game.Common.User.XmlUserConfig config = State.ar<UserConfigManager>().Config;
					// string.Empty + Location turns the player's location into text for the
					// analytics parameters.
					var reportParameter = new Dictionary<string, string>() {
                            { "edition", State.ar<GameArgumentsBase>().Edition.Id },
                            { "language", config.Language },
                            { "location", string.Empty + pro.Player.Location },
							{ "country", State.ar<StateCheckCountry>().Country }
                        };
					State.logAnalytics("menu_register", reportParameter);

                    State.ar<StateMenuLoginFb>().Nick = m_pendingNick;
                    Goto<StateMenuLoginFb>();
                    return;
                }
            }
        }
    }
    
    public override void OnEnter ()
    {
		base.OnEnter ();
		
        m_pendingNick = null;
        StateNickname();
    }
    
    private void StateFbConnect()
    {
    	Client.Logger.A(LogCat.FACEBOOK, "FB CONNECT");
        State.ar<StateMenuFbConnect>().ConfirmMessage = null;
        State.ar<StateMenuFbConnect>().IsSilent = true;
        Goto<StateMenuFbConnect>();
    }
    
    private void StateNickname()
    {
    	Client.Logger.A(LogCat.FACEBOOK, "GENERATE NICK");
    	Goto<StateCreateNickname>();
    }
    
    /// <summary>
    /// Starts from StateMenuRegister's request and overrides the nick, Facebook id and access token
    /// from the current FbSession, clearing socialMediaId. The command is queued before switching
    /// to the transfer state.
    /// </summary>
    private void StateRegister()
    {
    	Client.Logger.A(LogCat.FACEBOOK, "REGISTER");
    	Data.Models.RegisterRequest protocol = State.ar<StateMenuRegister>().BuildRequest();
	    protocol.nick = m_pendingNick;
	    protocol.fbId = State.ar<FbSession>().UserInfo.id;
	    protocol.fbToken = State.ar<FbSession>().UserInfo.accessToken;
	    protocol.socialMediaId = null;
	    State.ar<StateNetworkTransfer>().AddRegisterCommand(protocol);
	    Goto<StateNetworkTransfer>();
    }
}
