// Stand-in for the Unity engine: textures; pixels are kept in memory, nothing is uploaded or shown.
using System;

namespace UnityEngine
{
	public class Texture : Object
	{
		public virtual int width { get; protected set; }

		public virtual int height { get; protected set; }

		public FilterMode filterMode { get; set; }

		public TextureWrapMode wrapMode { get; set; }
	}

	// Stand-in for the Unity engine: how a texture repeats past its edge.
	public enum TextureWrapMode
	{
		Repeat = 0,
		Clamp = 1
	}

	// Stand-in for the Unity engine: a texture with readable pixels (a placeholder when loaded from an image file).
	public class Texture2D : Texture
	{
		private Color32[] pixels;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.ARGB32, true)
		{
		}

		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			this.width = width;
			this.height = height;
			this.format = format;
			this.pixels = new Color32[Math.Max(0, width * height)];
		}

		public TextureFormat format { get; private set; }

		public Color32[] GetPixels32()
		{
			return (Color32[])this.pixels.Clone();
		}

		public Color32[] GetPixels32(int miplevel)
		{
			return this.GetPixels32();
		}

		public Color[] GetPixels()
		{
			return Array.ConvertAll(this.pixels, p => (Color)p);
		}

		public void SetPixels32(Color32[] colors)
		{
			Array.Copy(colors, this.pixels, Math.Min(colors.Length, this.pixels.Length));
		}

		public void SetPixels(Color[] colors)
		{
			this.SetPixels(0, 0, this.width, this.height, colors);
		}

		// Writes a block of pixels, row by row from the bottom, as the engine does.
		public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
		{
			for (int row = 0; row < blockHeight; row++)
			{
				for (int col = 0; col < blockWidth; col++)
				{
					int tx = x + col;
					int ty = y + row;
					int source = row * blockWidth + col;
					if (tx >= 0 && ty >= 0 && tx < this.width && ty < this.height && source < colors.Length)
					{
						this.pixels[ty * this.width + tx] = colors[source];
					}
				}
			}
		}


		public bool Resize(int newWidth, int newHeight, TextureFormat newFormat, bool hasMipMap)
		{
			this.width = newWidth;
			this.height = newHeight;
			this.format = newFormat;
			this.pixels = new Color32[Math.Max(0, newWidth * newHeight)];
			return true;
		}

		public void Apply()
		{
		}

		public void Apply(bool updateMipmaps)
		{
		}

		public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
		{
		}
	}

	// Stand-in for the Unity engine: a render target (size only; nothing is rendered into it).
	public class RenderTexture : Texture
	{
		public RenderTexture(int width, int height, int depth)
		{
			this.width = width;
			this.height = height;
			this.depth = depth;
		}

		public int depth { get; private set; }

		public static RenderTexture GetTemporary(int width, int height, int depthBuffer)
		{
			return new RenderTexture(width, height, depthBuffer);
		}

		public static void ReleaseTemporary(RenderTexture temp)
		{
			if (temp)
			{
				temp.DestroyNow();
			}
		}

		public void DiscardContents()
		{
		}

		public void MarkRestoreExpected()
		{
		}
	}
}
