/*
 * Swaps a renderer's material and main texture for assets named in the replacement groups of an
 * edition. Awake first applies the empty edition and then the edition held by
 * AssetReplacementManager. ApplyEdition walks every group whose Edition equals its argument and
 * runs material replacement, then texture replacement. Awake stops silently when there is no
 * renderer or material, and it logs and stops when the manager is missing.
 */
using UnityEngine;

public class AssetReplacement : MagicBehaviour
{
	public override void Awake()
	{
		base.Awake();

		if (!GetComponent<Renderer>())
		{
			return;
		}

		if (!GetComponent<Renderer>().material)
		{
			return;
		}

		ApplyEdition(string.Empty); // first revert to original

		AssetReplacementManager assetReplacementManager = State.Get<AssetReplacementManager>();
		if (!assetReplacementManager)
		{
			Client.Logger.LogError(name + ": Cannot get AssetReplacementManager.", null);
			return;
		}

		string edition = assetReplacementManager.Edition;
		ApplyEdition(edition);
	}

	public void ApplyEdition(string edition)
	{
		AssetReplacementManager assetReplacementManager = State.Get<AssetReplacementManager>();
		if (!assetReplacementManager)
		{
			Client.Logger.LogError(name + ": Cannot get AssetReplacementManager.", null);
			return;
		}

		if (assetReplacementManager.XmlReplacements.Groups == null)
		{
			return;
		}

		foreach (XmlAppReplacementGroup group in assetReplacementManager.XmlReplacements.Groups)
		{
			if (group.Edition == edition)
			{
				ReplaceMaterials(group);
				ReplaceTextures(group);
			}
		}
	}

	private void ReplaceMaterials(XmlAppReplacementGroup group)
	{
		if (group.Materials == null)
		{
			return;
		}

		foreach (XmlAppReplacementMaterial material in group.Materials)
		{
			if (GetComponent<Renderer>().material != null)
			{
				// Reading Renderer.material gives a per-renderer copy whose name gains the "
				// (Instance)" suffix, so both forms are matched.
				if (GetComponent<Renderer>().material.name == material.Id ||
					 GetComponent<Renderer>().material.name == material.Id + " (Instance)")
				{
					Material m = AssetBundleManager.LoadAssetWithDependencies(null, material.NewId, true) as Material;
					if (!m)
					{
						Client.Logger.LogError(name + ": Cannot get " + material.NewId, null);
					}
					else
					{
						// The loaded asset takes the entry's Id as its name, so a later pass with
						// a group listing that Id can still find it by name.
						m.name = material.Id;
					}

					GetComponent<Renderer>().material = m;
				}
			}
		}
	}

	private void ReplaceTextures(XmlAppReplacementGroup group)
	{
		if (group.Textures == null)
		{
			return;
		}

		foreach (XmlAppReplacementTexture texture in group.Textures)
		{
			// Entries are matched by name; an entry replaces the main texture only when its Id
			// matches the current texture's name.
			if (GetComponent<Renderer>().material && GetComponent<Renderer>().material.mainTexture &&
				GetComponent<Renderer>().material.mainTexture.name == texture.Id)
			{
				Texture newTexture = AssetBundleManager.LoadAssetWithDependencies(null, texture.NewId, true) as Texture;
				if (!newTexture)
				{
					Client.Logger.LogError(name + ": Cannot get " + texture.NewId, null);
				}
				else
				{
					newTexture.name = texture.Id;
				}

				// The current main texture is unloaded before the new one is assigned.
				Resources.UnloadAsset(GetComponent<Renderer>().material.mainTexture);
				GetComponent<Renderer>().material.mainTexture = newTexture;
			}
		}
	}
}
