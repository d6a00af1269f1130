/// <summary>
/// Passes 1 to the manager on each StateGamePt.PtConfig message and triggers on a stage change.
/// OnEvent returns false in every case, including after handling a message.
/// </summary>
public class AchievementTriRaceFrenzy : AchievementTri
{
    public AchievementTriRaceFrenzy() 
    {
    }

    public override bool OnEvent(object message)
    {
        if(!base.OnEvent(message))
        {
            return false;
        }

        if(message is StateGamePt.PtConfig)
        {
            manager.GetStoredValue(id, 1);
            
            if(this.UpdateStage())
            {
                this.Trigger();
            }
        }
        
        return false;
    }
}
