/*
 * Double-precision quaternion that carries rotations between the matrix types and Unity.
 * FromMatrix turns a rotation matrix into a quaternion, Matrix3 turns one back, and Slerp blends
 * two. FromMatrix and Slerp normalize their results before returning them.
 */
using System;
using UnityEngine;

namespace AchievementsAndAds
{
	/// <summary>
	/// Double-precision rotation stored as a unit quaternion (W, X, Y, Z).
	/// </summary>
	public struct Orientation
	{
		public double W;
		public double X;
		public double Y;
		public double Z;

		public Orientation(double w, double x, double y, double z)
		{
			W = w;
			X = x;
			Y = y;
			Z = z;
		}

		/// <summary>
		/// The fields are mapped by name from Unity's x, y, z, w order, and AsQuaternion maps them
		/// back the same way.
		/// </summary>
		public Orientation(Quaternion q)
		{
			W = q.w;
			X = q.x;
			Y = q.y;
			Z = q.z;
		}

		public static Orientation Identity { get { return new Orientation(1.0, 0.0, 0.0, 0.0); } }

		/// <summary>Rotation of the orthonormal matrix m.</summary>
		public static Orientation FromMatrix(double m11, double m12, double m13, double m21, double m22, double m23, double m31, double m32, double m33)
		{
			Orientation q;
			double trace = m11 + m22 + m33;
			// Each branch divides by an s built from the largest of the trace and the three
			// diagonal elements, which keeps s well away from zero. The identity has trace 3 and s
			// = 4, giving (1, 0, 0, 0); a half turn about X, diag(1, -1, -1), takes the second
			// branch with s = 4 and gives (0, 1, 0, 0).
			if (trace > 0.0)
			{
				double s = Math.Sqrt(trace + 1.0) * 2.0;
				q = new Orientation(0.25 * s, (m32 - m23) / s, (m13 - m31) / s, (m21 - m12) / s);
			}
			else if (m11 > m22 && m11 > m33)
			{
				double s = Math.Sqrt(1.0 + m11 - m22 - m33) * 2.0;
				q = new Orientation((m32 - m23) / s, 0.25 * s, (m12 + m21) / s, (m13 + m31) / s);
			}
			else if (m22 > m33)
			{
				double s = Math.Sqrt(1.0 + m22 - m11 - m33) * 2.0;
				q = new Orientation((m13 - m31) / s, (m12 + m21) / s, 0.25 * s, (m23 + m32) / s);
			}
			else
			{
				double s = Math.Sqrt(1.0 + m33 - m11 - m22) * 2.0;
				q = new Orientation((m21 - m12) / s, (m13 + m31) / s, (m23 + m32) / s, 0.25 * s);
			}
			q.Normalize();
			return q;
		}

		public static Orientation FromMatrix(DoubleMatrix3 m)
		{
			return FromMatrix(m.M11, m.M12, m.M13, m.M21, m.M22, m.M23, m.M31, m.M32, m.M33);
		}

		public static Orientation A(DoubleMatrix3 m)
		{
			return FromMatrix(m);
		}

		public static Orientation A(ref DoubleMatrix3 m, out Orientation result)
		{
			result = FromMatrix(m);
			return result;
		}

		public void Normalize()
		{
			double length = Math.Sqrt(W * W + X * X + Y * Y + Z * Z);
			if (length > 0.0)
			{
				W /= length;
				X /= length;
				Y /= length;
				Z /= length;
			}
			else
			{
				// A zero quaternion becomes the identity instead of being divided by zero.
				W = 1.0;
			}
		}

		/// <summary>Spherical blend from a (t = 0) to b (t = 1) along the shorter arc.</summary>
		public static Orientation Slerp(Orientation a, Orientation b, double t)
		{
			double dot = a.W * b.W + a.X * b.X + a.Y * b.Y + a.Z * b.Z;
			// q and -q are the same rotation, so flipping b when the dot product is negative makes
			// the blend take the shorter arc.
			if (dot < 0.0)
			{
				dot = -dot;
				b = new Orientation(-b.W, -b.X, -b.Y, -b.Z);
			}
			double wa = 1.0 - t;
			double wb = t;
			// Near-parallel inputs keep the linear weights, since sin(angle) would be close to
			// zero. Example: t = 0.5 from the identity to a quarter turn about Z gives dot 0.7071,
			// angle pi/4, both weights 0.5412, and (0.9239, 0, 0, 0.3827), an eighth turn.
			if (dot < 0.9995)
			{
				double angle = Math.Acos(dot);
				double sin = Math.Sin(angle);
				wa = Math.Sin((1.0 - t) * angle) / sin;
				wb = Math.Sin(t * angle) / sin;
			}
			Orientation r = new Orientation(a.W * wa + b.W * wb, a.X * wa + b.X * wb, a.Y * wa + b.Y * wb, a.Z * wa + b.Z * wb);
			r.Normalize();
			return r;
		}

		public Quaternion AsQuaternion()
		{
			return new Quaternion((float)X, (float)Y, (float)Z, (float)W);
		}

		public Quaternion A()
		{
			return AsQuaternion();
		}

		public Quaternion Real()
		{
			return AsQuaternion();
		}

		public override string ToString()
		{
			return "(" + W + ", " + X + ", " + Y + ", " + Z + ")";
		}
	}
}
