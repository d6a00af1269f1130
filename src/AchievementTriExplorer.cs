/*
 * Counts distinct game modes finished. The target is the edition's mode count, plus one when
 * parallel mode is supported, and LoadConfig writes it into a single config window. Each race end
 * stores the mode key once, and GetValue is the number of stored keys.
 */
using System.Collections.Generic;
using AchievementsAndAds;
using Controls;

public class AchievementTriExplorer : AchievementTri
{
    private int modeCount;
    
    public AchievementTriExplorer() 
    {
    }
    
    public override int GetValue()
    {
        return manager.GetStoredStrings(id).Count;
    }
    
    /// <summary>
    /// modeCount has to be set before base.Apply, because base.Apply runs LoadConfig, which reads
    /// it.
    /// </summary>
    public override void Apply(XmlAppTriggeredAchievement achievement)
    {
        XmlGameEdition edition = (XmlGameEdition)State.ar<GameArgumentsBase>().Edition;
        modeCount = edition.GetGameModes().Count + (edition.SupportsParallelMode() ? 1 : 0);

        base.Apply(achievement);
    }
    
    public override void LoadConfig()
    {
        base.LoadConfig();

        List<AchievementConfig.AchievementWindow> all = manager.Config.FindWindows(this);

        // Only a lone window is overwritten; with zero or several windows the configured values
        // stay. Example: 6 modes plus parallel support gives FromValue 7.
        if (all.Count == 1) all[0].FromValue = modeCount;
    }

    public override void Apply(Cl raceEnd)
    {
        base.Apply(raceEnd);

        string gameModeKey = raceMode.CurrentGameMode.ToString();

        // Parallel tracks share one key whatever the current game mode, so they count as a single
        // mode.
        if (raceMode.CurrentTrackTypeIsParallel)
        {
            gameModeKey = "MINIMODE_PARALLEL";
        }

        int count = manager.GetValueByName(id, gameModeKey);
        // A key that already has a positive count returns early, so repeated modes never reach
        // GetStoredValueByKey.
        if(count > 0)
        {
            return;
        }

        manager.GetStoredValueByKey(id, new System.Collections.Generic.KeyValuePair<string, int>(gameModeKey, 1));

        if(this.UpdateStage())
        {
            this.Trigger();
        }
    }
}
