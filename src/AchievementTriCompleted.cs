/*
 * Apply counts only when b() is -1 or equals kb.CurrentWeather as an int, passing kB.A the pair
 * (b() as text, 1); GetValue reads kB.A under the same text key.
 */
using System;
using System.Collections.Generic;
using Object=UnityEngine.Object;

public class AchievementTriCompleted : AchievementTri {
    public AchievementTriCompleted() { }

    public override void Apply( Controls.Cl weather) {
        base.Apply(weather);

        bool switchToAcquired = (b() == -1 || (int)kb.CurrentWeather == b());
        if (!switchToAcquired) return;

        kB.A( ke, new KeyValuePair<string,int>(""+b(), 1) );

        // optimization
        if (h()) {
            K();
        }
    }

    public override int GetValue() {
        return kB.A( ke, ""+b() );
    }
}
