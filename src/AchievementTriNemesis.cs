/*
 * Tracks wins against each friend opponent, using duel replays and live duel results, and sends
 * every outcome through RecordResult. GetValue is the highest GetValueByKeyName result over the
 * stored ids. A win stores the opponent id paired with 1 and checks the stage; a loss passes the
 * id to StoreValue.
 */
using System.Collections.Generic;
using Caching;

public class AchievementTriNemesis : AchievementTri
{
    public AchievementTriNemesis()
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
                string combinedName = replay.Scores.atV.atY.arr;
                
                RecordResult(wonDuel, combinedName);
            }
        }
        else if(message is StateGameRaceSendDuel.DuelMessage)
        {
            StateGameRaceSendDuel.DuelMessage duelMessage = message as StateGameRaceSendDuel.DuelMessage;
            
            // Live results need hasFriendResult. The win flag is raceMode.Duel.ath, and the id
            // comes from raceMode.Duel.aUC.arr.
            if(duelMessage.hasFriendResult)
            {
                string userId = raceMode.Duel.aUC.arr;
                RecordResult(raceMode.Duel.ath, userId);
            }
        }

        return true;
    }

    /// <summary>
    /// Example: stored ids with counts 2 and 4 give 4. An empty list gives 0.
    /// </summary>
    public override int GetValue()
    {
        List<string> data = manager.GetStoredStrings(id);
        
        int count = 0;
        
        foreach(string key in data)
        {
            int numberOfDuels = manager.GetValueByKeyName(key);
            if(numberOfDuels > count)
            {
                count = numberOfDuels;
            }
        }
        
        return count;
    }

    /// <summary>
    /// Only a win can move the stage here; a loss never reaches UpdateStage or Trigger.
    /// </summary>
    private void RecordResult(bool won, string opponentId)
    {
        if(won)
        {
            manager.GetStoredValueByKey(id, new System.Collections.Generic.KeyValuePair<string, int>(opponentId, 1));

            if(this.UpdateStage())
            {
                this.Trigger();
            }
        }
        else
        {
            manager.StoreValue(id, opponentId);
        }
    }
}
