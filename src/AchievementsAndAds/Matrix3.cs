/*
 * Reference-type 3x3 matrix for rotations and inertia tensors. It converts to and from
 * quaternions, builds axis-angle rotations and reads them back, and can invert, transpose and
 * re-orthonormalize. Because it is a class, each operator allocates a new matrix. The ref statics
 * allocate result only when it is null and otherwise overwrite it in place, so every holder of
 * that reference sees the change.
 */
using System;
using UnityEngine;

namespace AchievementsAndAds
{
	/// <summary>
	/// Double-precision 3x3 matrix held by reference (rotations, inertia tensors). Elements are
	/// row-major M11..M33; A(i) is column i, so a rotation's columns are its local axes in world space.
	/// </summary>
	public class Matrix3
	{
		public double M11, M12, M13;
		public double M21, M22, M23;
		public double M31, M32, M33;

		public Matrix3()
		{
		}

		public Matrix3(bool identity)
		{
			if (identity)
			{
				M11 = M22 = M33 = 1.0;
			}
		}

		/// <summary>Diagonal matrix.</summary>
		public Matrix3(double d1, double d2, double d3)
		{
			// The off-diagonal elements stay at their default of zero.
			M11 = d1;
			M22 = d2;
			M33 = d3;
		}

		/// <summary>Matrix with the given columns; normalize scales each column to unit length first.</summary>
		public Matrix3(DoubleVector3 x, DoubleVector3 y, DoubleVector3 z, bool normalize)
		{
			// x, y and z are copies, so normalizing them leaves the caller's vectors as they were.
			if (normalize)
			{
				x.Normalize();
				y.Normalize();
				z.Normalize();
			}
			M11 = x.X; M12 = y.X; M13 = z.X;
			M21 = x.Y; M22 = y.Y; M23 = z.Y;
			M31 = x.Z; M32 = y.Z; M33 = z.Z;
		}

		public Matrix3(Matrix3 m)
		{
			Set(m);
		}

		public Matrix3(Orientation q)
		{
			// The copy of q is normalized first, so a quaternion of any nonzero length gives a
			// pure rotation. Example: W 0.7071, Z 0.7071 (a quarter turn about Z) gives M11 = 0,
			// M12 = -1, M21 = 1, M22 = 0, M33 = 1, which maps the X axis onto Y.
			q.Normalize();
			double xx = q.X * q.X, yy = q.Y * q.Y, zz = q.Z * q.Z;
			double xy = q.X * q.Y, xz = q.X * q.Z, yz = q.Y * q.Z;
			double wx = q.W * q.X, wy = q.W * q.Y, wz = q.W * q.Z;
			M11 = 1.0 - 2.0 * (yy + zz); M12 = 2.0 * (xy - wz); M13 = 2.0 * (xz + wy);
			M21 = 2.0 * (xy + wz); M22 = 1.0 - 2.0 * (xx + zz); M23 = 2.0 * (yz - wx);
			M31 = 2.0 * (xz - wy); M32 = 2.0 * (yz + wx); M33 = 1.0 - 2.0 * (xx + yy);
		}

		public Matrix3(Quaternion q) : this(new Orientation(q))
		{
		}

		public double Pt { get { return M11; } set { M11 = value; } }
		public double PU { get { return M12; } set { M12 = value; } }
		public double Pu { get { return M13; } set { M13 = value; } }
		public double PV { get { return M21; } set { M21 = value; } }
		public double Pv { get { return M22; } set { M22 = value; } }
		public double PW { get { return M23; } set { M23 = value; } }
		public double Pw { get { return M31; } set { M31 = value; } }
		public double PX { get { return M32; } set { M32 = value; } }
		public double Px { get { return M33; } set { M33 = value; } }

		public static Matrix3 Identity()
		{
			return new Matrix3(true);
		}

		public static Matrix3 C()
		{
			return Identity();
		}

		public static Matrix3 c()
		{
			return Identity();
		}

		public static Matrix3 Diagonal(double d1, double d2, double d3)
		{
			return new Matrix3(d1, d2, d3);
		}

		public static Matrix3 A(double d1, double d2, double d3)
		{
			return Diagonal(d1, d2, d3);
		}

		/// <summary>Rotation by angle (radians) about axis; the axis need not be unit length.</summary>
		public static Matrix3 A(DoubleVector3 axis, double angle)
		{
			// axis is a copy, so the caller's vector is unchanged; a zero axis stays zero, and the
			// result is then cos(angle) times the identity.
			axis.Normalize();
			double c = Math.Cos(angle), s = Math.Sin(angle), t = 1.0 - c;
			double x = axis.X, y = axis.Y, z = axis.Z;
			Matrix3 m = new Matrix3();
			// Example: the Z axis with angle pi/2 gives the same matrix as the quarter-turn
			// quaternion above.
			m.M11 = t * x * x + c; m.M12 = t * x * y - s * z; m.M13 = t * x * z + s * y;
			m.M21 = t * x * y + s * z; m.M22 = t * y * y + c; m.M23 = t * y * z - s * x;
			m.M31 = t * x * z - s * y; m.M32 = t * y * z + s * x; m.M33 = t * z * z + c;
			return m;
		}

