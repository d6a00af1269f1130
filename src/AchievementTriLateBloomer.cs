/*
 * At race end, checks two things for every ranked racer: the player's LL is below that racer's,
 * and the player's Lj value is above that racer's at each of the first Tv.Count−1 indices. If
 * every ranked racer passes, 1 is passed to the manager once and the achievement triggers on a
 * stage change.
 */
using Controls;
using Ghosts;

public class AchievementTriLateBloomer : AchievementTri
{
    public AchievementTriLateBloomer()
    {
    }
    
    public override void Apply(Cl raceEnd)
    {
        base.Apply(raceEnd);

        // Needs more than one Tv entry and at least one result; otherwise the check ends here.
        if(raceMode.RaceWorld.Tv.Count <= 1)
        {
            return;
        }
        
        if(raceMode.RaceInfo.Results.Count == 0)
        {
            return;
        }

        // Both the player's Lj and each racer's Lj must hold at least Tv.Count entries, which
        // keeps the indexed loop below in range.
        if(skier.qt.GetCurrentRound().Lj.Count < raceMode.RaceWorld.Tv.Count)
        {
            return;
        }
        
        bool trailedAndBeat = false;
        for (int i = 0; i < raceMode.RaceInfo.GetEntryCount(); ++i)
        {
            RaceInfo2.RaceEntry pollForOtherRacer = raceMode.RaceInfo.GetEntry(i);

            // Entries with OverridesRank are ignored. If all entries are ignored, trailedAndBeat
            // stays false and nothing is passed.
            if (pollForOtherRacer.OverridesRank)
            {
                continue;
            }

            RaceGameData otherRacer = pollForOtherRacer.RaceData;
            
            // A single racer failing any check returns, which cancels the whole race.
            if(skier.qt.GetCurrentRound().LL >= otherRacer.GetCurrentRound().LL)
            {
                return;
            }
            
            if(otherRacer.GetCurrentRound().Lj.Count < raceMode.RaceWorld.Tv.Count)
            {
                return;
            }

            // Example: with Tv.Count 3, indices 0 and 1 are compared. Player values 5 and 4
            // against 3 and 2 pass, since each is greater.
            for(int j=0; j<raceMode.RaceWorld.Tv.Count-1; j++)
            {
                if(skier.qt.GetCurrentRound().Lj[j] <= otherRacer.GetCurrentRound().Lj[j])
                {
                    return;
                }
            }

            trailedAndBeat = true;
        }

        // Progress is added once for the race, when every ranked racer passed all the checks.
        if (trailedAndBeat)
        {
            manager.GetStoredValue(id, 1);
            
            if(this.UpdateStage())
            {
                this.Trigger();
            }
        }
    }
}
