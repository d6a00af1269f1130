/*
 * Value-type 3x3 matrix for math that should not allocate. The ref/out statics do the arithmetic,
 * and the operators copy their operands and forward to them. Rotations are built through the class
 * Matrix3 and its nine elements are copied over, so those two factories allocate one Matrix3 per
 * call. Column access matches Matrix3, so code can move between the two types element for element.
 */
using System;

namespace AchievementsAndAds
{
	/// <summary>
	/// Double-precision 3x3 matrix held by value. Elements are row-major M11..M33; A(i) is column i.
	/// </summary>
	public struct DoubleMatrix3
	{
		public double M11, M12, M13;
		public double M21, M22, M23;
		public double M31, M32, M33;

		/// <summary>Diagonal matrix.</summary>
		public DoubleMatrix3(double d1, double d2, double d3)
		{
			M11 = d1; M12 = 0.0; M13 = 0.0;
			M21 = 0.0; M22 = d2; M23 = 0.0;
			M31 = 0.0; M32 = 0.0; M33 = d3;
		}

		/// <summary>Matrix with the given columns; normalize scales each column to unit length first.</summary>
		public DoubleMatrix3(ref DoubleVector3 x, ref DoubleVector3 y, ref DoubleVector3 z, bool normalize)
		{
			// The arguments are copied, so normalizing never changes the caller's vectors even
			// though they are passed by ref.
			DoubleVector3 cx = x, cy = y, cz = z;
			if (normalize)
			{
				cx.Normalize();
				cy.Normalize();
				cz.Normalize();
			}
			M11 = cx.X; M12 = cy.X; M13 = cz.X;
			M21 = cx.Y; M22 = cy.Y; M23 = cz.Y;
			M31 = cx.Z; M32 = cy.Z; M33 = cz.Z;
		}

		public static DoubleMatrix3 Identity { get { return new DoubleMatrix3(1.0, 1.0, 1.0); } }

		public static DoubleMatrix3 anz { get { return Identity; } }

		public double aOe { get { return M33; } set { M33 = value; } }

		/// <summary>Column i (0, 1 or 2).</summary>
		public DoubleVector3 A(int i)
		{
			// Any index other than 0 or 1, such as 3 or -1, returns column 2; for the identity,
			// A(1) is (0, 1, 0).
			if (i == 0) return new DoubleVector3(M11, M21, M31);
			if (i == 1) return new DoubleVector3(M12, M22, M32);
			return new DoubleVector3(M13, M23, M33);
		}

		/// <summary>Rotation matrix of q.</summary>
		public static DoubleMatrix3 FromOrientation(Orientation q)
		{
			// Matrix3 normalizes its own copy of q first, so a non-unit q still yields a rotation.
			Matrix3 m = new Matrix3(q);
			DoubleMatrix3 r;
			r.M11 = m.M11; r.M12 = m.M12; r.M13 = m.M13;
			r.M21 = m.M21; r.M22 = m.M22; r.M23 = m.M23;
			r.M31 = m.M31; r.M32 = m.M32; r.M33 = m.M33;
			return r;
		}

		public static DoubleMatrix3 a(Orientation q)
		{
			return FromOrientation(q);
		}

		/// <summary>Rotation by angle (radians) about axis.</summary>
		public static DoubleMatrix3 A(DoubleVector3 axis, double angle)
		{
			Matrix3 m = Matrix3.A(axis, angle);
			DoubleMatrix3 r;
			r.M11 = m.M11; r.M12 = m.M12; r.M13 = m.M13;
			r.M21 = m.M21; r.M22 = m.M22; r.M23 = m.M23;
			r.M31 = m.M31; r.M32 = m.M32; r.M33 = m.M33;
			return r;
		}

		/// <summary>result = m * v</summary>
		public static void A(ref DoubleMatrix3 m, ref DoubleVector3 v, out DoubleVector3 result)
		{
			// Example: the diagonal (2, 3, 4) times (1, 1, 1) gives (2, 3, 4).
			result = new DoubleVector3(
				m.M11 * v.X + m.M12 * v.Y + m.M13 * v.Z,
				m.M21 * v.X + m.M22 * v.Y + m.M23 * v.Z,
				m.M31 * v.X + m.M32 * v.Y + m.M33 * v.Z);
		}

		/// <summary>result = a * b</summary>
		public static void A(ref DoubleMatrix3 a, ref DoubleMatrix3 b, out DoubleMatrix3 result)
		{
			// Elements of result are written while a and b are still being read, so result must be
			// a different variable from both; otherwise later elements would use values that were
			// already overwritten.
			result.M11 = a.M11 * b.M11 + a.M12 * b.M21 + a.M13 * b.M31;
			result.M12 = a.M11 * b.M12 + a.M12 * b.M22 + a.M13 * b.M32;
			result.M13 = a.M11 * b.M13 + a.M12 * b.M23 + a.M13 * b.M33;
			result.M21 = a.M21 * b.M11 + a.M22 * b.M21 + a.M23 * b.M31;
			result.M22 = a.M21 * b.M12 + a.M22 * b.M22 + a.M23 * b.M32;
			result.M23 = a.M21 * b.M13 + a.M22 * b.M23 + a.M23 * b.M33;
			result.M31 = a.M31 * b.M11 + a.M32 * b.M21 + a.M33 * b.M31;
			result.M32 = a.M31 * b.M12 + a.M32 * b.M22 + a.M33 * b.M32;
			result.M33 = a.M31 * b.M13 + a.M32 * b.M23 + a.M33 * b.M33;
		}

		/// <summary>result = a + b</summary>
		public static void a(ref DoubleMatrix3 a, ref DoubleMatrix3 b, out DoubleMatrix3 result)
		{
			// Each element reads only the same element of a and b, so result may be a or b here.
			result.M11 = a.M11 + b.M11; result.M12 = a.M12 + b.M12; result.M13 = a.M13 + b.M13;
			result.M21 = a.M21 + b.M21; result.M22 = a.M22 + b.M22; result.M23 = a.M23 + b.M23;
			result.M31 = a.M31 + b.M31; result.M32 = a.M32 + b.M32; result.M33 = a.M33 + b.M33;
		}

		public static DoubleVector3 operator *(DoubleMatrix3 m, DoubleVector3 v)
		{
			DoubleVector3 r;
			A(ref m, ref v, out r);
			return r;
		}

		/// <summary>
		/// The operands arrive as copies, so the ref product it calls never has result aliasing an
		/// operand.
		/// </summary>
		public static DoubleMatrix3 operator *(DoubleMatrix3 a, DoubleMatrix3 b)
		{
			DoubleMatrix3 r;
			A(ref a, ref b, out r);
			return r;
		}

		public static DoubleMatrix3 operator +(DoubleMatrix3 a, DoubleMatrix3 b)
		{
			DoubleMatrix3 r;
			DoubleMatrix3.a(ref a, ref b, out r);
			return r;
		}
	}
}
