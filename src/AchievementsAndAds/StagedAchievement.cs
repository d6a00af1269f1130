/*
 * AchievementItem subclass that also keeps its own copies of the window and staged flag in
 * StageWindow and HasStageFlag, set in the constructor.
 */
using UnityEngine;

namespace AchievementsAndAds
{
    public class StagedAchievement : AchievementItem
    {
		protected AchievementConfig.AchievementWindow StageWindow;
        protected bool HasStageFlag;
		
        public StagedAchievement(AchievementKey key, AchievementConfig.AchievementWindow window, bool staged) : base(key, window, staged)
        {
            this.StageWindow = window;
            this.HasStageFlag = staged;
        }
    }
}
