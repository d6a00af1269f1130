/*
 * Double-precision 3-vector that the matrix, orientation and physics types pass around by value,
 * with ref/out static forms for callers that want to avoid copies. It serializes with protobuf-net
 * and converts to and from Unity's float Vector3. Several names reach one implementation each, for
 * example Dot and a, Cross and A, Length and C.
 */
using System;
using ProtoBuf;
using UnityEngine;

namespace AchievementsAndAds
{
	/// <summary>
	/// Double-precision 3-vector used by the physics code.
	/// </summary>
	[ProtoContract]
	public struct DoubleVector3
	{
		/// <summary>
		/// Protobuf field numbers 1 to 3 define the wire format; renumbering them breaks data
		/// written with the old numbers.
		/// </summary>
		[ProtoMember(1)]
		public double X;
		[ProtoMember(2)]
		public double Y;
		[ProtoMember(3)]
		public double Z;

		public DoubleVector3(double x, double y, double z)
		{
			X = x;
			Y = y;
			Z = z;
		}

		public DoubleVector3(Vector3 v)
		{
			X = v.x;
			Y = v.y;
			Z = v.z;
		}

		public DoubleVector3(DoubleVector3 v)
		{
			X = v.X;
			Y = v.Y;
			Z = v.Z;
		}

		public DoubleVector3(ref Vector3 v)
		{
			X = v.x;
			Y = v.y;
			Z = v.z;
		}

		public static DoubleVector3 Zero { get { return new DoubleVector3(0.0, 0.0, 0.0); } }
		public static DoubleVector3 aOu { get { return Zero; } }
		public static DoubleVector3 AxisX { get { return new DoubleVector3(1.0, 0.0, 0.0); } }
		public static DoubleVector3 AxisY { get { return new DoubleVector3(0.0, 1.0, 0.0); } }
		public static DoubleVector3 AxisZ { get { return new DoubleVector3(0.0, 0.0, 1.0); } }
		public static DoubleVector3 aOr { get { return AxisX; } }
		public static DoubleVector3 aOU { get { return AxisY; } }
		public static DoubleVector3 Up { get { return AxisY; } }
		public static DoubleVector3 aOR { get { return AxisZ; } }

		public double aOo { get { return X; } set { X = value; } }
		public double aOP { get { return Y; } set { Y = value; } }
		public double aOp { get { return Z; } set { Z = value; } }

		/// <summary>Component by index: 0 = X, 1 = Y, 2 = Z.</summary>
		public double A(int i)
		{
			// Any index other than 0 or 1 reads Z, and the setter below writes Z, so an index of 5
			// targets Z.
			return i == 0 ? X : (i == 1 ? Y : Z);
		}

		public void A(int i, double value)
		{
			if (i == 0) X = value;
			else if (i == 1) Y = value;
			else Z = value;
		}

		/// <summary>Fills this vector from a Unity vector.</summary>
		public void A(ref Vector3 v)
		{
			X = v.x;
			Y = v.y;
			Z = v.z;
		}

		/// <summary>Copies another vector into this one.</summary>
		public void A(ref DoubleVector3 v)
		{
			X = v.X;
			Y = v.Y;
			Z = v.Z;
		}

		public Vector3 AsVector3()
		{
			// Each component is cast to float, which keeps about seven significant digits:
			// 16777217.0 becomes 16777216.
			return new Vector3((float)X, (float)Y, (float)Z);
		}

		public Vector3 A()
		{
			return AsVector3();
		}

		public Vector3 Real()
		{
			return AsVector3();
		}

		/// <summary>Dot product with v.</summary>
		public double a(DoubleVector3 v)
		{
			return Dot(this, v);
		}

		/// <summary>Cross product this x v.</summary>
		public DoubleVector3 A(DoubleVector3 v)
		{
			return Cross(this, v);
		}

		public double SquareLength()
		{
			return X * X + Y * Y + Z * Z;
		}

		public double b()
		{
			return SquareLength();
		}

		public double Length()
		{
			return Math.Sqrt(X * X + Y * Y + Z * Z);
		}

		public double C()
		{
			return Length();
		}

		/// <summary>Scales this vector to unit length and returns the length it had. A zero vector stays zero.</summary>
		public double Normalize()
		{
			// Example: (3, 0, 4) becomes (0.6, 0, 0.8) and 5 is returned.
			double length = Length();
			if (length > 0.0)
			{
				X /= length;
				Y /= length;
				Z /= length;
			}
			return length;
		}

		public double B()
		{
			return Normalize();
		}

		public static double Dot(DoubleVector3 u, DoubleVector3 v)
		{
			return u.X * v.X + u.Y * v.Y + u.Z * v.Z;
		}

