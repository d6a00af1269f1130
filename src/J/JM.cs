using AchievementsAndAds;

namespace J
{
	/// <summary>
	/// Inertia helpers.
	/// </summary>
	public static class JM
	{
		/// <summary>Principal moments of inertia of a solid box of the given full size and mass.</summary>
		public static DoubleVector3 A(DoubleVector3 size, double mass)
		{
			double xx = size.X * size.X;
			double yy = size.Y * size.Y;
			double zz = size.Z * size.Z;
			return new DoubleVector3(yy + zz, xx + zz, xx + yy) * (mass / 12.0);
		}
	}
}
