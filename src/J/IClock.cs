using System.Collections.Generic;
using AchievementsAndAds;

namespace J
{
	/// <summary>
	/// Fixed-step physics world: counts steps, holds the colliders and answers ray casts against them.
	/// </summary>
	public abstract class IClock
	{
		/// <summary>Ray-cast filter: return false to skip a collider.</summary>
		public delegate bool JO(TrackCollider collider, DoubleVector3 point, double distance);

		private readonly double timeStep;
		private readonly List<TrackCollider> colliders = new List<TrackCollider>();

		protected IClock(double timeStep)
		{
			this.timeStep = timeStep;
		}

		/// <summary>Number of steps done so far.</summary>
		public int Step { get; set; }

		public int StepCount
		{
			get { return Step; }
			set { Step = value; }
		}

		public int BcV
		{
			get { return Step; }
		}

		public int NumberOfUsedSteps
		{
			get { return Step; }
		}

		/// <summary>Simulated time: steps done times the step length.</summary>
		public double GetTime()
		{
			return Step * timeStep;
		}

		public double C()
		{
			return GetTime();
		}

		public double GetTimeStep()
		{
			return timeStep;
		}

		public double GetDeltaTime()
		{
			return timeStep;
		}

		public double c()
		{
			return timeStep;
		}

		/// <summary>Shape maker of this world (the world itself).</summary>
		public IClock Bcu
		{
			get { return this; }
		}

		public IClock RandomSource
		{
			get { return this; }
		}

		/// <summary>Box shape of the given full size.</summary>
		public Jl CreateShape(DoubleVector3 size)
		{
			return new Jl(size);
		}

		public Jl A(DoubleVector3 size)
		{
			return CreateShape(size);
		}

		/// <summary>Copy of shape moved by offset and turned by rotation inside its collider.</summary>
		public Jl A(Jl shape, DoubleVector3 offset, Orientation rotation)
		{
			return new Jl(shape, offset, rotation);
		}

		public TrackCollider CreateCollider(ColliderShape shape, bool isStatic, bool enabled)
		{
			return new TrackCollider(shape, isStatic, enabled);
		}

		public TrackCollider A(ColliderShape shape, bool isStatic, bool enabled)
		{
			return CreateCollider(shape, isStatic, enabled);
		}

		public void Add(TrackCollider collider)
		{
			if (!colliders.Contains(collider))
			{
				colliders.Add(collider);
			}
		}

		public void A(TrackCollider collider)
		{
			Add(collider);
		}

		public void B(TrackCollider collider)
		{
			colliders.Remove(collider);
		}

		/// <summary>Refreshes the collider's bounds and marks it Touched when it overlaps an obstacle (material id 1).</summary>
		public void UpdateCollider(TrackCollider collider)
		{
			collider.Refresh();
			collider.Touched = false;
			foreach (TrackCollider other in colliders)
			{
				if (other != collider && other.IsEnabled && other.Type == 1 && collider.Overlaps(other))
				{
					collider.Touched = true;
					return;
				}
			}
		}

		public bool Raycast(out RaycastHit2 hit, DoubleVector3 from, DoubleVector3 to, bool nearest)
		{
			return A(out hit, from, to, uint.MaxValue, null, nearest);
		}

		public bool A(out RaycastHit2 hit, DoubleVector3 from, DoubleVector3 to, bool nearest)
		{
			return A(out hit, from, to, uint.MaxValue, null, nearest);
		}

		public bool A(out RaycastHit2 hit, DoubleVector3 from, DoubleVector3 to, uint mask, bool nearest)
		{
			return A(out hit, from, to, mask, null, nearest);
		}

		/// <summary>
		/// Casts the segment from..to against the enabled colliders whose group shares a bit with mask
		/// and that the filter accepts. With nearest the closest hit is returned, otherwise the first found.
		/// </summary>
		public bool A(out RaycastHit2 hit, DoubleVector3 from, DoubleVector3 to, uint mask, JO filter, bool nearest)
		{
			hit = new RaycastHit2();
			double length = (to - from).Length();
			double best = double.MaxValue;
			bool found = false;
			foreach (TrackCollider collider in colliders)
			{
				if (!collider.IsEnabled || (collider.BcG & mask) == 0)
				{
					continue;
				}
				double fraction;
				DoubleVector3 normal;
				if (!collider.Raycast(from, to, out fraction, out normal) || fraction >= best)
				{
					continue;
				}
				DoubleVector3 point = DoubleVector3.A(from, to, fraction);
				if (filter != null && !filter(collider, point, fraction * length))
				{
					continue;
				}
				best = fraction;
				found = true;
				hit.Bcp = fraction * length;
				hit.Bcq = normal;
				hit.Bcr = point;
				hit.BcQ = collider.Material;
				hit.Collider = collider;
				if (!nearest)
				{
					break;
				}
			}
			return found;
		}
	}
}
