/*
 * On a checkpoint whose mT is false and whose ms equals the last index of flagTimes, while
 * GetMaxSpeed() is below zero, passes 1 to the manager. The achievement triggers on a stage
 * change.
 */
using Controls;
using Physics;

public class AchievementTriJester : AchievementTri
{
    public AchievementTriJester() 
    {
    }

    public override void OnCheckpoint(CheckpointInfo checkpoint)
    {        
        if(!checkpoint.mT && checkpoint.ms == ((ISkier)skier).d().flagTimes.Count-1 && skier.GetMaxSpeed() < 0)
        {
            manager.GetStoredValue(id, 1);
            
            if(this.UpdateStage())
            {
                this.Trigger();
            }
        }
    }
}
