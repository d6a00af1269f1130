/*
 * Works in two steps in MINIMODE_EXTREME. A PtCounters message with Index 1 stores its Total as a
 * string key. At the end of a private-tournament race, the achievement progresses when the current
 * tournament id is among the stored keys, passing 1 to the manager and triggering on a stage
 * change.
 */
using System.Collections.Generic;
using Client;
using Controls;
using Magic.Game.Common.User;

public class AchievementTriTheReal : AchievementTri
{
    public AchievementTriTheReal()
    {
    }

    public override bool OnEvent(object message)
    {
        if(!base.OnEvent(message))
        {
            return false;
        }

        // Other modes return true without looking at the message, so only extreme-mode counters
        // are stored.
        if(raceMode.CurrentGameMode != GameMode.MINIMODE_EXTREME)
        {
            return true;
        }

        if(message is StateGamePt.PtCounters)
        {
            StateGamePt.PtCounters counters = message as StateGamePt.PtCounters;

            Logger.A(LogCat.ACHIEVEMENTS, "TheReal received ptinfo event, maxStarts = " + counters.Index);

            if(counters.Index == 1)
            {
                manager.GetStoredValueByKey(id, new System.Collections.Generic.KeyValuePair<string, int>(counters.Total.ToString(), 1));
            }
        }

        return true;
    }

    public override void Apply(Cl raceEnd)
    {
        base.Apply(raceEnd);

        if(!raceMode.IsPrivateTournament)
        {
            return;
        }

        if(raceMode.CurrentGameMode != GameMode.MINIMODE_EXTREME)
        {
            return;
        }

        int tournamentId = raceMode.CurrentTournamentId;

        List<string> played = manager.GetStoredStrings(id);

        // Ids are compared as strings: tournament 42 matches "42" stored from a counter whose
        // Total was 42. Nothing here removes the key, so each later race in that tournament passes
        // 1 again.
        if(played.Contains("" + tournamentId))
        {
            manager.GetStoredValue(id, 1);

            if(this.UpdateStage())
            {
                this.Trigger();
            }
        }
    }
}
