/*
 * Rewards races finished with the current round's LK at 0, and each such finish passes 1 to the
 * manager. A crash, a finish with any other LK, or entering StateGameRaceDisqualified calls the
 * base ResetProgress instead.
 */
using Controls;

public class AchievementTriProfessional : AchievementTri
{
    public AchievementTriProfessional()
    {
    }

    public override void OnCrash(CrashEvent crash)
    {
        base.OnCrash(crash);
        
        // Runs on every crash, so a crash mid-race affects progress even before the race ends.
        ResetProgress();
    }
    
    public override void Apply(Cl raceEnd)
    {
        base.Apply(raceEnd);

        if(skier.qt.GetCurrentRound().LK == 0)
        {
            manager.GetStoredValue(id, 1);
            
            if(this.UpdateStage())
            {
                this.Trigger();
            }
        }
        else
        {
            ResetProgress();
        }
    }
    
    public override void OnStateChanged(ControlNode previous, ControlNode next)
    {
        base.OnStateChanged(previous, next);

        if(next is StateGameRaceDisqualified)
        {
            ResetProgress();
        }
    }
}
