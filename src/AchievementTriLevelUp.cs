/// <summary>
/// On each XpManager.LevelUpEvent, passes 1 to the manager, with an extra 1 passed first while
/// GetValue(id) is still 0, then triggers on a stage change. Handling stops early when the base
/// reports the achievement as not open.
/// </summary>
public class AchievementTriLevelUp : AchievementTri
{
    public AchievementTriLevelUp() 
    {
    }

    public override bool OnEvent(object message)
    {
        if(!base.OnEvent(message))
        {
            return false;
        }
        
        if(message is XpManager.LevelUpEvent)
        {
            if(manager.GetValue(id) == 0)
            {
                manager.GetStoredValue(id, 1);
            }

            manager.GetStoredValue(id, 1);
            
            if(this.UpdateStage())
            {
                this.Trigger();
            }
        }
        
        return true;
    }
}
