/*
 * Race end only defers to the base Apply, which is empty.
 */
using Controls;

public class AchievementTriChampion : AchievementTri
{
    public AchievementTriChampion() 
    {
    }

    public override void Apply(Cl raceEnd)
    {
        base.Apply(raceEnd);
    }
}
