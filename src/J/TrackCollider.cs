using System;
using AchievementsAndAds;

namespace J
{
	/// <summary>
	/// A body in the physics world: a shape at a pose, its material, collision group and motion state.
	/// </summary>
	public class TrackCollider
	{
		public ColliderShape Shape;
		public bool IsStatic;
		public bool IsEnabled;
		public JK Material;
		/// <summary>Collision group bits; a ray cast with a mask only sees colliders sharing a bit.</summary>
		public long BcG = -1L;
		/// <summary>Owner object attached by the caller.</summary>
		public object Bcg;
		public bool Touched;
		public DoubleVector3 Position;
		public Orientation Rotation = Orientation.Identity;
		public DoubleVector3 Velocity;
		public DoubleVector3 AngularVelocity;
		public double Mass = 1.0;
		public DoubleVector3 Inertia = new DoubleVector3(1.0, 1.0, 1.0);
		public double Damping;
		/// <summary>Fractions of the linear and angular velocity that A() removes each step.</summary>
		public double LinearDamping;
		public double AngularDamping;
		/// <summary>Fraction of the spin about the body's horizontal axes (roll and pitch) that A() removes each step.</summary>
		public double TiltDamping;
		public DoubleVector3 BoundsMin;
		public DoubleVector3 BoundsMax;

		public TrackCollider(ColliderShape shape, bool isStatic, bool enabled)
		{
			Shape = shape;
			IsStatic = isStatic;
			IsEnabled = enabled;
			Refresh();
		}

		/// <summary>Material id of this collider (1 marks an obstacle), 0 without material.</summary>
		public int Type
		{
			get { return Material != null ? Material.Bce : 0; }
		}

		/// <summary>The pose holder of this collider (the collider itself).</summary>
		public TrackCollider Body
		{
			get { return this; }
		}

		public TrackCollider BcH
		{
			get { return this; }
		}

		public void SetPose(DoubleVector3 position, Orientation rotation)
		{
			Position = position;
			Rotation = rotation;
			Refresh();
		}

		public void a(DoubleVector3 position, Orientation rotation)
		{
			SetPose(position, rotation);
		}

		public DoubleVector3 b()
		{
			return Position;
		}

		public Orientation C()
		{
			return Rotation;
		}

		public void A(JK material)
		{
			Material = material;
		}

		public void A(double mass, DoubleVector3 inertia)
		{
			Mass = mass;
			Inertia = inertia;
		}

		public void A(double linear, double angular)
		{
			LinearDamping = linear;
			AngularDamping = angular;
		}

		public void A(double tilt)
		{
			TiltDamping = tilt;
		}

		/// <summary>Applies one step of damping to the velocities.</summary>
		public void A()
		{
			Velocity *= 1.0 - LinearDamping;
			AngularVelocity *= 1.0 - AngularDamping;
			DoubleVector3 up = new Matrix3(Rotation) * DoubleVector3.Up;
			DoubleVector3 spinAboutUp = up * DoubleVector3.Dot(AngularVelocity, up);
			AngularVelocity -= (AngularVelocity - spinAboutUp) * TiltDamping;
		}

		/// <summary>Velocity damping per second.</summary>
		public void B(double damping)
		{
			Damping = damping;
		}

		public void B(DoubleVector3 angularVelocity)
		{
			AngularVelocity = angularVelocity;
		}

		public void c(DoubleVector3 velocity)
		{
			Velocity = velocity;
		}

		public DoubleVector3 D()
		{
			return Velocity;
		}

		/// <summary>Velocity of the world point.</summary>
		public DoubleVector3 a(DoubleVector3 point)
		{
			return Velocity + DoubleVector3.Cross(AngularVelocity, point - Position);
		}

		/// <summary>Applies an impulse at a world point.</summary>
		public void A(DoubleVector3 point, DoubleVector3 impulse)
		{
			if (IsStatic || Mass <= 0.0)
			{
				return;
			}
			Velocity += impulse / Mass;
			DoubleVector3 angularImpulse = DoubleVector3.Cross(point - Position, impulse);
			Matrix3 rotation = new Matrix3(Rotation);
			DoubleVector3 local = rotation.d() * angularImpulse;
			local = new DoubleVector3(local.X / Inertia.X, local.Y / Inertia.Y, local.Z / Inertia.Z);
			AngularVelocity += rotation * local;
		}

		/// <summary>Recomputes the world bounds from the pose.</summary>
		public void Refresh()
		{
			if (Shape == null)
			{
				BoundsMin = Position;
				BoundsMax = Position;
				return;
			}
			DoubleVector3 center;
			DoubleVector3 half;
			Shape.GetLocalBounds(out center, out half);
			Matrix3 m = new Matrix3(Rotation);
			DoubleVector3 worldCenter = m * center + Position;
			DoubleVector3 worldHalf = new DoubleVector3(
				Math.Abs(m.M11) * half.X + Math.Abs(m.M12) * half.Y + Math.Abs(m.M13) * half.Z,
				Math.Abs(m.M21) * half.X + Math.Abs(m.M22) * half.Y + Math.Abs(m.M23) * half.Z,
				Math.Abs(m.M31) * half.X + Math.Abs(m.M32) * half.Y + Math.Abs(m.M33) * half.Z);
			BoundsMin = worldCenter - worldHalf;
			BoundsMax = worldCenter + worldHalf;
		}

		public void g()
		{
			Refresh();
		}

		public bool Overlaps(TrackCollider other)
		{
			return BoundsMax.X >= other.BoundsMin.X && BoundsMin.X <= other.BoundsMax.X
				&& BoundsMax.Y >= other.BoundsMin.Y && BoundsMin.Y <= other.BoundsMax.Y
				&& BoundsMax.Z >= other.BoundsMin.Z && BoundsMin.Z <= other.BoundsMax.Z;
		}

		/// <summary>Ray cast in world space against this collider's shape.</summary>
		public bool Raycast(DoubleVector3 from, DoubleVector3 to, out double fraction, out DoubleVector3 normal)
		{
			fraction = 0.0;
			normal = DoubleVector3.Zero;
			if (Shape == null)
			{
				return false;
			}
			Matrix3 m = new Matrix3(Rotation);
			Matrix3 inverse = m.d();
			if (!Shape.Raycast(inverse * (from - Position), inverse * (to - Position), out fraction, out normal))
			{
				return false;
			}
			normal = m * normal;
			return true;
		}
	}
}
