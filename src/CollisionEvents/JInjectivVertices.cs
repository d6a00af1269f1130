/*
 * Defines a convex shape only by its support mapping, which returns the shape's farthest point in
 * a given local direction. The default bounding box asks for six such points, one for each signed
 * world axis, and does the rotation needed for each.
 */
using System;
using AchievementsAndAds;
using Signals;

namespace CollisionEvents
{
	/// <summary>
	/// Shape of an instrument, queried through its support mapping.
	/// </summary>
	public abstract class JInjectivVertices : CollisionShape, JShape
	{
		public abstract void SupportMapping(ref Series direction, out Series result);

		/// <summary>
		/// The default center is the local origin; override it when the shape is not centred there.
		/// </summary>
		public virtual void SupportCenter(out Series center)
		{
			center = Series.Zero;
		}

		/// <summary>Box around the shape turned by orientation (not moved).</summary>
		public virtual void GetBoundingBox(ref DoubleMatrix3 orientation, out BoundingBox box)
		{
			double[] min = new double[3];
			double[] max = new double[3];
			for (int axis = 0; axis < 3; axis++)
			{
				// Unit vector along the current world axis; sign then picks its negative or
				// positive direction.
				Series world = new Series(axis == 0 ? 1.0 : 0.0, axis == 1 ? 1.0 : 0.0, axis == 2 ? 1.0 : 0.0);
				for (int sign = -1; sign <= 1; sign += 2)
				{
					Series direction = world * sign;
					Series local;
					// Multiplying by the transpose of orientation takes the world direction into
					// the shape's local frame, which is where SupportMapping works.
					Series.TransposedTransform(ref direction, ref orientation, out local);
					Series point;
					SupportMapping(ref local, out point);
					// The support point is rotated back into world space, and its coordinate on
					// this axis gives the box's minimum (for sign -1) or maximum (for sign +1).
					Series.Transform(ref point, ref orientation, out point);
					double value = axis == 0 ? point.X : (axis == 1 ? point.Y : point.Z);
					if (sign < 0)
					{
						min[axis] = value;
					}
					else
					{
						max[axis] = value;
					}
				}
			}
			box = new BoundingBox(new Series(min[0], min[1], min[2]), new Series(max[0], max[1], max[2]));
		}
	}
}
