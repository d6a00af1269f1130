/*
 * On a crash outside MINIMODE_ROWDY, when GetFlagIndex() on the skier's d() is 0, passes 1 to the
 * manager. The achievement triggers on a stage change.
 */
using Controls;
using Physics;

public class AchievementTriNewbie : AchievementTri
{
    public AchievementTriNewbie()
    {
    }
    
    public override void OnCrash(CrashEvent crash)
    {
        base.OnCrash(crash);

        if(raceMode.CurrentGameMode == Magic.Game.Common.User.GameMode.MINIMODE_ROWDY)
        {
            return;
        }
        
        if(((ISkier)skier).d().GetFlagIndex() == 0)
        {
            manager.GetStoredValue(id, 1);
            
            if(this.UpdateStage())
            {
                this.Trigger();
            }
        }
    }
}
