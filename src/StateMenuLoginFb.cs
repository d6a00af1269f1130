/*
 * Logs in with a nickname set by another state: on entry it checks the nick, runs a version check,
 * then performs a network login. When the login transfer succeeds with an empty batch and a
 * protocol, the profile manager logs in with the returned user and server ids and saves. A default
 * profile first has pm.a called with those ids and its online-saved flags cleared.
 */
using UnityEngine;
using Magic.Game.Common.User;
using Magic.Game.Common.Profile;

public class StateMenuLoginFb : State
{
	public string Nick;
	
    /// <summary>
    /// Nick must be set before entering; an empty one ends the state through OnError without any
    /// network work.
    /// </summary>
    public override void OnEnter()
    {
        base.OnEnter();
        
        if(string.IsNullOrEmpty(Nick))
        {
        	Client.Logger.A(LogCat.FACEBOOK, "fblogin can't login because nick is null or empty");
        	OnError();
        	return;
        }

        Goto<StateCheckVersion>();
    }
    
    /// <summary>
    /// Clears Nick so that a later entry can't reuse an old name.
    /// </summary>
    public override void ResetState ()
    {
    	Nick = null;
    	
    	base.ResetState ();
    }

    public override void HandleNodeMessage(ControlNode node)
    {
        base.HandleNodeMessage(node);

        if (node is StateCheckVersion)
        {
            StateCheckVersion stateCheckVersion = node as StateCheckVersion;
            // Only an online-capable client logs in, and the second Login argument is an empty
            // string.
            if (stateCheckVersion.CanPlayOnline)
            {
                Client.Logger.A(LogCat.FACEBOOK, "LOGIN");
                State.ar<StateNetworkTransfer>().Login(Nick, string.Empty);
                Goto<StateNetworkTransfer>();
                return;
            }
        }
        else if (node is StateNetworkTransfer)
        {
            StateNetworkTransfer stateNetworkTransfer = node as StateNetworkTransfer;

            if(stateNetworkTransfer != null)
            {
                if (!stateNetworkTransfer.HadError && stateNetworkTransfer.IsBatchEmpty())
                {
	            	var protocol = State.ar<StateNetworkTransfer>().Protocol;
	            	Client.Logger.Assert(stateNetworkTransfer.HadError || protocol != null);
	                if (!stateNetworkTransfer.HadError && protocol != null)
	                {
	                	var pm = State.ar<ProfileManager>();
	                	var mePro = State.ar<ProfileManager>().CurrentProfile;
	                	
	                	// Only a default profile is handled this way; its settings, controls and
	                	// track list are marked as not saved online before the login.
	                	if (mePro.IsDefaultProfile)
	                	{

	                        pm.a(protocol.userId, protocol.serverId);

                            mePro.Settings.OnlineSaved = (BuildConfiguration.OptionalValue<bool>)false;
                            mePro.Controls.OnlineSaved = (BuildConfiguration.OptionalValue<bool>)false;
	                		mePro.TrackList.OnlineSaved = false;
	                	}

	                    pm.Login(protocol.userId, protocol.serverId);

                        pm.Save();
	                }
                }
            }

            OnError();
        }
    }
}
