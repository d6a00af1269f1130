/*
 * Counts distinct qualifying, tournament and private-tournament races, each keyed by tournament,
 * track, weather and game mode. The target is the size of the user config's track activation list.
 * Apply reads that list first, because LoadConfig runs inside base.Apply and writes its size into
 * a single window. Each matching RaceSendPayload stores its key once, and GetValue is the number
 * of stored keys.
 */
using System.Collections.Generic;
using System.Linq;
using AchievementsAndAds;
using Magic.Game.Common.User;

public class AchievementTriImmortal : AchievementTri
{
    private List<XmlTrackActivatorEntry> tracks;

    public AchievementTriImmortal() 
    {
    }
    
    public override int GetValue()
    {
        return manager.GetStoredStrings(id).Count;
    }
    
    public override void Apply(XmlAppTriggeredAchievement achievement)
    {
        XmlGameUserConfig config = (XmlGameUserConfig)State.ar<UserConfigManager>().Config;
        tracks = config.TrackActivation.GetDecoded().Tracks.ToList();

        base.Apply(achievement);
    }

    public override void LoadConfig()
    {
        base.LoadConfig();

        List<AchievementConfig.AchievementWindow> all = manager.Config.FindWindows(this);

        // Left unchanged when there are zero or several windows.
        if (all.Count == 1) all[0].FromValue = tracks.Count;
    }

    public override bool OnEvent(object message)
    {
        if(!base.OnEvent(message))
        {
            return false;
        }

        if(message is StateGameRaceSendGame.RaceSendPayload)
        {
            StateGameRaceSendGame.RaceSendPayload payload = message as StateGameRaceSendGame.RaceSendPayload;

            // Negative tournament ids become 0, so all of them share one key prefix.
            int tournamentId = payload.TournamentId < 0 ? 0 : payload.TournamentId;

            string key = tournamentId + "." + payload.TrackId + "." + (int)payload.CurrentWeather + "." + (int)payload.CurrentGameMode;

            if(payload.CurrentRaceType == RaceType.QUALIFYING || payload.CurrentRaceType == RaceType.TOURNAMENT || payload.CurrentRaceType == RaceType.PRIVATETOURNAMENT)
            {
                int count = manager.GetValueByName(id, key);
                
                // A key that was already counted returns true early without touching the manager.
                if(count > 0)
                {
                    return true;
                }

                manager.GetStoredValueByKey(id, new System.Collections.Generic.KeyValuePair<string, int>(key, 1));

                if(this.UpdateStage())
                {
                    this.Trigger();
                }
            }
        }

        return true;
    }
}
