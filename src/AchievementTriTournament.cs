/*
 * Progresses when a RaceSendPayload reports a TOURNAMENT race with a positive tournament id on the
 * track whose name equals xml.Name, passing 1 to the manager and triggering on a stage change.
 * FormatValue shows Localizer.C of the name instead of a number.
 */
using AchievementsAndAds;
using Client;

public class AchievementTriTournament : AchievementTri
{
    public AchievementTriTournament()
    {
    }
    
    public override string FormatValue(AchievementConfig.AchievementWindow window)
    {
        return Localizer.C(GetName());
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
            // TrackName must equal xml.Name exactly; Equals is case-sensitive.
            if(payload.TournamentId > 0 && payload.CurrentRaceType == Magic.Game.Common.User.RaceType.TOURNAMENT && payload.TrackName.Equals(xml.Name))
            {
                manager.GetStoredValue(id, 1);
                
                if(this.UpdateStage())
                {
                    this.Trigger();
                }
            }
        }
        
        return true;
    }
}
