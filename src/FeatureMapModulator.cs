using UnityEngine;

/// <summary>
/// Modulates the skier's feature map during a race; the avatar editor turns it off.
/// </summary>
[ObfuscatorSkipMonoBehaviour]
public class FeatureMapModulator : MonoBehaviour
{
	public void A(bool active)
	{
		enabled = active;
	}
}
