/*
 * Replaces one texture with another across every material held by this object's MaterialSwitcher
 * components, and records the texture now in use in OriginalTexture.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent( typeof(MaterialSwitcher) )]	// run after a materialswitcher
[ObfuscatorSkipMonoBehaviour]
public class TextureSwitcher : MonoBehaviour
{
	public string PropertyName = "_MainTex";
	public Texture OriginalTexture;
	public List<Texture> Textures;
	
	protected MaterialSwitcher[] MaterialSwitchers;
	
	/// <summary>
	/// Example: with Textures [A,B] and A current, SwapTexture(1) puts B into every slot holding A,
	/// and SwapTexture(0) then puts A back. Choosing the current texture does nothing.
	/// </summary>
	public void SwapTexture( int idx )
	{
		if (MaterialSwitchers == null)
		{
			MaterialSwitchers = gameObject.GetComponents<MaterialSwitcher>();
		}
		
		if ( (idx < 0) || (idx >= Textures.Count) )
		{
			Client.Logger.Error("TextureSwitcher: invalid idx");
			return;
		}
		
		Texture newTexture = Textures[idx];
		if (OriginalTexture == newTexture)
		{
			return;
		}

		foreach (MaterialSwitcher matSw in MaterialSwitchers)
		{
			foreach (Material mat in matSw.Materials)
			{
				if (mat != null)
				{
					if (mat.HasProperty(PropertyName))
					{
						Texture tex = mat.GetTexture(PropertyName);
						if (tex == OriginalTexture)
						{
							// Set the old texture to the new one
							mat.SetTexture(PropertyName, newTexture);
						}
					}
				}
			}
		}
		
		OriginalTexture = newTexture;
	}
	
}
