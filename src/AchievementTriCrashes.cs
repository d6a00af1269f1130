/*
 * Passes result.A() of each non-null race result to kB.a under ke, then calls K if h() is true.
 */
using System;
using Object=UnityEngine.Object;

public class AchievementTriCrashes : AchievementTri {
    public AchievementTriCrashes() { }

    public override void Apply( AchievementsAndAds.AdCounter.RaceResult result) {
        base.Apply(result);
        if (result==null) return;
           
        int  counter  = result.A();
             kB.a( ke, counter);
        
        // optimization
        if (h()) {
            K();
        }
    }
}
