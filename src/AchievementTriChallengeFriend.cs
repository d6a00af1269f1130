/*
 * Tracks the most friend duels played against one opponent. Every finished DUEL_FRIEND duel
 * without atH stores the opponent id paired with 1. GetValue takes the largest GetValueByKeyName
 * result over the stored ids.
 */
using System.Collections.Generic;

public class AchievementTriChallengeFriend : AchievementTri
{
    public AchievementTriChallengeFriend()
    {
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
        
        if(next is StateGameRaceFinishedDuel && raceMode.CurrentRaceType == Magic.Game.Common.User.RaceType.DUEL_FRIEND && !raceMode.Duel.atH)
        {
            string userId = raceMode.Duel.aUC.arr;

            // Repeats are not filtered here, so each finished duel against the same id is passed
            // again.
            manager.GetStoredValueByKey(id, new System.Collections.Generic.KeyValuePair<string, int>(userId, 1));

            if(this.UpdateStage())
            {
                this.Trigger();
            }
        }
    }
    
    /// <summary>
    /// Example: stored ids with counts 3 and 5 give 5. An empty list gives 0.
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
}
