using AchievementsAndAds;

namespace J
{
	/// <summary>
	/// Aerodynamic settings of a vehicle body: area, coefficients, wing angle and where the forces act.
	/// </summary>
	public class Jt
	{
		/// <summary>Wing angle in degrees.</summary>
		public float BDe = 1f;

		/// <summary>Drag coefficient.</summary>
		public float BDf = 0.35f;

		/// <summary>Lift coefficient slope per radian of wing angle.</summary>
		public float BDG = 0.1f;

		/// <summary>Frontal area (m^2).</summary>
		public float BDF = 2.2f;

		/// <summary>Overall scale of the aerodynamic forces.</summary>
		public float BDh = 1f;

		/// <summary>Front point where the forces act, in body space.</summary>
		public DoubleVector3 BDg = new DoubleVector3(0.0, 0.5, 1.5);

		/// <summary>Rear point where the forces act, in body space.</summary>
		public DoubleVector3 BDH = new DoubleVector3(0.0, 0.5, -1.5);
	}
}