		public static double a(DoubleVector3 u, DoubleVector3 v)
		{
			return Dot(u, v);
		}

		/// <summary>
		/// Same result as Dot, but both operands are taken by ref, so no copies are made.
		/// </summary>
		public static double b(ref DoubleVector3 u, ref DoubleVector3 v)
		{
			return u.X * v.X + u.Y * v.Y + u.Z * v.Z;
		}

		public static DoubleVector3 Cross(DoubleVector3 u, DoubleVector3 v)
		{
			// Example: the X axis crossed with the Y axis gives (0, 0, 1), the Z axis.
			return new DoubleVector3(u.Y * v.Z - u.Z * v.Y, u.Z * v.X - u.X * v.Z, u.X * v.Y - u.Y * v.X);
		}

		public static DoubleVector3 A(DoubleVector3 u, DoubleVector3 v)
		{
			return Cross(u, v);
		}

		public static void A(ref DoubleVector3 u, ref DoubleVector3 v, out DoubleVector3 result)
		{
			// Cross receives copies of u and v before result is assigned, so result may be u or v.
			result = Cross(u, v);
		}

		/// <summary>Linear blend: t = 0 gives u, t = 1 gives v.</summary>
		public static DoubleVector3 A(DoubleVector3 u, DoubleVector3 v, double t)
		{
			// A t outside 0..1 extrapolates: t = 2 from (0, 0, 0) to (1, 0, 0) gives (2, 0, 0).
			return new DoubleVector3(u.X + (v.X - u.X) * t, u.Y + (v.Y - u.Y) * t, u.Z + (v.Z - u.Z) * t);
		}

		/// <summary>result = u + v</summary>
		public static void a(ref DoubleVector3 u, ref DoubleVector3 v, out DoubleVector3 result)
		{
			// The new vector is built before result is assigned, so result may alias u or v; the
			// same holds for B and the scale form.
			result = new DoubleVector3(u.X + v.X, u.Y + v.Y, u.Z + v.Z);
		}

		/// <summary>result = u - v</summary>
		public static void B(ref DoubleVector3 u, ref DoubleVector3 v, out DoubleVector3 result)
		{
			result = new DoubleVector3(u.X - v.X, u.Y - v.Y, u.Z - v.Z);
		}

		/// <summary>result = u * s</summary>
		public static void A(ref DoubleVector3 u, double s, out DoubleVector3 result)
		{
			result = new DoubleVector3(u.X * s, u.Y * s, u.Z * s);
		}

		public static DoubleVector3 operator +(DoubleVector3 u, DoubleVector3 v)
		{
			return new DoubleVector3(u.X + v.X, u.Y + v.Y, u.Z + v.Z);
		}

		public static DoubleVector3 operator -(DoubleVector3 u, DoubleVector3 v)
		{
			return new DoubleVector3(u.X - v.X, u.Y - v.Y, u.Z - v.Z);
		}

		public static DoubleVector3 operator -(DoubleVector3 u)
		{
			return new DoubleVector3(-u.X, -u.Y, -u.Z);
		}

		public static DoubleVector3 operator *(DoubleVector3 u, double s)
		{
			return new DoubleVector3(u.X * s, u.Y * s, u.Z * s);
		}

		public static DoubleVector3 operator *(double s, DoubleVector3 u)
		{
			return new DoubleVector3(u.X * s, u.Y * s, u.Z * s);
		}

		public static DoubleVector3 operator /(DoubleVector3 u, double s)
		{
			// Each component is divided, so s = 0 yields infinities, or NaN where the component is
			// also 0.
			return new DoubleVector3(u.X / s, u.Y / s, u.Z / s);
		}

		public static bool operator ==(DoubleVector3 u, DoubleVector3 v)
		{
			// The comparison is exact: 0.1 + 0.2 and 0.3 differ in the last bit and compare
			// unequal, and a vector with a NaN component never equals itself.
			return u.X == v.X && u.Y == v.Y && u.Z == v.Z;
		}

		public static bool operator !=(DoubleVector3 u, DoubleVector3 v)
		{
			return !(u == v);
		}

		public override bool Equals(object other)
		{
			return other is DoubleVector3 && this == (DoubleVector3)other;
		}

		public override int GetHashCode()
		{
			// The Y and Z hashes are shifted in opposite directions so that permuting components,
			// such as (1, 2, 3) against (2, 1, 3), usually changes the result.
			return X.GetHashCode() ^ (Y.GetHashCode() << 2) ^ (Z.GetHashCode() >> 2);
		}

		public override string ToString()
		{
			// Numbers use the current culture's format, so with a decimal comma the output looks
			// like (1,5, 2, 3).
			return "(" + X + ", " + Y + ", " + Z + ")";
		}
	}
}
