/*
 * Fetches a ranking limited to the player and their Facebook friends. Once the Facebook session is
 * ready it asks the plugin for app friends, then requests the ranking over the network and stores
 * the result in RankingFb. The ranking target is either the explicit CurrentTrackId,
 * CurrentWeather and CurrentGameMode, or the current race from ModeRace.
 */
using UnityEngine;
using Magic.Game.Common.User;
using Magic.Game.Common;
using System.Collections.Generic;
using System.Linq;

public class StateRaceFbRanking : StateFb
{
	public int CurrentTrackId = -1;
	public Weather CurrentWeather;
	public GameMode CurrentGameMode;
	public List<Game2.TournamentInfoRequest.RankingEntry> RankingFb;
	
    /// <summary>
    /// Resets only the track id, so the next run uses ModeRace unless a track is set again;
    /// CurrentWeather and CurrentGameMode keep their values.
    /// </summary>
    public override void ResetState ()
    {
     	CurrentTrackId = -1;
		
		base.ResetState ();
    }

	protected override string GetMessageText()
	{
		return Client.Localizer.C("StateRaceFbRanking.Message");
	}

    protected override void OnSessionReady()
    {
        RankingFb = null;
        Goto<FbPluginManager>().Call("getAppFriends", new string[0]);
    }

    public override void HandleNodeMessage(ControlNode node)
    {
        base.HandleNodeMessage(node);
        
        FbPluginManager fbPluginManager = node as FbPluginManager;

        if (fbPluginManager != null && fbPluginManager.HasReturnParams())
        {
            StateNetworkTransfer stateNT = State.ar<StateNetworkTransfer>();
            string function = fbPluginManager.ReturnParams[0];

            switch (function)
            {
                case "getAppFriends":
                    // ReturnParams holds the function name followed by friend ids, and slot 0 is
                    // replaced with the player's own social id. For ["getAppFriends", "111",
                    // "222"] the list becomes [playerSocialId, "111", "222"]. With no friends, the
                    // ranking is empty and the state succeeds without a network call.
                    if (fbPluginManager.ReturnParams.Length > 1)
                    {
                        List<string> userIds = fbPluginManager.ReturnParams.ToList();
                        userIds[0] = State.ar<ProfileManager>().CurrentProfile.Player.SocialId;

                        // A track id of -1 means none was set, so the current race decides: a
                        // tournament requests by tournament id, and any other race requests by
                        // track, weather and game mode.
                        if (this.CurrentTrackId >= 0)
                        {
                            stateNT.AddCommand(new Data.Models.HS(CurrentTrackId, (int)CurrentWeather, CurrentGameMode, userIds));
                        }
                        else
                        {
                            ModeRace modeRace = State.ar<ModeRace>();
                            bool isTournament = modeRace.CurrentRaceType == RaceType.TOURNAMENT;
                            
                            stateNT.AddCommand(
                            	isTournament 
                                	? new Data.Models.HS(modeRace.CurrentTournamentId, userIds)
                                	: new Data.Models.HS(modeRace.CurrentTrackId, (int)modeRace.CurrentWeather, modeRace.CurrentGameMode, userIds));
                        }

                        Goto(stateNT);
                    }
                    else
                    {
                        RankingFb = new List<Game2.TournamentInfoRequest.RankingEntry>();
                        OnSucceeded();
                    }

                    break;
            }
        }
        else
        {
	        StateNetworkTransfer stateNetworkTransfer = node as StateNetworkTransfer;
	        
	        if (stateNetworkTransfer != null)
	        {
	            // Success needs a transfer without an error that holds an HS command reporting no
	            // Error(); any other outcome calls OnFailure.
	            if (!stateNetworkTransfer.HadError)
	            {
	                Data.Models.HS protocol = stateNetworkTransfer.FindCommand<Data.Models.HS>();
	                if (protocol != null && !protocol.Error())
	                {
	                    RankingFb = protocol.rankingList;
	                    OnSucceeded();
	                    return;
	                }
	            }
	
	            OnFailure();
	        }
        }
    }
}
