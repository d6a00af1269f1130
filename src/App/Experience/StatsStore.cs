/*
 * Reads and writes the player's lifetime race statistics in the stats dictionary of the current
 * profile. SaveRaceResult passes each measure of one finished race to Set under its key, and also
 * files the completion count under the race's weather. Each duel outcome is passed as 1 per call.
 * Like GameProgressStore, this class caches the profile, so Reload must follow a profile switch.
 */
using AchievementsAndAds;


namespace App.Experience
{
    public class StatsStore
    {
        /// <summary>
        /// Both of these keys carry the MAX merge policy in XmlGameProfile.GetPolicies.
        /// </summary>
        public const string MaxJumpKey = "maxjump";
        public const string TopSpeedKey = "topSpd";

        private XmlGameProfile profile;

        public StatsStore()
        {
            this.LoadProfile();
        }

        public void g() => this.RecordDuelWon();
        public void G() => this.RecordDuelLost();
        public void H() => this.ClearStats();
        public void AddRaceResult(AdCounter.RaceResult result) => this.SaveRaceResult(result);

        public int Crashes()
        {
            return this.profile.Stats.Get("crashes");
        }

        public int Distance()
        {
            return this.profile.Stats.Get("dist");
        }

        public int DuelsLost()
        {
            return this.profile.Stats.Get("duelsLost");
        }

        public int DuelsWon()
        {
            return this.profile.Stats.Get("duelsWon");
        }

        public int CompletedRaces()
        {
            return this.profile.Stats.Get("comp");
        }

        public int CompletedIceRaces()
        {
            return this.profile.Stats.Get("compIce");
        }

        public int CompletedSnowRaces()
        {
            return this.profile.Stats.Get("compSnow");
        }

        public int CompletedSunRaces()
        {
            return this.profile.Stats.Get("compSun");
        }

        public int MaxJump()
        {
            return this.profile.Stats.Get(MaxJumpKey);
        }

        public int PlayTime()
        {
            return this.profile.Stats.Get("time");
        }

        public int Starts()
        {
            return this.profile.Stats.Get("starts");
        }

        public int TopSpeed()
        {
            return this.profile.Stats.Get(TopSpeedKey);
        }

        public void SaveRaceResult(AdCounter.RaceResult result)
        {
            // A null result records nothing.
            if (result == null)
            {
                return;
            }
            // The weather picks which one of the three per-weather completion keys receives the
            // completion count; the other two are given zero.
            Magic.Game.Common.User.Weather weather = (Magic.Game.Common.User.Weather)result.G();
            // E() is scaled by 0.001 and truncated, so 95500 becomes 95, the same seconds that
            // XpManager.AwardRaceXp derives.
            int time = (int)(result.E() * 0.001f);
            int distance = result.D();
            int completed = result.a();
            int completedSun = weather == Magic.Game.Common.User.Weather.SUN ? result.a() : 0;
            int completedIce = weather == Magic.Game.Common.User.Weather.ICE ? result.a() : 0;
            int completedSnow = weather == Magic.Game.Common.User.Weather.SNOW ? result.a() : 0;
            int crashes = result.A();
            int starts = result.d();
            int maxJump = result.c();
            int topSpeed = result.e();
            this.profile.Stats.Set("time", time);
            this.profile.Stats.Set("dist", distance);
            this.profile.Stats.Set("comp", completed);
            this.profile.Stats.Set("compSun", completedSun);
            this.profile.Stats.Set("compSnow", completedSnow);
            this.profile.Stats.Set("compIce", completedIce);
            this.profile.Stats.Set(MaxJumpKey, maxJump);
            this.profile.Stats.Set("crashes", crashes);
            this.profile.Stats.Set("starts", starts);
            this.profile.Stats.Set(TopSpeedKey, topSpeed);
        }

        public void RecordDuelLost()
        {
            // Set receives 1, so each lost duel needs its own call; the same holds for won duels
            // below.
            this.profile.Stats.Set("duelsLost", 1);
        }

        public void RecordDuelWon()
        {
            this.profile.Stats.Set("duelsWon", 1);
        }

        public void ClearStats()
        {
            this.profile.Stats.Clear();
            State.ar<ProfileManager>().aM();
        }

        public float DuelWinRatio()
        {
            // A loss count of zero is replaced by one to avoid dividing by zero: 5 wins and 0
            // losses give 5, and 5 wins and 2 losses give 2.5.
            int lost = this.DuelsLost() == 0 ? 1 : this.DuelsLost();
            float ratio = (float)this.DuelsWon() / (float)lost;
            return ratio;
        }

        public void Reload()
        {
            this.LoadProfile();
        }

        private void LoadProfile()
        {
            this.profile = State.ar<ProfileManager>().CurrentProfile as XmlGameProfile;
        }
    }
}
