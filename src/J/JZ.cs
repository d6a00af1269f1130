namespace J
{
	/// <summary>
	/// Gearbox settings: gear ratios, the final drive of each axle and which axles are driven.
	/// </summary>
	public class JZ
	{
		/// <summary>Driven axles.</summary>
		public enum jA
		{
			Front = 0,
			/// <summary>Rear axle.</summary>
			Bdu = 1,
			/// <summary>Both axles.</summary>
			BdV = 2
		}

		/// <summary>Final drive ratio of the front axle.</summary>
		public float BdP = 3.9f;

		/// <summary>Final drive ratio of the rear axle.</summary>
		public float Bdp = 3.9f;

		public float ReverseRatio = 3.3f;

		public float[] ForwardRatios = new float[] { 3.6f, 2.2f, 1.5f, 1.15f, 0.9f };
	}
}
