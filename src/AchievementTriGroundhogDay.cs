/*
 * Counts ScoreEvents with mX set during a race. Once the count exceeds the cached window's
 * FromValue, FromValue is passed to the manager. On a stage change the window is cached again, the
 * count restarts and the achievement triggers; ResetRace also clears the count.
 */
using AchievementsAndAds;
using Controls;

public class AchievementTriGroundhogDay : AchievementTri
{
    private AchievementConfig.AchievementWindow window;
    private int count;

    public AchievementTriGroundhogDay()
    {
    }

    public override void LoadConfig()
    {
        base.LoadConfig();

        window = manager.Config.FindWindow(this);
    }

    public override void OnScore(ScoreEvent score)
    {
        base.OnScore(score);

        if(score.mX)
            count++;

        // The comparison is strictly greater: with FromValue 3 the fourth such event qualifies.
        // The check also runs on events without mX.
        if (window != null && count > window.FromValue)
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

    public override void ResetRace()
    {
        base.ResetRace();

        count = 0;
    }
}
