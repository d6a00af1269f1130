using AchievementsAndAds;

namespace Physics
{
	/// <summary>The body's state under the names the finish autopilot sets and reads.</summary>
	public partial class RigidBody
	{
		public DoubleVector3 Qy
		{
			set { Momentum = value; }
		}

		public DoubleVector3 Qt
		{
			set { Force = value; }
		}

		public DoubleVector3 QU
		{
			set { Torque = value; }
		}

		public DoubleVector3 Qx
		{
			set { AngularMomentum = value; }
		}

		public double Qw
		{
			get { return Mass; }
		}

		/// <summary>The body's rotation (held in Inertia, see the constructor).</summary>
		public Matrix3 QY
		{
			get { return Inertia; }
		}

		public Matrix3 QZ
		{
			get { return WorldInverseInertia; }
		}

		public void C( DoubleVector3 momentum )
		{
			SetMomentum( momentum );
		}
	}
}
