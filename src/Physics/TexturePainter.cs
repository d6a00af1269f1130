/*
 * Composites smaller Texture2D images onto one target texture in sessions. Start resets the
 * statistics and can copy in a full starting image. Each Paste logs a History entry, then either
 * writes pixels straight through SetPixels or blends them pixel by pixel into a Color32 buffer.
 * Apply flushes the buffer and uploads the texture. SetMode is the one place where the painter
 * moves between direct writes and the buffer, so buffered work is copied back before a native
 * write or the final Apply. Start must run before Paste, because only Reset creates the History
 * list that Paste and SetMode add to.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace Physics{

	//provides compositing functions for Texture2D
	public sealed class TexturePainter{

		/// <summary>
		/// Target of every write. The constructor sets it once and nothing replaces it, so one
		/// painter serves one texture across many sessions.
		/// </summary>
		private UnityEngine.Texture2D texture;
		/// <summary>
		/// Color32 copy of the whole target, bottom row first, indexed as x + y * texture.width. It
		/// is non-null only while mode is Buffered.
		/// </summary>
		private UnityEngine.Color32[] buffer;
		/// <summary>
		/// Starts as Idle, the default enum value, so the first paste always goes through SetMode
		/// and either loads or clears the buffer.
		/// </summary>
		private PaintMode mode;
		private PaintStats stats;

		//constructor takes texture to draw to
		public TexturePainter(UnityEngine.Texture2D target)
		{
			texture = target; 
		}

		private enum PaintMode
		{
			Idle, 
			Native, 
			Buffered
		}

		/// <summary>
		/// Diagnostic counters for one session. They only feed ToString and have no effect on how
		/// pixels are written.
		/// </summary>
		private struct PaintStats
		{
			public int ModeChanges;
			public int HandWrittenPixels;
			public int NativelyWrittenPixels;
			/// <summary>
			/// Three counters packed into the x, y and z components of a Vector3, incremented by
			/// the per-pixel blend passes.
			/// </summary>
			public UnityEngine.Vector3 BlendUseCounts;
			public List<string> History;
			public void Reset()
			{
				this.ModeChanges = 0;
				this.HandWrittenPixels = 0;
				this.NativelyWrittenPixels = 0;
				this.BlendUseCounts = UnityEngine.Vector3.zero;
				this.History = new List<string>();
				
			}
			
			public override string ToString()
			{
				string text = string.Empty;
				foreach (string value in this.History)
				{
					text = text + "\n\t" + value;
				}
				return "ModeChanges: " + this.ModeChanges + "\nHandWrittenPixels: " + this.HandWrittenPixels + "\nNativelyWrittenPixels: " + this.NativelyWrittenPixels + "\nNumberOfUsesPerBlendMethod: " + this.BlendUseCounts + "\nHistory:" + text;
			}
		}

		//denotes the 3 different blending methods available
		public enum BlendType
		{
			Overwrite,
			BlendColor,
			BlendAll
		}

		//describes blending method in plain text as Dictionary
		public System.Collections.Generic.Dictionary<BlendType, string> BlendNames = new Dictionary<BlendType, string>(3)
		{
			{ 
				BlendType.Overwrite, 
				BlendLabels[0]
			}, 
			{ 
				BlendType.BlendColor, 
				BlendLabels[1]
			}, 
			{ 
				BlendType.BlendAll, 
				BlendLabels[2]
			}
		};

		//describes blending method in plain test as List<string>
		public static System.Collections.Generic.List<string> BlendLabels = new List<string>
		{
			"Overwrite all", 
			"Blend color by source alpha", 
			"Blend all by source alpha"
		};

		/// <summary>
		/// Per-pixel operation chosen by Paste. It reads source and updates target in place, so
		/// target must refer to an element of buffer for the change to stick.
		/// </summary>
		private delegate void BlendMethod(ref UnityEngine.Color32 source, ref UnityEngine.Color32 target);

		//use this to initialize a compositing session
		//current "composited texture" will be taken from initialContent
		public void Start(UnityEngine.Texture2D initialContent = null)
		{
			// Clearing the buffer and setting mode directly, without SetMode, throws away any
			// buffered pixels from an earlier session that was never applied.
			this.buffer = null;
			this.stats.Reset();
			this.mode = PaintMode.Idle;
			if (initialContent != null)
			{
				// GetPixels32 and SetPixels32 work on the whole image, so initialContent must have
				// the same width and height as the target.
				this.texture.SetPixels32(initialContent.GetPixels32());
				this.stats.NativelyWrittenPixels += initialContent.width * initialContent.height;
			}
		}
		
		//use this to assure all operations have been taken into account
		//also clears internal buffer and unnecessary references
		public void Apply(bool updateMipmaps = false)
		{
			// An Idle painter has nothing pending, so the texture is not uploaded again.
			if (this.mode == PaintMode.Idle)
			{
				return;
			}
			// Offset 0 appends the mode entry at the end of History, after the last paste.
			this.SetMode(PaintMode.Idle, 0);
			if (updateMipmaps)
			{
				this.texture.Apply(true);
			}
			else
			{
				this.texture.Apply();
			}
		}

		//blends toCopy at leftPos/topPos, using method denoted by blendType
		public void Paste(UnityEngine.Texture2D toCopy, int leftPos, int topPos, BlendType blendType)
		{
			// Logged before the paste runs, so SetMode, called with offset -1, inserts its mode
			// entry just ahead of this line and History reads as mode change, then paste.
			this.stats.History.Add((toCopy.name ?? "[noname]") + " / " + this.BlendNames[blendType]);
			switch (blendType)
			{
			case BlendType.Overwrite:
				this.OverwriteAt(toCopy, leftPos, topPos);
				break;
			case BlendType.BlendColor:
				// Only the two 32-bit formats with an alpha channel get alpha-aware blending. Any
				// other format falls back to BlendOpaque, which forces alpha to 255.
				if (this.texture.format == UnityEngine.TextureFormat.ARGB32 || this.texture.format == UnityEngine.TextureFormat.RGBA32)
				{
					this.Blend(toCopy, leftPos, topPos, new BlendMethod(this.BlendKeepAlpha));
				}
				else
				{
					this.Blend(toCopy, leftPos, topPos, new BlendMethod(this.BlendOpaque));
				}
				break;
			case BlendType.BlendAll:
				if (this.texture.format == UnityEngine.TextureFormat.ARGB32 || this.texture.format == UnityEngine.TextureFormat.RGBA32)
				{
					this.Blend(toCopy, leftPos, topPos, new BlendMethod(this.BlendWithAlpha));
				}
				else
				{
					this.Blend(toCopy, leftPos, topPos, new BlendMethod(this.BlendOpaque));
				}
				break;
			default:
				return;
			}
		}

		//"simple" blend-copy function, overwrites target completely
		private void OverwriteAt(UnityEngine.Texture2D toCopy, int leftPos, int topPos)
		{
			// SetPixels writes the whole rectangle at once, source alpha included, with no
			// clipping, so the source must lie inside the target.
			int top = this.FlipTop(topPos, toCopy);
			this.SetMode(PaintMode.Native, -1);
			this.texture.SetPixels(leftPos, top, toCopy.width, toCopy.height, toCopy.GetPixels());
			this.stats.NativelyWrittenPixels += toCopy.width * toCopy.height;
		}

		//actual blending function, uses blender to blend toCopy to texture
		private void Blend(UnityEngine.Texture2D toCopy, int leftPos, int topPos, BlendMethod blender)
		{
			// Switching to Buffered first ensures buffer holds the current texture, including any
			// native writes made earlier in the session.
			this.SetMode(PaintMode.Buffered, -1);
			int top = this.FlipTop(topPos, toCopy);
			int width = this.texture.width;
			int sourceWidth = toCopy.width;
			int height = toCopy.height;
			UnityEngine.Color32[] pixels = toCopy.GetPixels32();
			for (int i = 0; i < height; i++)
			{
				for (int j = 0; j < sourceWidth; j++)
				{
					int sourceIndex = j + i * sourceWidth;
					// Example: target width 256, leftPos 10, top 214, j 3, i 2 gives 13 + 216 *
					// 256 = 55309. There is no clipping, so leftPos plus the source width must not
					// exceed the target width, and top plus the source height must not exceed its
					// height.
					int targetIndex = leftPos + j + (top + i) * width;
					blender(ref pixels[sourceIndex], ref this.buffer[targetIndex]);
				}
			}
			this.stats.BlendUseCounts.x++;
			this.stats.HandWrittenPixels += sourceWidth * height;
		}

		//blends according to toCopyColor = color * (sourceColorAlpha) + targetColor * (1 - sourceColorAlpha), result is opaque
		private void BlendOpaque(UnityEngine.Texture2D toCopy, int leftPos, int topPos)
		{
			this.SetMode(PaintMode.Buffered, -1);
			int top = this.FlipTop(topPos, toCopy);
			int width = this.texture.width;
			int sourceWidth = toCopy.width;
			int height = toCopy.height;
			UnityEngine.Color32[] pixels = toCopy.GetPixels32();
			for (int i = 0; i < height; i++)
			{
				for (int j = 0; j < sourceWidth; j++)
				{
					int sourceIndex = j + i * sourceWidth;
					int targetIndex = leftPos + j + (top + i) * width;
					this.BlendOpaque(ref pixels[sourceIndex], ref this.buffer[targetIndex]);
				}
			}
			this.stats.BlendUseCounts.x++;
			this.stats.HandWrittenPixels += sourceWidth * height;
		}

		//blends according to toCopyColor = color * (sourceColorAlpha) + targetColor * (1 - sourceColorAlpha)
		private void BlendOpaque(ref UnityEngine.Color32 source, ref UnityEngine.Color32 target)
		{
			// Integer arithmetic with truncation. Source (200,0,0,128) over target (0,0,100) gives
			// inverseAlpha 127, r = 25600 / 255 = 100 and b = 12700 / 255 = 49. Each sum stays
			// within 0..255 because the two weights add up to 255.
			int inverseAlpha = (Byte)(255 - source.a);
			target.r = (Byte)(source.r * source.a / 255 + target.r * inverseAlpha / 255);
			target.g = (Byte)(source.g * source.a / 255 + target.g * inverseAlpha / 255);
			target.b = (Byte)(source.b * source.a / 255 + target.b * inverseAlpha / 255);
			// The written alpha is always opaque, which matches targets whose format has no alpha
			// channel.
			target.a = 255;
		}

		//blends according to toCopyColor = color * (sourceColorAlpha) + targetColor * (1 - sourceColorAlpha), retains alpha channel
		private void BlendKeepAlpha(UnityEngine.Texture2D toCopy, int leftPos, int topPos)
		{
			this.SetMode(PaintMode.Buffered, -1);
			int top = this.FlipTop(topPos, toCopy);
			int width = this.texture.width;
			int sourceWidth = toCopy.width;
			int height = toCopy.height;
			UnityEngine.Color32[] pixels = toCopy.GetPixels32();
			for (int i = 0; i < height; i++)
			{
				for (int j = 0; j < sourceWidth; j++)
				{
					int sourceIndex = j + i * sourceWidth;
					int targetIndex = leftPos + j + (top + i) * width;
					this.BlendKeepAlpha(ref pixels[sourceIndex], ref this.buffer[targetIndex]);
				}
			}
			this.stats.BlendUseCounts.y++;
			this.stats.HandWrittenPixels += sourceWidth * height;
		}

		//blends according to toCopyColor = color * (sourceColorAlpha) + targetColor * (1 - sourceColorAlpha), retains alpha channel
		private void BlendKeepAlpha(ref UnityEngine.Color32 source, ref UnityEngine.Color32 target)
		{
			// Same color formula as BlendOpaque, but target.a is never written, so the target
			// keeps its own transparency.
			int inverseAlpha = (Byte)(255 - source.a);
			target.r = (Byte)(source.r * source.a / 255 + target.r * inverseAlpha / 255);
			target.g = (Byte)(source.g * source.a / 255 + target.g * inverseAlpha / 255);
			target.b = (Byte)(source.b * source.a / 255 + target.b * inverseAlpha / 255);
		}

		//blends according to toCopyColor = color * (sourceColorAlpha) + targetColor * (1 - sourceColorAlpha), blends alpha
		private void BlendWithAlpha(UnityEngine.Texture2D toCopy, int leftPos, int topPos)
		{
			this.SetMode(PaintMode.Buffered, -1);
			int top = this.FlipTop(topPos, toCopy);
			int width = this.texture.width;
			int sourceWidth = toCopy.width;
			int height = toCopy.height;
			UnityEngine.Color32[] pixels = toCopy.GetPixels32();
			for (int i = 0; i < height; i++)
			{
				for (int j = 0; j < sourceWidth; j++)
				{
					int sourceIndex = j + i * sourceWidth;
					int targetIndex = leftPos + j + (top + i) * width;
					this.BlendWithAlpha(ref pixels[sourceIndex], ref this.buffer[targetIndex]);
				}
			}
			this.stats.BlendUseCounts.z++;
			this.stats.HandWrittenPixels += sourceWidth * height;
		}

		//blends according to toCopyColor = color * (sourceColorAlpha) + targetColor * (1 - sourceColorAlpha), blends alpha
		private void BlendWithAlpha(ref UnityEngine.Color32 source, ref UnityEngine.Color32 target)
		{
			// Alpha is blended with the same weights. Source alpha 128 over target alpha 0 gives
			// 128 * 128 / 255 = 64, so a half-transparent paste onto an empty area ends up about a
			// quarter opaque.
			int inverseAlpha = (Byte)(255 - source.a);
			target.r = (Byte)(source.r * source.a / 255 + target.r * inverseAlpha / 255);
			target.g = (Byte)(source.g * source.a / 255 + target.g * inverseAlpha / 255);
			target.b = (Byte)(source.b * source.a / 255 + target.b * inverseAlpha / 255);
			target.a = (Byte)(source.a * source.a / 255 + target.a * inverseAlpha / 255);
		}

		//use this to write blending output
		//necessary to be sure that further blend functions won't break output
		private void SetMode(PaintMode newMode, int historyOffset = -1)
		{
			// Transitions act only on a real change. Several blend pastes in a row stay in
			// Buffered and share one GetPixels32 and one later SetPixels32.
			if (this.mode != newMode)
			{
				// Offset -1 puts the entry before the most recent History line, which Paste has
				// just added.
				this.stats.History.Insert(this.stats.History.Count + historyOffset, "MODE: " + newMode.ToString(string.Empty));
				switch (this.mode)
				{
				case PaintMode.Buffered:
					switch (newMode)
					{
					case PaintMode.Idle:
					case PaintMode.Native:
						// Leaving Buffered is the only path that writes the buffer back to the
						// texture. Skipping it would lose every blended pixel.
						this.texture.SetPixels32(this.buffer);
						this.buffer = null;
						break;
					}
					break;
				case PaintMode.Native:
					switch (newMode)
					{
					case PaintMode.Buffered:
						// Entering Buffered reads the texture's current pixels, so earlier native
						// writes stay underneath the blends.
						this.buffer = this.texture.GetPixels32();
						break;
					case PaintMode.Idle:
						this.buffer = null;
						break;
					}
					break;
				case PaintMode.Idle:
					switch (newMode)
					{
					case PaintMode.Buffered:
						this.buffer = this.texture.GetPixels32();
						break;
					case PaintMode.Native:
						this.buffer = null;
						break;
					}
					break;
				}
				this.mode = newMode;
				this.stats.ModeChanges++;
			}
		}

		//inverts texture height position of toCopy
		//textures are upside down in compositing session
		private int FlipTop(int topPos, UnityEngine.Texture2D toCopy)
		{
			// Example: target height 256, topPos 10 and source height 32 give 256 - 10 - 32 = 214,
			// the bottom row of the pasted area counted from the bottom of the texture.
			return this.texture.height - topPos - toCopy.height;
		}
	}
}
