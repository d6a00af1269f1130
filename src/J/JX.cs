using Testing;

namespace J
{
	/// <summary>
	/// A rotating part of the drivetrain (gearbox, differential, wheel): the torque put on it this step,
	/// its spin, its inertia and the part that drives it.
	/// </summary>
	public class JX
	{
		/// <summary>The part that drives this one.</summary>
		public JX BDZ { get; set; }

		/// <summary>Torque on this part this step.</summary>
		public float BdA { get; set; }

		/// <summary>Angular velocity (rad/s).</summary>
		public float BdB { get; set; }

		private VehicleContext context;
		private float inertia = 1f;
		private float torqueGain = 1f;

		public VehicleContext c()
		{
			return context;
		}

		/// <summary>Joins the vehicle; false without one.</summary>
		public bool A(VehicleContext value)
		{
			context = value;
			return value != null;
		}

		public virtual bool A(VehicleBase vehicle)
		{
			return A(new VehicleContext(vehicle));
		}

		/// <summary>Sets the moment of inertia (kg m^2).</summary>
		public void b(float value)
		{
			inertia = value;
		}

		/// <summary>Inverse of the moment of inertia, 0 for none.</summary>
		public float a()
		{
			return inertia > 0f ? 1f / inertia : 0f;
		}

		/// <summary>Sets the gain applied to torque when it turns into spin.</summary>
		public void C(float value)
		{
			torqueGain = value;
		}

		public float B()
		{
			return torqueGain;
		}

		/// <summary>Takes a drive torque from the part upstream.</summary>
		public virtual void Drive(float torque)
		{
			BdA += torque;
		}

		/// <summary>Angular velocity this part turns its upstream part at.</summary>
		public virtual float Speed()
		{
			return BdB;
		}

		public virtual bool Release()
		{
			context = null;
			BDZ = null;
			return true;
		}

		public virtual void Reset()
		{
			BdA = 0f;
			BdB = 0f;
		}
	}
}
