/*
 * At race end, rewards finishing with the same positive LL as another ranked racer. ScoreEvents
 * with mX are counted during the race, because time attack modes also need at least one. Progress
 * is passed once per race, and ResetRace clears the count.
 */
using Controls;
using Ghosts;
using Physics;

public class AchievementTriSynchronized : AchievementTri
{
    private int count;

    public AchievementTriSynchronized()
    {
    }

    public override void OnScore(ScoreEvent score)
    {
        base.OnScore(score);
        
        if(score.mX)
            count++;
    }

    public override void Apply(Cl raceEnd)
    {
        base.Apply(raceEnd);

        if(raceMode.RaceInfo.Results.Count == 0)
        {
            return;
        }

        // Entries with OverridesRank are skipped. The first matching racer ends the loop after
        // reporting, so several ties still pass only 1.
        for (int i = 0; i < raceMode.RaceInfo.GetEntryCount(); ++i)
        {
            RaceInfo2.RaceEntry pollForOtherRacer = raceMode.RaceInfo.GetEntry(i);
            
            if (pollForOtherRacer.OverridesRank)
            {
                continue;
            }
            
            // In TimeAttackMode a zero count returns at the first ranked entry, before any score
            // is compared.
            if(((ISkier)skier).d() is TimeAttackMode)
            {
                if(count <1)
                {
                    return;
                }
            }

            RaceGameData otherRacer = pollForOtherRacer.RaceData;
            
            int otherScore = otherRacer.GetCurrentRound().LL;
            int myScore = skier.qt.GetCurrentRound().LL;
            
            // Both scores must be above 0, so 0 against 0 does not count.
            if(otherScore > 0 && myScore > 0 && otherScore == myScore)
            {
                manager.GetStoredValue(id, 1);
                
                if(this.UpdateStage())
                {
                    this.Trigger();
                }
                
                return;
            }
        }
    }

    public override void ResetRace()
    {
        base.ResetRace();
        count = 0;
    }
}
