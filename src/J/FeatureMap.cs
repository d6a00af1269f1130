using System;
using AchievementsAndAds;
using UnityEngine;

namespace J
{
	/// <summary>
	/// A grid of colours laid over the ground (world X and Z), read at a world position.
	/// </summary>
	public class FeatureMap
	{
		private readonly Color[] pixels;
		private readonly int width;
		private readonly int height;
		private readonly double minX;
		private readonly double minZ;
		private readonly double cellSize;

		public FeatureMap(Color[] pixels, int width, int height, double minX, double minZ, double cellSize)
		{
			this.pixels = pixels;
			this.width = width;
			this.height = height;
			this.minX = minX;
			this.minZ = minZ;
			this.cellSize = cellSize;
		}

		/// <summary>
		/// Colour at the position; false when it lies outside the map. With interpolate the four
		/// nearest cells are blended, otherwise the cell containing it is taken.
		/// </summary>
		public bool A(DoubleVector3 position, out Color color, bool interpolate)
		{
			color = new Color(0f, 0f, 0f, 0f);
			double u = (position.X - minX) / cellSize;
			double v = (position.Z - minZ) / cellSize;
			if (u < 0.0 || v < 0.0 || u >= width || v >= height)
			{
				return false;
			}
			if (!interpolate)
			{
				color = pixels[(int)v * width + (int)u];
				return true;
			}
			double fu = Math.Max(0.0, u - 0.5);
			double fv = Math.Max(0.0, v - 0.5);
			int x0 = Math.Min((int)fu, width - 1);
			int y0 = Math.Min((int)fv, height - 1);
			int x1 = Math.Min(x0 + 1, width - 1);
			int y1 = Math.Min(y0 + 1, height - 1);
			float tx = (float)(fu - x0);
			float ty = (float)(fv - y0);
			Color top = Blend(pixels[y0 * width + x0], pixels[y0 * width + x1], tx);
			Color bottom = Blend(pixels[y1 * width + x0], pixels[y1 * width + x1], tx);
			color = Blend(top, bottom, ty);
			return true;
		}

		private static Color Blend(Color a, Color b, float t)
		{
			return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
		}
	}
}
