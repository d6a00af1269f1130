using UnityEngine;

/// <summary>
/// Holds the alternative materials of the renderer on its object (indexed by EMaterial) and puts
/// one of them on the renderer.
/// </summary>
[ObfuscatorSkipMonoBehaviour]
public class MaterialSwitcher : MonoBehaviour
{
	public enum EMaterial
	{
		CUSTOMIZER = 3
	}

	public Material[] Materials = new Material[0];

	/// <summary>
	/// Shared puts the switcher's own material on the renderer, so later changes to it show;
	/// otherwise the renderer gets its own copy.
	/// </summary>
	public void A(EMaterial material, bool shared)
	{
		int index = (int)material;
		Renderer target = GetComponent<Renderer>();
		if (target == null || index >= Materials.Length || Materials[index] == null)
		{
			return;
		}

		if (shared)
		{
			target.sharedMaterial = Materials[index];
		}
		else
		{
			target.material = new Material(Materials[index]);
		}
	}
}
