/*
 * At the end of a private-tournament race in MINIMODE_EXTREMEICE, passes 1 to the manager when
 * ForceSkiSettings is set with lB 10, lC 20 and lc 70. The achievement triggers on a stage change.
 */
using Controls;
using Magic.Game.Common.User;

public class AchievementTriIceSkater : AchievementTri 
{
    public AchievementTriIceSkater()
    {
    }

    public override void Apply(Cl raceEnd)
    {
        base.Apply(raceEnd);
        
        if(!raceMode.IsPrivateTournament)
        {
            return;
        }
        
        if(raceMode.CurrentGameMode == GameMode.MINIMODE_EXTREMEICE && raceMode.ForceSkiSettings != null && raceMode.ForceSkiSettings.lB == 10 && raceMode.ForceSkiSettings.lC == 20 && raceMode.ForceSkiSettings.lc == 70)
        {
            manager.GetStoredValue(id, 1);
            
            if(this.UpdateStage())
            {
                this.Trigger();
            }
        }
    }
}
