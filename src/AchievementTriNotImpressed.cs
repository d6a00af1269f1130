/*
 * Counts race status events of kind mn during a race. At the end of a MINIMODE_ARCADE race, a
 * count of zero passes 1 to the manager and the achievement triggers on a stage change.
 */
using Controls;

public class AchievementTriNotImpressed : AchievementTri
{
    private int count;

    public AchievementTriNotImpressed()
    {
    }

    public override void OnRaceStatus(RaceStatusEvent statusEvent)
    {
        base.OnRaceStatus(statusEvent);
        
        if(statusEvent.mP == RaceStatusEvent.Cj.mn)
        {
            count++;
        }
    }

    public override void ResetRace()
    {
        base.ResetRace();
        count = 0;
    }

    public override void Apply(Cl raceEnd)
    {
        base.Apply(raceEnd);

        if(raceMode.CurrentGameMode != Magic.Game.Common.User.GameMode.MINIMODE_ARCADE)
        {
            return;
        }

        if(count == 0)
        {
            manager.GetStoredValue(id, 1);
            
            if(this.UpdateStage())
            {
                this.Trigger();
            }
        }
        
        // Cleared after every arcade race whatever the outcome. Other modes return before this
        // line and leave the count to ResetRace.
        count = 0;
    }
}
