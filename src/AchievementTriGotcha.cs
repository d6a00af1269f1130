/*
 * At the end of a parallel race with exactly two entries, compares the player's round data with
 * the opponent's. When both conditions hold, 1 is passed to the manager and the achievement
 * triggers on a stage change. Each racer must have exactly two rounds.
 */
using Controls;
using Ghosts;
using Physics;

public class AchievementTriGotcha : AchievementTri
{
    public AchievementTriGotcha() 
    {
    }
    
    public override void Apply(Cl raceEnd)
    {
        base.Apply(raceEnd);

        bool hasTwoRacers = raceMode.RaceInfo.GetEntryCount() == 2;

        if(raceMode.CurrentTrackTypeIsParallel && hasTwoRacers)
        {
            // The entry at index 1 is taken as the opponent unless its SkierId equals
            // RaceWorld.a(); in that case index 0 is used.
            int playerPos = raceMode.RaceWorld.a();

            RaceInfo2.RaceEntry opponentPoll = raceMode.RaceInfo.GetEntry(1);

            if(opponentPoll.SkierId == playerPos)
            {
                opponentPoll = raceMode.RaceInfo.GetEntry(0);
            }

            RaceGameData opponent = opponentPoll.RaceData;
            RaceGameData player = skier.qt;

            if (player.Rounds.Count == 2 && opponent.Rounds.Count == 2)
            {
                bool passedOnLeft;
                // The comparison direction depends on the result kind. For Custom, the player's
                // first-round LL must be at least the opponent's; otherwise it must be at most the
                // opponent's.
                if (((ISkier)skier).d().GetResultKind() == MiniMode.ResultKind.Custom)
                    passedOnLeft = player.Rounds[0].LL >= opponent.Rounds[0].LL;
                else
                    passedOnLeft = player.Rounds[0].LL <= opponent.Rounds[0].LL;
                
                bool passedOnRight;
                // Total final time follows the same flip. Custom needs a strictly lower time;
                // otherwise the time must be equal or higher. Example in the non-Custom case: LL 3
                // against 5 together with time 61.2 against 60.0 satisfies both.
                if (((ISkier)skier).d().GetResultKind() == MiniMode.ResultKind.Custom)
                    passedOnRight = player.TotalFinalTime() < opponent.TotalFinalTime();
                else
                    passedOnRight = player.TotalFinalTime() >= opponent.TotalFinalTime();

                if (passedOnLeft && passedOnRight)
                {
                    manager.GetStoredValue(id, 1);

                    if (this.UpdateStage())
                    {
                        this.Trigger();
                    }
                }
            }
        }
    }
}
