namespace J
{
	/// <summary>
	/// Wheel settings: suspension spring and damper, and the grip this setup adds at speed.
	/// </summary>
	public class JY
	{
		/// <summary>Grip added at speed (per 150 km/h above 50 km/h).</summary>
		public float Bdj = 1f;

		/// <summary>Spring length at rest (m) from the wheel mount to the wheel centre.</summary>
		public float RestLength = 0.85f;

		/// <summary>Spring rate (N/m).</summary>
		public float SpringStiffness = 26000f;

		/// <summary>Damper rate (N s/m).</summary>
		public float DamperRate = 3500f;
	}
}
