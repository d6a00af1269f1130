/*
 * On each race update, compares the skier's max speed in km/h with the cached window's FromValue
 * scaled by 0.001. This happens only in MINIMODE_ROWDY on mobile, or in MINIMODE_EXTREMEICE on
 * other platforms. Reaching the threshold passes FromValue to the manager; on a stage change the
 * window is cached again and the achievement triggers.
 */
using AchievementsAndAds;
using Magic.Game.Common.User;
using UnityEngine;

public class AchievementTriFluxCapacitor : AchievementTri
{
    private AchievementConfig.AchievementWindow window;

    public AchievementTriFluxCapacitor()
    {
    }

    public override void LoadConfig()
    {
        base.LoadConfig();

        window = manager.Config.FindWindow(this);
    }

    public override bool OnRaceUpdate()
    {
        // The base guard keeps skier and raceMode from being read before a race world exists.
        if (!base.OnRaceUpdate())
        {
            return false;
        }

        bool snowRow = isMobile && raceMode.CurrentGameMode == GameMode.MINIMODE_ROWDY;
        bool iceExtreme = !isMobile && raceMode.CurrentGameMode == GameMode.MINIMODE_EXTREMEICE;
        
        if (snowRow || iceExtreme)
        {
            if (window != null)
            {
                // Multiplying by 3.6 converts m/s to km/h, and Abs makes the speed positive.
                float speedKmh = Mathf.Abs((float)skier.GetMaxSpeed() * 3.6f);
                
                // FromValue is held in thousandths: FromValue 120000 gives a threshold of 120
                // km/h.
                float newSpeed = window.FromValue * 0.001f;

                if(speedKmh >= newSpeed)
                {
                    manager.GetStoredValue(id, window.FromValue);
                    
                    if(this.UpdateStage())
                    {
                        window = manager.Config.FindWindow(this);
                        this.Trigger();
                    }
                }
            }
        }
        
        return true;
    }
}
