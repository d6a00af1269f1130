using AchievementsAndAds;
using Testing;

namespace J
{
	/// <summary>
	/// What the drivetrain parts of one vehicle share: the vehicle's body, its frame and the debug trace flags.
	/// </summary>
	public class VehicleContext
	{
		public readonly VehicleBase Vehicle;

		/// <summary>Traces the scalar steps of the tyre model.</summary>
		public bool BEL;

		/// <summary>Traces the vectors of the tyre model.</summary>
		public bool BEo;

		public VehicleContext(VehicleBase vehicle)
		{
			Vehicle = vehicle;
			BEL = vehicle.DebugLog;
			BEo = vehicle.DebugLog;
		}

		/// <summary>The vehicle's body.</summary>
		public TrackCollider d()
		{
			return Vehicle.Body();
		}

		/// <summary>The vehicle's frame (its orientation).</summary>
		public DoubleMatrix3 a()
		{
			return Vehicle.Orientation();
		}
	}
}
