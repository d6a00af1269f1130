/*
 * Stores race time in whole seconds and reports it in milliseconds: Apply scales result.E() by
 * 0.001 and truncates, and GetValue multiplies the stored count back by 1000.
 */
using System;
using Object=UnityEngine.Object;

public class AchievementTriPlaytime : AchievementTri {
    public AchievementTriPlaytime() { }

    public override void Apply( AchievementsAndAds.AdCounter.RaceResult result) {
        base.Apply(result);
        if (result==null) return;

        // For example, 125900 becomes 125, so the sub-second remainder of each race is lost.
        int  counter  = (int)(result.E()*0.001f);
             kB.a( ke, counter);

        // optimization
        if (h()) {
            K();
        }
    }

    public override int GetValue() {
        var counter  = kB.c( ke );
        var millis   = counter*1000;
        return millis;
    }

    private string FormatDuration( int millis) {
        int seconds =  (int)(millis*0.001f);
        int mins    =  seconds / 60;
        int hours   =  mins    / 60;
        
        mins   -= hours*60;
        seconds-= hours*3600 + mins*60;
        
        // For example, 5400000 ms gives 5400 s, 90 min and 1 h, leaving 30 min, so the result is
        // "1h 30m " with a trailing space.
        return hours+"h "+mins.ToString("00")+"m ";
    }

    public override string FormatValue( AchievementsAndAds.AchievementConfig.AchievementWindow def) {
        var value =  FormatDuration(def.FromValue);
        return value;
    }
}
