using System;
using System.Collections.Generic;
using UnityEngine;
using Physics;

namespace CustomAvatar{
	[ObfuscatorSkipFields]
	[Serializable]
	[ObfuscatorSkipTypeName]
	public class TexturePatch
	{
		//texture condition test
		internal bool AffectsTexture(Texture2D texture)
		{
			if (AffectedTexture == texture)
			{
				return true;
			}
			// Throws if Variations was set to null after the constructor ran, for example by
			// deserialization.
			foreach (Texture2D current in Variations)
			{
				if (current == texture)
				{
					return true;
				}
			}
			return false;
		}
		
		//texture the patch applies to
		public Texture2D AffectedTexture;
		//further textures the patch applies to as well
		public List<Texture2D> Variations;
		//offset inside the texture to paint at
		public int Left;
		public int Top;
		public TexturePainter.BlendType BlendType;

		//make sure Variations is never null
		public TexturePatch()
		{
			// Only ensures a non-null list at construction. Later assignments can still set
			// Variations to null.
			if (this.Variations == null)
			{
				this.Variations = new List<Texture2D>();
			}
		}
	}
}
