/*
 * AchievementItem subclass with no additions; all of its behaviour comes from the base class.
 */
using UnityEngine;

namespace AchievementsAndAds
{
    public class StandardAchievement : AchievementItem
	{
		public StandardAchievement(AchievementKey key, AchievementConfig.AchievementWindow window, bool staged) : base(key, window, staged)
		{
		}
	}
}
