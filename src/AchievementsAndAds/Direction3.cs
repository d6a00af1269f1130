namespace AchievementsAndAds
{
	/// <summary>
	/// Double-precision 2-vector in the ground plane (world X and Z).
	/// </summary>
	public class Direction3
	{
		public double X;
		public double Y;

		public Direction3(double x, double y)
		{
			X = x;
			Y = y;
		}

		/// <summary>Dot product.</summary>
		public static double B(Direction3 u, Direction3 v)
		{
			return u.X * v.X + u.Y * v.Y;
		}
	}
}
