/*
 * On a crash outside MINIMODE_ROWDY, when GetFlagIndex() equals the flag count on the skier's d(),
 * passes 1 to the manager. The achievement triggers on a stage change.
 */
using Controls;
using Physics;

public class AchievementTriUnlucky : AchievementTri
{
    public AchievementTriUnlucky()
    {
    }

    public override void OnCrash(CrashEvent crash)
    {
        base.OnCrash(crash);
        
        if(raceMode.CurrentGameMode == Magic.Game.Common.User.GameMode.MINIMODE_ROWDY)
        {
            return;
        }
        
        if(((ISkier)skier).d().GetFlagIndex() == ((ISkier)skier).d().flags.Count)
        {
            manager.GetStoredValue(id, 1);
            
            if(this.UpdateStage())
            {
                this.Trigger();
            }
        }
    }
}
