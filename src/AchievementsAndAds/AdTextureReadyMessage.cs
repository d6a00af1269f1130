/*
 * Message carrying the AdContent whose Texture has just been set.
 */
using UnityEngine;

namespace AchievementsAndAds
{
    public class AdTextureReadyMessage
    {
		public AdManager.AdContent Content;
		
		public AdTextureReadyMessage(AdManager.AdContent content)
        {
			this.Content=content;
        }
    }
}
