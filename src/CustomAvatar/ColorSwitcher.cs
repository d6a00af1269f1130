using UnityEngine;

namespace CustomAvatar
{
	/// <summary>
	/// Marks a colour slot of one avatar feature; AvatarCustomizer binds it to the feature with
	/// the same Id.
	/// </summary>
	[ObfuscatorSkipMonoBehaviour]
	public class ColorSwitcher : MonoBehaviour
	{
		public FeatureId Id;
	}
}
