/*
 * Rewards winning a duel whose id was stored earlier. Finishing a DUEL_FRIEND duel with atI set
 * stores the prefix plus raceMode.Duel.atF as a key. A later replay list counts each won replay
 * whose ReplayId forms a stored key, passing 1 to the manager and triggering on a stage change.
 */
using System.Collections.Generic;
using Caching;

public class AchievementTriVengeance : AchievementTri 
{
    /// <summary>
    /// Example: duel 314 is stored and looked up as "duelid314".
    /// </summary>
    private const string DuelIdPrefix = "duelid";

    public AchievementTriVengeance()
    {
    }

    public override bool OnEvent(object message)
    {
        if(!base.OnEvent(message))
        {
            return false;
        }
        
        if(message is StateGameFriendDuel.ReplayListHolder)
        {
            StateGameFriendDuel.ReplayListHolder holder = message as StateGameFriendDuel.ReplayListHolder;
            
            foreach(DuelReplay replay in holder.Replays)
            {
                bool wonDuel = replay.HasPlayer1Won();
                // Nothing here removes the key, so a won replay with the same id counts again in
                // every list that contains it.
                bool receivedDuelRequest = this.WasDuelReceived(replay.ReplayId);
                
                if(wonDuel && receivedDuelRequest)
                {
                    manager.GetStoredValue(id, 1);
                    
                    if(this.UpdateStage())
                    {
                        this.Trigger();
                    }
                }
            }
        }

        return true;
    }
    
    public override void OnStateChanged(ControlNode previous, ControlNode next)
    {
        base.OnStateChanged(previous, next);

        if(!raceMode.IsDuel)
        {
            return;
        }

        if(raceMode.Duel.atg)
        {
            return;
        }
        
        // The key is stored only; progress comes later, when the replay list is checked.
        if(next is StateGameRaceFinishedDuel && raceMode.CurrentRaceType == Magic.Game.Common.User.RaceType.DUEL_FRIEND && raceMode.Duel.atI)
        {
            manager.GetStoredValueByKey(id, new System.Collections.Generic.KeyValuePair<string, int>(DuelIdPrefix + raceMode.Duel.atF, 1));
        }
    }

    /// <summary>
    /// Reads the stored strings on every call; an empty list gives false.
    /// </summary>
    private bool WasDuelReceived(int duelId)
    {
        List<string> data = manager.GetStoredStrings(id);
        
        string key = DuelIdPrefix + duelId;
        
        return data.Contains(key);
    }
}
