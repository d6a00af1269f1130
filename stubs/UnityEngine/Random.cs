// Stand-in for the Unity engine: the shared seedable random number generator.
namespace UnityEngine
{
	public static class Random
	{
		private static System.Random generator = new System.Random();

		// Restarts the sequence: the same seed gives the same numbers.
		public static int seed
		{
			set { generator = new System.Random(value); }
		}

		// A number in [0, 1], both ends included.
		public static float value
		{
			get { return generator.Next(0x1000000 + 1) / (float)0x1000000; }
		}

		// A number in [min, max], both ends included.
		public static float Range(float min, float max)
		{
			return min + (max - min) * value;
		}

		// A whole number in [min, max): max is excluded. Gives min when they are equal.
		public static int Range(int min, int max)
		{
			if (min < max)
			{
				return generator.Next(min, max);
			}
			if (min > max)
			{
				return min - generator.Next(min - max);
			}
			return min;
		}
	}
}
