using System;

namespace Pipes
{
	/// <summary>
	/// Double-precision math helpers of the physics code.
	/// </summary>
	public static class MathUtil
	{
		public static double Abs(double value)
		{
			return Math.Abs(value);
		}

		public static double Min(double a, double b)
		{
			return Math.Min(a, b);
		}

		public static double Max(double a, double b)
		{
			return Math.Max(a, b);
		}

		public static double Round(double value)
		{
			return Math.Round(value);
		}

		/// <summary>Absolute value.</summary>
		public static double e(double value)
		{
			return Math.Abs(value);
		}

		/// <summary>The larger of the two.</summary>
		public static double e(double a, double b)
		{
			return Math.Max(a, b);
		}

		/// <summary>The smaller of the two.</summary>
		public static double F(double a, double b)
		{
			return Math.Min(a, b);
		}

		/// <summary>value limited to [min, max].</summary>
		public static double A(double value, double min, double max)
		{
			return value < min ? min : (value > max ? max : value);
		}

		/// <summary>Absolute value (the tilt magnitude of the axle code).</summary>
		public static double C(double value)
		{
			return Math.Abs(value);
		}

		/// <summary>Angle of the vector (x, y): atan2(y, x).</summary>
		public static double D(double y, double x)
		{
			return Math.Atan2(y, x);
		}

		/// <summary>e to the power of value.</summary>
		public static double E(double value)
		{
			return Math.Exp(value);
		}

		/// <summary>True when both values are the same.</summary>
		public static bool E(double a, double b)
		{
			return a == b;
		}

		public static double H(double value)
		{
			return Math.Sqrt(value);
		}

		public static double I(double value)
		{
			return Math.Atan(value);
		}

		public static double L(double value)
		{
			return Math.Sin(value);
		}

		/// <summary>Remainder of a / b, with the sign of a.</summary>
		public static double d(double a, double b)
		{
			return a % b;
		}

		/// <summary>a to the power of b.</summary>
		public static double f(double a, double b)
		{
			return Math.Pow(a, b);
		}

		public static double h(double value)
		{
			return Math.Tan(value);
		}

		public static double j(double value)
		{
			return Math.Floor(value);
		}
	}
}
