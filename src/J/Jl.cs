/*
 * Tests a segment against a box given by half extents, an offset and a rotation matrix, and gives
 * the box's enclosing bounds. Raycast shifts the segment by Offset and multiplies it by the matrix
 * from Rotation.d(). It then clips the range 0 to 1 against each pair of face planes and turns the
 * normal of the entry face back through Rotation.
 */
using System;
using AchievementsAndAds;

namespace J
{
	/// <summary>
	/// Box shape, optionally placed at an offset and rotation inside its collider.
	/// </summary>
	public class Jl : ColliderShape
	{
		public DoubleVector3 HalfSize;
		public DoubleVector3 Offset;
		public Matrix3 Rotation = Matrix3.Identity();

		public Jl(DoubleVector3 size)
		{
			HalfSize = size * 0.5;
		}

		public Jl(Jl shape, DoubleVector3 offset, Orientation rotation)
		{
			HalfSize = shape.HalfSize;
			Offset = shape.Offset + offset;
			Rotation = new Matrix3(rotation) * shape.Rotation;
		}

		public override bool Raycast(DoubleVector3 from, DoubleVector3 to, out double fraction, out DoubleVector3 normal)
		{
			Matrix3 inverse = Rotation.d();
			DoubleVector3 start = inverse * (from - Offset);
			DoubleVector3 delta = inverse * (to - from);
			double enter = 0.0;
			double exit = 1.0;
			int enterAxis = -1;
			double enterSign = 0.0;
			fraction = 0.0;
			normal = DoubleVector3.Zero;
			for (int axis = 0; axis < 3; axis++)
			{
				double s = start.A(axis);
				double d = delta.A(axis);
				double h = HalfSize.A(axis);
				if (Math.Abs(d) < 1e-12)
				{
					if (s < -h || s > h)
					{
						return false;
					}
					continue;
				}
				// Example: s = -3, d = 4, h = 1 gives t1 = 0.5 and t2 = 1.0, so the segment enters
				// through the -h face halfway along.
				double t1 = (-h - s) / d;
				double t2 = (h - s) / d;
				double sign = -1.0;
				if (t1 > t2)
				{
					double t = t1;
					t1 = t2;
					t2 = t;
					sign = 1.0;
				}
				// Only an entry after 0 records an axis, so a start inside the box keeps enterAxis
				// at -1 and fraction at 0.
				if (t1 > enter)
				{
					enter = t1;
					enterAxis = axis;
					enterSign = sign;
				}
				if (t2 < exit)
				{
					exit = t2;
				}
				if (enter > exit)
				{
					return false;
				}
			}
			fraction = enter;
			DoubleVector3 localNormal = DoubleVector3.Zero;
			if (enterAxis >= 0)
			{
				localNormal.A(enterAxis, enterSign);
			}
			else
			{
				localNormal = -delta;
				localNormal.Normalize();
			}
			normal = Rotation * localNormal;
			return true;
		}

		public override void GetLocalBounds(out DoubleVector3 center, out DoubleVector3 halfSize)
		{
			center = Offset;
			// Each bound sums one row's absolute entries times the half sizes, which encloses the
			// box at any rotation.
			halfSize = new DoubleVector3(
				Math.Abs(Rotation.M11) * HalfSize.X + Math.Abs(Rotation.M12) * HalfSize.Y + Math.Abs(Rotation.M13) * HalfSize.Z,
				Math.Abs(Rotation.M21) * HalfSize.X + Math.Abs(Rotation.M22) * HalfSize.Y + Math.Abs(Rotation.M23) * HalfSize.Z,
				Math.Abs(Rotation.M31) * HalfSize.X + Math.Abs(Rotation.M32) * HalfSize.Y + Math.Abs(Rotation.M33) * HalfSize.Z);
		}
	}
}
