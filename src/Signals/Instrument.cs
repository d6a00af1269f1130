using AchievementsAndAds;
using CollisionEvents;

namespace Signals
{
	/// <summary>
	/// A body of the collision system: a shape at a position and orientation, with its sleep and
	/// enable state.
	/// </summary>
	public class Instrument
	{
		public Series Position;
		public DoubleMatrix3 Orientation = DoubleMatrix3.Identity;
		/// <summary>Inverse (transpose) of Orientation; keep both in step.</summary>
		public DoubleMatrix3 InverseOrientation = DoubleMatrix3.Identity;

		private readonly JInjectivVertices shape;
		private bool enabled = true;

		public Instrument(JInjectivVertices shape)
		{
			this.shape = shape;
			IsAwake = true;
		}

		public bool IsStatic { get; set; }
		public bool IsAwake { get; set; }

		/// <summary>Seconds the body has been idle.</summary>
		public double InactiveTime { get; set; }

		/// <summary>The anchor point rules use for this body: its position.</summary>
		public Series History
		{
			get { return Position; }
		}

		public JInjectivVertices GetShape()
		{
			return shape;
		}

		public void SetEnabled(bool enabled)
		{
			this.enabled = enabled;
		}

		public bool IsActive()
		{
			return enabled && IsAwake;
		}

		/// <summary>World-space box around the body's shape.</summary>
		public BoundingBox BoundingBox
		{
			get
			{
				BoundingBox box;
				shape.GetBoundingBox(ref Orientation, out box);
				Series.Add(ref box.Min, ref Position, out box.Min);
				Series.Add(ref box.Max, ref Position, out box.Max);
				return box;
			}
		}

		public BoundingBox GetBounds()
		{
			return BoundingBox;
		}
	}
}
