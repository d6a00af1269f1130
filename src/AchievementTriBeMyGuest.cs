/*
 * Reacts to StateGamePt.PtConfig messages. When the message's Slot reaches the cached window's
 * FromValue, FromValue is passed to the manager. On a stage change the window is cached again for
 * the next stage and the achievement triggers.
 */
using AchievementsAndAds;

public class AchievementTriBeMyGuest : AchievementTri
{
    private AchievementConfig.AchievementWindow window;

    public AchievementTriBeMyGuest()
    {        
    }

    public override void LoadConfig()
    {
        base.LoadConfig();

        window = manager.Config.FindWindow(this);
    }

    public override bool OnEvent(object message)
    {
        // Stops when the base reports the achievement as not open.
        if(!base.OnEvent(message))
        {
            return false;
        }

        if(message is StateGamePt.PtConfig)
        {
            StateGamePt.PtConfig pc = message as StateGamePt.PtConfig;
            // A null window, meaning none was found by LoadConfig, skips the check.
            if(window != null && pc.Slot >= window.FromValue)
            {
                manager.GetStoredValue(id, window.FromValue);

                if(this.UpdateStage())
                {
                    // Read again after the stage moves, so the next threshold comes from the new
                    // window.
                    window = manager.Config.FindWindow(this);
                    this.Trigger();
                }
            }
        }

        return true;
    }
}
