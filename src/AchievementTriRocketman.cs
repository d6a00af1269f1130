/*
 * On each race update in MINIMODE_ROWDY, compares the skier's max speed, converted to km/h and
 * truncated to a whole number, with the cached window's FromValue. Reaching it passes FromValue to
 * the manager; on a stage change the window is cached again and the achievement triggers.
 */
using AchievementsAndAds;
using Magic.Game.Common.User;
using UnityEngine;

public class AchievementTriRocketman : AchievementTri
{
    private AchievementConfig.AchievementWindow window;

    public AchievementTriRocketman()
    {
    }

    public override void LoadConfig()
    {
        base.LoadConfig();

        window = manager.Config.FindWindow(this);
    }

    public override bool OnRaceUpdate()
    {
        if (!base.OnRaceUpdate())
        {
            return false;
        }

        if(raceMode.CurrentGameMode == GameMode.MINIMODE_ROWDY)
        {
            float speedKmh = Mathf.Abs((float)skier.GetMaxSpeed() * 3.6f);
            // Truncation turns 79.9 km/h into 79, so FromValue 80 is not yet reached.
            int newSpeed = (int)speedKmh;
            if(newSpeed >= window.FromValue)
            {
                manager.GetStoredValue(id, window.FromValue);
                
                if(this.UpdateStage())
                {
                    window = manager.Config.FindWindow(this);
                    this.Trigger();
                }
            }
        }
        
        return true;
    }
}
