/*
 * Counts distinct WORLDCUP tracks raced in tournaments. Apply loads the edition's WORLDCUP track
 * list before base.Apply, so that LoadConfig can write its size into a single window. Each
 * tournament RaceSendPayload stores its track name once, and GetValue is the number of stored
 * names.
 */
using System.Collections.Generic;
using AchievementsAndAds;

public class AchievementTriWorldcup : AchievementTri
{
    private List<XmlAppTrack> tracks;

    public AchievementTriWorldcup()
    {
    }

    public override int GetValue()
    {
        return manager.GetStoredStrings(id).Count;
    }

    public override void Apply(XmlAppTriggeredAchievement achievement)
    {
        XmlGameEdition edition = (XmlGameEdition)State.ar<GameArgumentsBase>().Edition;
        tracks = edition.GetTracksByGameType(StateGameMenuModeSelection.GameType.WORLDCUP);

        base.Apply(achievement);
    }
    
    public override void LoadConfig()
    {
        base.LoadConfig();
        
        List<AchievementConfig.AchievementWindow> all = manager.Config.FindWindows(this);
        
        // Example: 8 WORLDCUP tracks set FromValue to 8. With zero or several windows nothing
        // changes.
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

            // Needs a positive tournament id and RaceType TOURNAMENT, so qualifying and
            // private-tournament races are ignored.
            if(payload.TournamentId > 0 && payload.CurrentRaceType == Magic.Game.Common.User.RaceType.TOURNAMENT)
            {
                int count = manager.GetValueByName(id, payload.TrackName);
                
                // A name that was already counted returns early. Names are matched by the exact
                // TrackName string.
                if(count > 0)
                {
                    return true;
                }
                
                manager.GetStoredValueByKey(id, new System.Collections.Generic.KeyValuePair<string, int>(payload.TrackName, 1));

                if(this.UpdateStage())
                {
                    this.Trigger();
                }
            }
        }

        return true;
    }
}
