using System;
using Testing;

namespace J
{
	/// <summary>
	/// Open differential of one axle: splits its drive torque evenly between the two wheels and steers them.
	/// </summary>
	public class Differential : JX
	{
		/// <summary>Final drive ratio.</summary>
		public float BDI = 3.9f;

		/// <summary>Share of the vehicle's steering angle this axle's wheels turn by (0: not steered).</summary>
		public float BDj;

		/// <summary>The handbrake acts on this axle.</summary>
		public bool BDi;

		private TyreModelBase left;
		private TyreModelBase right;

		public void A(TyreModelBase leftWheel, TyreModelBase rightWheel)
		{
			left = leftWheel;
			right = rightWheel;
		}

		/// <summary>Steering angle of this axle's wheels in radians.</summary>
		public float A()
		{
			VehicleContext context = c();
			if (context == null)
			{
				return 0f;
			}
			return (float)(context.Vehicle.SteeringAngle * BDj * Math.PI / 180.0);
		}

		public override void Drive(float torque)
		{
			BdA += torque;
			float wheelTorque = torque * BDI / 2f;
			if (left != null)
			{
				left.Drive(wheelTorque);
			}
			if (right != null)
			{
				right.Drive(wheelTorque);
			}
		}

		public override float Speed()
		{
			float sum = 0f;
			int count = 0;
			if (left != null)
			{
				sum += left.Speed();
				count++;
			}
			if (right != null)
			{
				sum += right.Speed();
				count++;
			}
			BdB = count > 0 ? sum / count * BDI : 0f;
			return BdB;
		}
	}
}
