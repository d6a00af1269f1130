namespace AchievementsAndAds
{
	/// <summary>
	/// Double-precision vector of any length.
	/// </summary>
	public class Vector
	{
		private double[] values;

		public Vector(int size)
		{
			values = new double[size];
		}

		public int Size
		{
			get { return values.Length; }
		}

		/// <summary>Resizes to size elements, all zero.</summary>
		public void a(int size)
		{
			values = new double[size];
		}

		public double A(int i)
		{
			return values[i];
		}

		public void A(int i, double value)
		{
			values[i] = value;
		}
	}
}
