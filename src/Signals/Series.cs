/*
 * A mutable double-precision three-component vector with length, normalising and arithmetic. The
 * arithmetic comes both as operators returning new values and as static methods taking ref
 * arguments and writing an out result, which spares copying the struct on each call. Transform and
 * TransposedTransform apply a DoubleMatrix3 or its transpose.
 */
using System;
using AchievementsAndAds;

namespace Signals
{
	/// <summary>
	/// Double-precision 3-vector of the collision system.
	/// </summary>
	public struct Series
	{
		public double X;
		public double Y;
		public double Z;

		public Series(double x, double y, double z)
		{
			X = x;
			Y = y;
			Z = z;
		}

		public static Series Zero { get { return new Series(0.0, 0.0, 0.0); } }

		public double LengthSquared()
		{
			return X * X + Y * Y + Z * Z;
		}

		public double Length()
		{
			return Math.Sqrt(LengthSquared());
		}

		public void Normalize()
		{
			// A zero vector is left as it is; (3, 0, 4) has length 5 and becomes (0.6, 0, 0.8).
			double length = Length();
			if (length > 0.0)
			{
				X /= length;
				Y /= length;
				Z /= length;
			}
		}

		public static void Add(ref Series a, ref Series b, out Series result)
		{
			result = new Series(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
		}

		public static void Subtract(ref Series a, ref Series b, out Series result)
		{
			result = new Series(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
		}

		public static void Multiply(ref Series a, double s, out Series result)
		{
			result = new Series(a.X * s, a.Y * s, a.Z * s);
		}

		public static void Negate(ref Series a, out Series result)
		{
			result = new Series(-a.X, -a.Y, -a.Z);
		}

		public static double Dot(ref Series a, ref Series b)
		{
			return a.X * b.X + a.Y * b.Y + a.Z * b.Z;
		}

		public static void Cross(ref Series a, ref Series b, out Series result)
		{
			// Example: (1, 0, 0) crossed with (0, 1, 0) gives (0, 0, 1).
			result = new Series(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
		}

		/// <summary>result = m * v</summary>
		public static void Transform(ref Series v, ref DoubleMatrix3 m, out Series result)
		{
			result = new Series(
				m.M11 * v.X + m.M12 * v.Y + m.M13 * v.Z,
				m.M21 * v.X + m.M22 * v.Y + m.M23 * v.Z,
				m.M31 * v.X + m.M32 * v.Y + m.M33 * v.Z);
		}

		/// <summary>result = transpose(m) * v</summary>
		public static void TransposedTransform(ref Series v, ref DoubleMatrix3 m, out Series result)
		{
			// For an orthonormal rotation matrix the transpose is its inverse, so this undoes
			// Transform.
			result = new Series(
				m.M11 * v.X + m.M21 * v.Y + m.M31 * v.Z,
				m.M12 * v.X + m.M22 * v.Y + m.M32 * v.Z,
				m.M13 * v.X + m.M23 * v.Y + m.M33 * v.Z);
		}

		public static Series operator +(Series a, Series b)
		{
			return new Series(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
		}

		public static Series operator -(Series a, Series b)
		{
			return new Series(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
		}

		public static Series operator -(Series a)
		{
			return new Series(-a.X, -a.Y, -a.Z);
		}

		public static Series operator *(Series a, double s)
		{
			return new Series(a.X * s, a.Y * s, a.Z * s);
		}

		public override string ToString()
		{
			// Doubles are formatted with the current culture, so the decimal mark can differ
			// between machines.
			return "(" + X + ", " + Y + ", " + Z + ")";
		}
	}
}
