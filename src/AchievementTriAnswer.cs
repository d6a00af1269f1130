/*
 * Rewards finishing a race while the avatar's StartingNumber equals FromValue of the window cached
 * by LoadConfig. At race end FromValue is passed to the manager, and the achievement triggers if
 * the stage changes.
 */
using AchievementsAndAds;
using Controls;
using Ghosts;

public class AchievementTriAnswer : AchievementTri
{
    private AchievementConfig.AchievementWindow window;

    public AchievementTriAnswer() 
    {
    }
    
    public override void LoadConfig()
    {
        base.LoadConfig();

        window = manager.Config.FindWindow(this);
    }

    public override void Apply(Cl raceEnd)
    {
        base.Apply(raceEnd);

        // The as cast gives null for any other type, and the check below then skips the race.
        AvatarCustomization customization = (object)skier.qt.awo as AvatarCustomization;
        if(customization != null && window != null && customization.StartingNumber == window.FromValue)
        {
            manager.GetStoredValue(id, window.FromValue);
            if(this.UpdateStage())
            {
                this.Trigger();
            }
        }
    }
}
