/*
 * Counts distinct friend opponents. On entering StateGameRaceFinishedDuel in a DUEL_FRIEND race
 * without atH, the opponent id from raceMode.Duel is stored paired with 1. GetValue is the number
 * of stored strings.
 */
using System.Collections.Generic;

public class AchievementTriBattlesome : AchievementTri
{
    public AchievementTriBattlesome()
    {
    }
    
    public override void OnStateChanged(ControlNode previous, ControlNode next)
    {
        base.OnStateChanged(previous, next);

        // Non-duel races, and duels with atg set, end here before any state check.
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

            List<string> previousValues = manager.GetStoredStrings(id);
            
            // An id that is already stored returns before the manager or stage is touched, so
            // repeat opponents leave the value unchanged.
            if(previousValues.Contains(userId))
            {
                return;
            }
            
            manager.GetStoredValueByKey(id, new System.Collections.Generic.KeyValuePair<string, int>(userId, 1));

            if(this.UpdateStage())
            {
                this.Trigger();
            }
        }
    }

    public override int GetValue()
    {
        List<string> data = manager.GetStoredStrings(id);

        return data.Count;
    }
}
