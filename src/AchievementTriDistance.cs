/*
 * Passes result.D() of each non-null race result to kB.a under ke, calls K if h() is true, and
 * shows thresholds scaled down by 1000.
 */
using System;
using Object=UnityEngine.Object;

public class AchievementTriDistance : AchievementTri {
    public AchievementTriDistance() { }

    public override void Apply( AchievementsAndAds.AdCounter.RaceResult result) {
        base.Apply(result);
        if (result==null) return;

        int  counter  = result.D();
             kB.a( ke, counter);

        // optimization
        if (h()) {
            K();
        }
    }

    public override string FormatValue( AchievementsAndAds.AchievementConfig.AchievementWindow def) {
        // For example, a FromValue of 42000 becomes "42".
        var distance = def.FromValue*0.001f;
        var txt      = distance.ToString("0");
        return       txt;
    }
}