		/// <summary>Sets this matrix to the rotation q.</summary>
		public void a(Quaternion q)
		{
			Set(new Matrix3(q));
		}

		public void A(Matrix3 m)
		{
			Set(m);
		}

		public void Set(Matrix3 m)
		{
			M11 = m.M11; M12 = m.M12; M13 = m.M13;
			M21 = m.M21; M22 = m.M22; M23 = m.M23;
			M31 = m.M31; M32 = m.M32; M33 = m.M33;
		}

		/// <summary>Column i (0, 1 or 2).</summary>
		public DoubleVector3 A(int i)
		{
			if (i == 0) return new DoubleVector3(M11, M21, M31);
			if (i == 1) return new DoubleVector3(M12, M22, M32);
			return new DoubleVector3(M13, M23, M33);
		}

		public void A(int i, ref DoubleVector3 column)
		{
			// Writes column i into the caller's variable; as in A(int), indexes other than 0 and 1
			// give column 2.
			column = A(i);
		}

		/// <summary>Determinant.</summary>
		public double A()
		{
			// Cofactor expansion along the first row; diag(2, 3, 4) gives 24.
			return M11 * (M22 * M33 - M23 * M32) - M12 * (M21 * M33 - M23 * M31) + M13 * (M21 * M32 - M22 * M31);
		}

		public Matrix3 Transpose()
		{
			Matrix3 r = new Matrix3();
			r.M11 = M11; r.M12 = M21; r.M13 = M31;
			r.M21 = M12; r.M22 = M22; r.M23 = M32;
			r.M31 = M13; r.M32 = M23; r.M33 = M33;
			return r;
		}

		public Matrix3 d()
		{
			return Transpose();
		}

		public Matrix3 Inverse()
		{
			double det = A();
			Matrix3 r = new Matrix3();
			// The adjugate divided by the determinant; a zero determinant makes every element
			// infinite or NaN. For a rotation, the result equals the transpose.
			r.M11 = (M22 * M33 - M23 * M32) / det;
			r.M12 = (M13 * M32 - M12 * M33) / det;
			r.M13 = (M12 * M23 - M13 * M22) / det;
			r.M21 = (M23 * M31 - M21 * M33) / det;
			r.M22 = (M11 * M33 - M13 * M31) / det;
			r.M23 = (M13 * M21 - M11 * M23) / det;
			r.M31 = (M21 * M32 - M22 * M31) / det;
			r.M32 = (M12 * M31 - M11 * M32) / det;
			r.M33 = (M11 * M22 - M12 * M21) / det;
			return r;
		}

		public Matrix3 b()
		{
			return Inverse();
		}

		/// <summary>Re-orthonormalizes the columns in place (Gram-Schmidt, keeping column 2's direction).</summary>
		public void D()
		{
			// Column 0 is discarded: x is rebuilt as column 1 cross z, then y as z cross x, so y
			// keeps only the part of column 1 perpendicular to z. If column 1 is parallel to
			// column 2, the cross product is zero and x and y stay zero.
			DoubleVector3 z = A(2);
			z.Normalize();
			DoubleVector3 x = DoubleVector3.Cross(A(1), z);
			x.Normalize();
			DoubleVector3 y = DoubleVector3.Cross(z, x);
			Set(new Matrix3(x, y, z, false));
		}

		public Orientation ToRotation()
		{
			return Orientation.FromMatrix(M11, M12, M13, M21, M22, M23, M31, M32, M33);
		}

		public Orientation B()
		{
			return ToRotation();
		}

		/// <summary>Axis (unit length) and angle (radians) of this rotation.</summary>
		public void A(out DoubleVector3 axis, out double angle)
		{
			// For a rotation the trace is 1 + 2 cos(angle); the clamp keeps Acos from returning
			// NaN when rounding pushes the value just past 1 or -1.
			double cos = (M11 + M22 + M33 - 1.0) * 0.5;
			angle = Math.Acos(Math.Max(-1.0, Math.Min(1.0, cos)));
			// These differences equal 2 sin(angle) times the axis, so they vanish at angle 0 and
			// at a half turn. Example: the quarter turn about Z gives (0, 0, 2), normalized to (0,
			// 0, 1), with angle pi/2.
			axis = new DoubleVector3(M32 - M23, M13 - M31, M21 - M12);
			if (axis.Normalize() == 0.0)
			{
				if (angle < 1e-9)
				{
					// With no rotation the axis is arbitrary, so Y is returned with angle zero.
					axis = DoubleVector3.AxisY;
					angle = 0.0;
				}
				else
				{
					// Half turn: the axis is the column of (M + I) / 2 with the largest length.
					DoubleVector3 c0 = new DoubleVector3(M11 + 1.0, M21, M31);
					DoubleVector3 c1 = new DoubleVector3(M12, M22 + 1.0, M32);
					DoubleVector3 c2 = new DoubleVector3(M13, M23, M33 + 1.0);
					// Example: a half turn about X is diag(1, -1, -1); c0 is (2, 0, 0) and c1 and
					// c2 are zero, so the axis is (1, 0, 0).
					axis = c0;
					if (c1.SquareLength() > axis.SquareLength()) axis = c1;
					if (c2.SquareLength() > axis.SquareLength()) axis = c2;
					axis.Normalize();
				}
			}
		}

