/*
 * Counts race status events of kind mr. Once the count exceeds the cached window's FromValue,
 * FromValue is passed to the manager. On a stage change the window is cached again, the count
 * restarts and the achievement triggers; ResetRace clears the count between races.
 */
using AchievementsAndAds;
using Controls;

public class AchievementTriYeehaw : AchievementTri
{
    private AchievementConfig.AchievementWindow window;
    private int count;

    public AchievementTriYeehaw()
    {
    }

    public override void LoadConfig()
    {
        base.LoadConfig();

        window = manager.Config.FindWindow(this);
    }

    public override void OnRaceStatus(RaceStatusEvent statusEvent)
    {
        base.OnRaceStatus(statusEvent);

        if (statusEvent.mP == RaceStatusEvent.Cj.mr)
        {
            count++;

            // Checked only on mr events: with FromValue 2 the third one qualifies. A null window
            // skips the check.
            if(window != null && count > window.FromValue)
            {
                manager.GetStoredValue(id, window.FromValue);
                
                if(this.UpdateStage())
                {
                    window = manager.Config.FindWindow(this);
                    count = 0;
                    this.Trigger();
                }
            }
        }
    }

    public override void ResetRace()
    {
        base.ResetRace();
        count = 0;
    }
}
