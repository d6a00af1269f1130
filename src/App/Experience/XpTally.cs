/*
 * Holds one round's XP split into base, success and achievement parts, adds awards by their
 * source, and reports either the plain sum or the sum scaled by a booster multiplier and rounded
 * half up. The multiplier stays 1 until XpSummaryPanel.Show sets it.
 */
using UnityEngine;


namespace App.Experience
{
    public class XpTally
    {
        public int AchievementXp;
        public int BaseXp;
        public int SuccessXp;
        private float boosterMultiplier = 1f;

        public XpTally(int baseXp, int successXp, int achievementXp)
        {
            this.BaseXp = baseXp;
            this.SuccessXp = successXp;
            this.AchievementXp = achievementXp;
        }

        /// <summary>
        /// Both aliases return the boosted total, not the plain sum.
        /// </summary>
        public int Sum() => this.BoostedTotalXp();
        public int calcRelativeLevelProgressPercentage() => this.BoostedTotalXp();

        public int TotalXp()
        {
            return this.BaseXp + this.SuccessXp + this.AchievementXp;
        }

        public int BoostedTotalXp()
        {
            // Example: a total of 7 at a multiplier of 1.5 gives 10.5, which rounds up to 11.
            return XpManager.RoundHalfUp((float)this.TotalXp() * this.boosterMultiplier);
        }

        public void AddXp(XpManager.XpAddedEvent xpAward)
        {
            // UnboostedAmount is added, so boosting comes only from the multiplier; LevelCapped
            // awards match no case and are ignored.
            switch (xpAward.Source)
            {
                case XpManager.XpSource.Base:
                    this.BaseXp += xpAward.UnboostedAmount;
                    break;
                case XpManager.XpSource.Success:
                    this.SuccessXp += xpAward.UnboostedAmount;
                    break;
                case XpManager.XpSource.Achievement:
                    this.AchievementXp += xpAward.UnboostedAmount;
                    break;
            }
        }

        public void SetBoosterMultiplier(float multiplyer)
        {
            this.boosterMultiplier = multiplyer;
        }
    }
}
