/*
 * Holds the replacement configuration and the current Edition, and reapplies replacements when
 * Edition changes. Initialize loads the configuration section and collects the AssetReplacement
 * instances already in the scene. Update compares Edition with the last applied value. On a
 * change, each instance reverts to the empty edition and then applies the new one.
 */
using System.Collections.Generic;

public class AssetReplacementManager : State
{
	public List<AssetReplacement> AssetReplacements = null;

	public string Edition;
	private string _edition = null;

	public XmlAppSectionReplacements XmlReplacements = null;

	public override void Initialize()
	{
		base.Start();

		XmlReplacements = BuildConfiguration.AppConfigStore.GetSection<XmlAppSectionReplacements>();
		AssetReplacements = new List<AssetReplacement>();
		FindInstances(AssetReplacements); // look for all existing AssetReplacements in scene
	}

	public string ResolveTextureId(string name)
	{
		if (XmlReplacements.Groups == null)
		{
			return name;
		}

		string sharedMaterialName = name;
		// Every group matching Edition is consulted and the last one decides, so a later group
		// lacking the name resets the result to the name.
		foreach (XmlAppReplacementGroup group in XmlReplacements.Groups)
		{
			if (group.Edition == Edition)
			{
				sharedMaterialName = ResolveTextureId(group, name);
			}
		}

		return sharedMaterialName;
	}

	public void Update()
	{
		// _edition starts as null, so the first Update with a non-null Edition applies it.
		if (Edition != _edition)
		{
			_edition = Edition;

			foreach (AssetReplacement assetReplacement in AssetReplacements)
			{
				assetReplacement.ApplyEdition(string.Empty);
				assetReplacement.ApplyEdition(Edition);
			}
		}
	}

	private string ResolveTextureId(XmlAppReplacementGroup group, string name)
	{
		if (group.Textures == null)
		{
			return name;
		}

		foreach (XmlAppReplacementTexture texture in group.Textures)
		{
			if (texture.Id == name)
			{
				return texture.NewId;
			}
		}

		return name;
	}
}
