using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Picks a texture by ID from parallel lists and exposes it through the Texture field. The first
/// time an entry is used, its texture is loaded from an asset bundle and cached in TexturePath.
/// </summary>
public class TextureSwitchAndLoad : MagicBehaviour
{
	public List<string>	TextureAssetPath		= new List<string>();
	public List<string>	TextureId				= new List<string>();
	public List<Texture2D>	TexturePath				= new List<Texture2D>();
	public Texture2D		Texture;

	public bool SwitchTexture(string ID)
	{
		if (TextureId.Count != TexturePath.Count)
		{
			Client.Logger.UnityDebugLogError("TextureSwitchAndLoad: TextureId.Count != TexturePath.Count", null);
			return false;
		}
		
		for(var i=0; i<TextureId.Count; i++)
		{
			if (TextureId[i] == ID)
			{
				return LoadTexture(i);
			}
		}
		Client.Logger.UnityDebugLogError("TextureSwitchAndLoad: TextureId: "+ID+" not found.", null);
		return false;
	}
	
	/// <summary>
	/// TextureAssetPath must be at least as long as TexturePath. The method returns true even when
	/// the load yields null.
	/// </summary>
	bool LoadTexture(int idx)
	{
		if (TexturePath[idx] == null)
		{
			TexturePath[idx] = AssetBundleManager.LoadAssetWithDependencies(this, TextureAssetPath[idx], true) as Texture2D;
		}

		Texture = TexturePath[idx];
		return true;
	}
}
