using System;

namespace App.Experience
{
	/// <summary>
	/// Whole-number helpers for the XP bar fill: A rounds up, a rounds to the nearest.
	/// </summary>
	public static class ac
	{
		public static double A(double value) { return Math.Ceiling(value); }
		public static double a(double value) { return Math.Round(value); }
	}
}
