/*
 * Every private-tournament race end passes 1 to the manager and triggers on a stage change; other
 * races are ignored.
 */
using Controls;

public class AchievementTriParticipate : AchievementTri
{
    public AchievementTriParticipate() 
    {
    }
    
    public override void Apply(Cl raceEnd)
    {
        base.Apply(raceEnd);
        
        if(!raceMode.IsPrivateTournament)
        {
            return;
        }

        manager.GetStoredValue(id, 1);
        
        if(this.UpdateStage())
        {
            this.Trigger();
        }
    }
}
