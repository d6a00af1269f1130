/*
 * Holds per-tyre state shared by the tyre models and the wheel integration around them. Attach
 * links a Differential and TyreSettings. ApplyPatchMotion adds to BdA, which IntegrateWheel later
 * turns into angular velocity and angle. GetContactFrame rotates the body frame by the
 * differential's speed for the force code in subclasses. Reset restores the slip and wheel values
 * and is called from the constructor.
 */
using AchievementsAndAds;
using J;
using Pipes;

namespace Testing
{
	public class TyreModelBase : JX
	{
		public struct ContactSample
		{
			public float Load;

			public float Angle;

			public float Velocity;

			public DoubleVector3 Position;

			public DoubleVector3 Direction;

			public bool Valid;

			/// <summary>
			/// Blends linearly, with t = 0 giving from and t = 1 giving to; Load 100 to 200 at t
			/// 0.25 gives 125. Direction is blended and then B is called on it.
			/// </summary>
			public void Lerp(ContactSample from, ContactSample to, float t)
			{
				this.Angle = from.Angle * (1f - t) + to.Angle * t;
				this.Load = from.Load * (1f - t) + to.Load * t;
				this.Velocity = from.Velocity * (1f - t) + to.Velocity * t;
				this.Position = from.Position * (double)(1f - t) + to.Position * (double)t;
				this.Direction = from.Direction * (double)(1f - t) + to.Direction * (double)t;
				this.Direction.B();
			}
		}

		public float WheelAngle;

		public float WheelAngularVelocity;

		public RaycastHit2 Wheel;

		public bool HasContact;

		public DoubleVector3 previousPosition;

		public DoubleVector3 ContactPosition;

		public float SlipAngle;

		public float SlipVelocity;

		public float NormalLoad;

		public float TanSlipAngle;

		private Differential differential;

		protected float ContactDepth;

		protected DoubleMatrix3 contactFrame;

		private TyreSettings settings;

		private float wheelRadius;

		private bool sliding;

		public TyreModelBase()
		{
			this.Reset();
		}

		public TyreSettings GetSettings()
		{
			return this.settings;
		}

		protected void SetSettings(TyreSettings value)
		{
			this.settings = value;
		}

		public float GetWheelRadius()
		{
			return this.wheelRadius;
		}

		protected void SetWheelRadius(float value)
		{
			this.wheelRadius = value;
		}

		/// <summary>
		/// Depth is reported only while sliding is set, so a leftover depth is hidden once sliding
		/// is cleared.
		/// </summary>
		public float GetContactDepth()
		{
			float result;
			if (this.IsSliding())
			{
				result = this.ContactDepth;
			}
			else
			{
				result = 0f;
			}
			return result;
		}

		public bool IsSliding()
		{
			return this.sliding;
		}

		protected void SetSliding(bool value)
		{
			this.sliding = value;
		}

		/// <summary>
		/// The differential reference is dropped first, so GetWheelSpeed returns 0 afterwards.
		/// </summary>
		public override bool Release()
		{
			this.differential = null;
			return base.Release();
		}

		public override void Reset()
		{
			this.WheelAngularVelocity = 0f;
			this.WheelAngle = 0f;
			this.SlipAngle = 0f;
			this.TanSlipAngle = 0f;
			this.SlipVelocity = 0f;
			this.NormalLoad = 0f;
			this.SetSliding(false);
			this.ContactDepth = 0f;
			base.Reset();
		}

		/// <summary>
		/// Passes the point and direction to base.c().d().A. It then adds to BdA the
		/// DoubleVector3.a of frame column 0 with DoubleVector3.A(point − previousPosition,
		/// direction). IntegrateWheel consumes BdA.
		/// </summary>
		public virtual bool ApplyPatchMotion(DoubleVector3 point, DoubleVector3 direction)
		{
			base.c().d().A(point, direction);
			DoubleMatrix3 frame = this.contactFrame;
			DoubleVector3 axis = frame.A(0);
			DoubleVector3 previous = this.previousPosition;
			DoubleVector3 offset = point - previous;
			DoubleVector3 torque = DoubleVector3.A(offset, direction);
			float amount = (float)DoubleVector3.a(torque, axis);
			this.BdA += amount;
			return true;
		}

		public virtual bool ComputeForces(float deltaTime, out DoubleVector3 applicationPoint, out DoubleVector3 force)
		{
			applicationPoint = DoubleVector3.aOu;
			force = DoubleVector3.aOu;
			return false;
		}

		/// <summary>
		/// Returns 0 when no differential is attached, which makes GetContactFrame return the
		/// unrotated frame.
		/// </summary>
		public float GetWheelSpeed()
		{
			float result;
			if (this.differential == null)
			{
				result = 0f;
			}
			else
			{
				result = this.differential.A();
			}
			return result;
		}

		protected DoubleMatrix3 GetContactFrame()
		{
			DoubleMatrix3 frame = base.c().a();
			float wheelSpeed = this.GetWheelSpeed();
			DoubleMatrix3 result;
			if (wheelSpeed == 0f)
			{
				result = frame;
			}
			else
			{
				// Only a speed of exactly zero skips the rotation about aOU.
				DoubleMatrix3 rotation = DoubleMatrix3.A(DoubleVector3.aOU, (double)this.GetWheelSpeed());
				result = rotation * frame;
			}
			return result;
		}

		/// <summary>
		/// The order matters: differential must be non-null and stored before base.A receives
		/// differential.c(), and settings are stored before RelaxationLength and SlipStiffness are
		/// read from them.
		/// </summary>
		public virtual bool Attach(Differential differential, TyreSettings settings)
		{
			this.differential = differential;
			this.SetSettings(settings);
			this.BDZ = differential;
			this.b(this.GetSettings().RelaxationLength);
			this.C(this.GetSettings().SlipStiffness);
			return base.A(this.differential.c());
		}

		/// <summary>
		/// WheelAngularVelocity grows by BdA times a() times B() times deltaTime. The angle then
		/// advances by the new velocity, and BdB receives that velocity. Finally the angle is
		/// reduced with MathUtil.d against 2π, with 2π added between the two calls.
		/// </summary>
		public void IntegrateWheel(float deltaTime)
		{
			this.WheelAngularVelocity += this.BdA * base.a() * base.B() * deltaTime;
			this.WheelAngle += this.WheelAngularVelocity * deltaTime;
			this.BdB = this.WheelAngularVelocity;
			this.WheelAngle = (float)MathUtil.d(MathUtil.d((double)this.WheelAngle, 6.283185307) + 6.283185307, 6.283185307);
		}
	}
}
