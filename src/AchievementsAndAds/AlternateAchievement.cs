/*
 * AchievementItem subclass that adds nothing and passes the key, window and staged flag straight
 * to the base.
 */
using AchievementsAndAds;

namespace AchievementsAndAds
{
	public class AlternateAchievement : AchievementItem
	{
		public AlternateAchievement(AchievementKey key, AchievementConfig.AchievementWindow window, bool staged) : base(key, window, staged)
		{
		}
	}
}
