/*
 * On a StateGameRaceSendDuel.DuelMessage with duelId set, compares skier.qt.TotalPoints() with the
 * cached window's FromValue. At or above it, FromValue is passed to the manager; on a stage change
 * the window is cached again and the achievement triggers.
 */
using AchievementsAndAds;

public class AchievementTriDog : AchievementTri
{
    private AchievementConfig.AchievementWindow window;

    public AchievementTriDog()
    {
    }
    
    public override void LoadConfig()
    {
        base.LoadConfig();

        window = manager.Config.FindWindow(this);
    }

    public override bool OnEvent(object message)
    {
        if(!base.OnEvent(message))
        {
            return false;
        }

        if(message is StateGameRaceSendDuel.DuelMessage)
        {
            StateGameRaceSendDuel.DuelMessage duelMessage = message as StateGameRaceSendDuel.DuelMessage;

            // All three conditions must hold. A null window, meaning none was found by LoadConfig,
            // reports nothing.
            if(duelMessage.duelId && window != null && skier.qt.TotalPoints() >= window.FromValue)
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
