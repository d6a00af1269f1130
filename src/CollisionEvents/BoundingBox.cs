/*
 * Axis-aligned box held as Min and Max corners. It can be built around a set of points, can list
 * its eight corners into a caller-supplied or pooled array, and can be tested against another box
 * or a line segment.
 */
using System;
using Signals;

namespace CollisionEvents
{
	/// <summary>
	/// Axis-aligned box.
	/// </summary>
	public struct BoundingBox
	{
		public Series Min;
		public Series Max;

		/// <summary>Pool of 8-corner arrays for GetCorners.</summary>
		public static readonly ObjectPool<Series[]> CornerPool = new ObjectPool<Series[]>(() => new Series[8]);

		public BoundingBox(Series min, Series max)
		{
			Min = min;
			Max = max;
		}

		public void GetCorners(Series[] corners)
		{
			for (int i = 0; i < 8; i++)
			{
				// Bits 0, 1 and 2 of i pick Max over Min for X, Y and Z; i = 5 (binary 101) gives
				// (Max.X, Min.Y, Max.Z). corners needs at least eight slots.
				corners[i] = new Series((i & 1) == 0 ? Min.X : Max.X, (i & 2) == 0 ? Min.Y : Max.Y, (i & 4) == 0 ? Min.Z : Max.Z);
			}
		}

		public static BoundingBox FromPoints(Series[] points)
		{
			// With no points the loop never runs and the box is inverted, with Min at
			// double.MaxValue above Max at double.MinValue.
			Series min = new Series(double.MaxValue, double.MaxValue, double.MaxValue);
			Series max = new Series(double.MinValue, double.MinValue, double.MinValue);
			foreach (Series p in points)
			{
				min = new Series(Math.Min(min.X, p.X), Math.Min(min.Y, p.Y), Math.Min(min.Z, p.Z));
				max = new Series(Math.Max(max.X, p.X), Math.Max(max.Y, p.Y), Math.Max(max.Z, p.Z));
			}
			return new BoundingBox(min, max);
		}

		public bool Overlaps(ref BoundingBox other)
		{
			// Uses >= and <=, so boxes that only share a face count as overlapping.
			return Max.X >= other.Min.X && Min.X <= other.Max.X && Max.Y >= other.Min.Y && Min.Y <= other.Max.Y && Max.Z >= other.Min.Z && Min.Z <= other.Max.Z;
		}

		/// <summary>True when the segment from origin to origin + delta touches the box (slab test).</summary>
		public bool SegmentIntersect(ref Series origin, ref Series delta)
		{
			double enter = 0.0;
			double exit = 1.0;
			for (int axis = 0; axis < 3; axis++)
			{
				double o = axis == 0 ? origin.X : (axis == 1 ? origin.Y : origin.Z);
				double d = axis == 0 ? delta.X : (axis == 1 ? delta.Y : delta.Z);
				double lo = axis == 0 ? Min.X : (axis == 1 ? Min.Y : Min.Z);
				double hi = axis == 0 ? Max.X : (axis == 1 ? Max.Y : Max.Z);
				// A delta component under 1e-12 is treated as parallel to that slab, and the
				// segment misses unless its origin lies between the two planes.
				if (Math.Abs(d) < 1e-12)
				{
					if (o < lo || o > hi)
					{
						return false;
					}
					continue;
				}
				double t1 = (lo - o) / d;
				double t2 = (hi - o) / d;
				if (t1 > t2)
				{
					double t = t1;
					t1 = t2;
					t2 = t;
				}
				// enter and exit start at 0 and 1, which limits hits to the segment itself.
				// Example: origin (-1, 0.5, 0.5), delta (2, 0, 0) and the unit box give t from 0.5
				// to 1 on X, so enter is 0.5, exit is 1, and the test reports a hit.
				enter = Math.Max(enter, t1);
				exit = Math.Min(exit, t2);
				if (enter > exit)
				{
					return false;
				}
			}
			return true;
		}
	}
}
