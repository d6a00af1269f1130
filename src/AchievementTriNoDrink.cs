/*
 * Rewards finishing a MINIMODE_LASTDOWNSWING race with the current round's LK at 0 and no camera
 * command during the race. OnCameraCommand sets flagMissed and ResetRace clears it. Apply checks
 * it at race end, passes 1 to the manager and triggers on a stage change.
 */
using Client;
using Controls;

public class AchievementTriNoDrink : AchievementTri
{
    /// <summary>
    /// Stays set until the next ResetRace, so any camera command earlier in the race blocks the
    /// reward.
    /// </summary>
    private bool flagMissed;

    public AchievementTriNoDrink()
    {
    }
    
    public override void OnCameraCommand(CameraCommand command)
    {
        base.OnEvent(command);
        
        Logger.A(LogCat.ACHIEVEMENTS, "FlagMissed in nodrink...so no achievement!");
        flagMissed = true;
    }

    public override void ResetRace()
    {
        base.ResetRace();
        
        flagMissed = false;
    }

    public override void Apply(Cl raceEnd)
    {
        base.Apply(raceEnd);

        if(raceMode.CurrentGameMode == Magic.Game.Common.User.GameMode.MINIMODE_LASTDOWNSWING)
        {
            bool finishedLast = skier.qt.GetCurrentRound().LK == 0;

            if(!flagMissed && finishedLast)
            {
                manager.GetStoredValue(id, 1);
                
                if(this.UpdateStage())
                {
                    this.Trigger();
                }
            }
        }
    }
}
