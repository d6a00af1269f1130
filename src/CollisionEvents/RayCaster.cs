using AchievementsAndAds;
using Signals;

namespace CollisionEvents
{
	/// <summary>
	/// Ray cast against a convex shape: the overlap test is run on pieces of the ray, halving the
	/// step each time, to find the first point where it enters the shape.
	/// </summary>
	public static class RayCaster
	{
		private const int Refinements = 40;

		/// <summary>The segment from Start to End as a convex shape (world frame).</summary>
		private class Segment : JShape
		{
			public Series Start;
			public Series End;

			public void SupportMapping(ref Series direction, out Series result)
			{
				result = Series.Dot(ref End, ref direction) > Series.Dot(ref Start, ref direction) ? End : Start;
			}

			public void SupportCenter(out Series center)
			{
				center = (Start + End) * 0.5;
			}
		}

		/// <summary>
		/// True when the segment origin..origin+delta meets the shape; fraction is where along the
		/// segment (0..1) it enters and normal the unit surface normal there, facing the ray start.
		/// </summary>
		public static bool Raycast(JShape shape, ref DoubleMatrix3 orientation, ref DoubleMatrix3 inverseOrientation, ref Series position, ref Series origin, ref Series delta, out double fraction, out Series normal)
		{
			fraction = double.MaxValue;
			normal = Series.Zero;
			Segment segment = new Segment();
			DoubleMatrix3 identity = DoubleMatrix3.Identity;
			Series zero = Series.Zero;
			Series point;
			double penetration;

			segment.Start = origin;
			segment.End = origin + delta;
			if (!CollisionDetector.Detect(shape, segment, ref orientation, ref identity, ref position, ref zero, out point, out normal, out penetration))
			{
				return false;
			}
			double low = 0.0;
			double high = 1.0;
			segment.End = origin;
			if (CollisionDetector.Detect(shape, segment, ref orientation, ref identity, ref position, ref zero, out point, out normal, out penetration))
			{
				high = 0.0;
			}
			else
			{
				for (int i = 0; i < Refinements; i++)
				{
					double middle = (low + high) * 0.5;
					segment.End = origin + delta * middle;
					if (CollisionDetector.Detect(shape, segment, ref orientation, ref identity, ref position, ref zero, out point, out normal, out penetration))
					{
						high = middle;
					}
					else
					{
						low = middle;
					}
				}
			}
			fraction = high;

			// Depth test at the entry point; its normal points from the ray into the shape, so it
			// is turned round to face the ray.
			segment.End = origin + delta * high;
			CollisionDetector.Detect(shape, segment, ref orientation, ref identity, ref position, ref zero, out point, out normal, out penetration);
			normal = -normal;
			if (normal.LengthSquared() < 1e-20)
			{
				normal = -delta;
			}
			normal.Normalize();
			return true;
		}
	}
}