		/// <summary>result = m * v</summary>
		public static void A(ref Matrix3 m, ref DoubleVector3 v, out DoubleVector3 result)
		{
			result = m * v;
		}

		/// <summary>result = a + b</summary>
		public static void A(ref Matrix3 a, ref Matrix3 b, ref Matrix3 result)
		{
			// A null result is replaced by a new matrix that the caller sees through the ref. Each
			// element reads only the same element of a and b, so result may alias either.
			if (result == null) result = new Matrix3();
			result.M11 = a.M11 + b.M11; result.M12 = a.M12 + b.M12; result.M13 = a.M13 + b.M13;
			result.M21 = a.M21 + b.M21; result.M22 = a.M22 + b.M22; result.M23 = a.M23 + b.M23;
			result.M31 = a.M31 + b.M31; result.M32 = a.M32 + b.M32; result.M33 = a.M33 + b.M33;
		}

		/// <summary>result = a * b; result may be a or b.</summary>
		public static void a(ref Matrix3 a, ref Matrix3 b, ref Matrix3 result)
		{
			if (result == null) result = new Matrix3();
			// a * b is built in a new matrix before Set copies it, which is why result may be a or
			// b.
			result.Set(a * b);
		}

		/// <summary>result = transpose of m.</summary>
		public static void A(ref Matrix3 m, ref Matrix3 result)
		{
			if (result == null) result = new Matrix3();
			// Transpose builds a new matrix before Set copies it, so result may be m.
			result.Set(m.Transpose());
		}

		public static void a(ref Matrix3 m, ref Matrix3 result)
		{
			A(ref m, ref result);
		}

		public static DoubleVector3 operator *(Matrix3 m, DoubleVector3 v)
		{
			return new DoubleVector3(
				m.M11 * v.X + m.M12 * v.Y + m.M13 * v.Z,
				m.M21 * v.X + m.M22 * v.Y + m.M23 * v.Z,
				m.M31 * v.X + m.M32 * v.Y + m.M33 * v.Z);
		}

		public static Matrix3 operator *(Matrix3 a, Matrix3 b)
		{
			Matrix3 r = new Matrix3();
			r.M11 = a.M11 * b.M11 + a.M12 * b.M21 + a.M13 * b.M31;
			r.M12 = a.M11 * b.M12 + a.M12 * b.M22 + a.M13 * b.M32;
			r.M13 = a.M11 * b.M13 + a.M12 * b.M23 + a.M13 * b.M33;
			r.M21 = a.M21 * b.M11 + a.M22 * b.M21 + a.M23 * b.M31;
			r.M22 = a.M21 * b.M12 + a.M22 * b.M22 + a.M23 * b.M32;
			r.M23 = a.M21 * b.M13 + a.M22 * b.M23 + a.M23 * b.M33;
			r.M31 = a.M31 * b.M11 + a.M32 * b.M21 + a.M33 * b.M31;
			r.M32 = a.M31 * b.M12 + a.M32 * b.M22 + a.M33 * b.M32;
			r.M33 = a.M31 * b.M13 + a.M32 * b.M23 + a.M33 * b.M33;
			return r;
		}

		public static Matrix3 operator *(Matrix3 m, double s)
		{
			Matrix3 r = new Matrix3();
			r.M11 = m.M11 * s; r.M12 = m.M12 * s; r.M13 = m.M13 * s;
			r.M21 = m.M21 * s; r.M22 = m.M22 * s; r.M23 = m.M23 * s;
			r.M31 = m.M31 * s; r.M32 = m.M32 * s; r.M33 = m.M33 * s;
			return r;
		}

		public static Matrix3 operator /(Matrix3 m, double s)
		{
			// Multiplies by the reciprocal, so s = 0 gives infinities or NaN.
			return m * (1.0 / s);
		}

		public static Matrix3 operator +(Matrix3 a, Matrix3 b)
		{
			Matrix3 r = new Matrix3();
			A(ref a, ref b, ref r);
			return r;
		}

		public static Matrix3 operator -(Matrix3 a, Matrix3 b)
		{
			return a + b * -1.0;
		}

		public override string ToString()
		{
			return "[" + M11 + ", " + M12 + ", " + M13 + "; " + M21 + ", " + M22 + ", " + M23 + "; " + M31 + ", " + M32 + ", " + M33 + "]";
		}
	}
}
