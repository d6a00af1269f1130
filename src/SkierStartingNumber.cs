using CustomAvatar;
using UnityEngine;

/// <summary>
/// The rider's starting number on the skier model. When a texture pass starts it selects the
/// matching variation of the starting-number feature, so the pass pastes that number.
/// </summary>
[ObfuscatorSkipMonoBehaviour]
public class SkierStartingNumber : MonoBehaviour
{
	public int Number { get; set; }

	public void OnTextureStarted()
	{
		AvatarCustomizer customizer = GetComponentInParent<AvatarCustomizer>();
		AvatarFeature feature = customizer != null ? customizer.GetFeature(FeatureId.StartingNumber) : null;
		if (feature != null)
		{
			feature.SetSelectedFeatureIndex(Number);
		}
	}
}
