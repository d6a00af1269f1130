using AchievementsAndAds;
using Testing;

namespace J
{
	/// <summary>
	/// Suspension of one wheel: casts down from the wheel mount, puts the tyre on the ground it finds and pushes
	/// the body up with spring and damper.
	/// </summary>
	public class WheelSim
	{
		/// <summary>Wheel mount in body space.</summary>
		public DoubleVector3 Bde { get; set; }

		/// <summary>The tyre of this wheel.</summary>
		public TyreModelBase Bdf { get; private set; }

		private JY settings;
		private VehicleBase vehicle;
		private float compression;

		public void A(JY wheelSettings, TyreModelBase tyre, VehicleBase owner)
		{
			settings = wheelSettings;
			Bdf = tyre;
			vehicle = owner;
		}

		/// <summary>Spring compression (m).</summary>
		public float A()
		{
			return compression;
		}

		public void Update(float deltaTime)
		{
			TrackCollider body = vehicle.Body();
			DoubleMatrix3 frame = vehicle.Orientation();
			DoubleVector3 up = frame.A(1);
			DoubleVector3 mount = vehicle.Position() + frame * Bde;
			float radius = Bdf.GetWheelRadius();
			double reach = settings.RestLength + radius;
			RaycastHit2 hit;
			if (!vehicle.Context().A(out hit, mount, mount - up * reach, uint.MaxValue, new IClock.JO(vehicle.IsOtherBody), true))
			{
				Bdf.HasContact = false;
				Bdf.NormalLoad = 0f;
				Bdf.previousPosition = mount - up * reach + up * radius;
				compression = 0f;
				return;
			}
			float previousCompression = Bdf.HasContact ? compression : (float)(reach - hit.Bcp);
			compression = (float)(reach - hit.Bcp);
			float compressionSpeed = deltaTime > 0f ? (compression - previousCompression) / deltaTime : 0f;
			float load = settings.SpringStiffness * compression + settings.DamperRate * compressionSpeed;
			if (load <= 0f)
			{
				// A wheel that touches without load carries no force, so it counts as off the ground.
				Bdf.HasContact = false;
				Bdf.NormalLoad = 0f;
				return;
			}
			Bdf.HasContact = true;
			Bdf.Wheel = hit;
			Bdf.ContactPosition = hit.Bcr;
			Bdf.previousPosition = hit.Bcr + up * radius;
			Bdf.NormalLoad = load;
			body.A(mount, up * (double)(load * deltaTime));
		}

		public void Reset()
		{
			compression = 0f;
		}
	}
}
