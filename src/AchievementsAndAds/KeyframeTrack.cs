namespace AchievementsAndAds
{
	/// <summary>
	/// The last two poses (position and orientation) of a moving object, so a frame drawn between
	/// two simulation steps can blend from the previous pose to the latest one.
	/// </summary>
	public class KeyframeTrack
	{
		private readonly bool interpolate;
		private DoubleVector3 previousPosition;
		private DoubleVector3 lastPosition;
		private Orientation previousOrientation = Orientation.Identity;
		private Orientation lastOrientation = Orientation.Identity;

		/// <summary>With interpolate false, every blend returns the latest pose.</summary>
		public KeyframeTrack(bool interpolate)
		{
			this.interpolate = interpolate;
		}

		/// <summary>Jumps to the position: previous and latest become the same, so nothing is blended.</summary>
		public void Set(DoubleVector3 position)
		{
			previousPosition = position;
			lastPosition = position;
		}

		public void Set(Orientation orientation)
		{
			previousOrientation = orientation;
			lastOrientation = orientation;
		}

		public void Set(DoubleVector3 position, Orientation orientation)
		{
			Set(position);
			Set(orientation);
		}

		/// <summary>Adds a new latest pose; the old latest becomes the previous one.</summary>
		public void Update(DoubleVector3 position, Orientation orientation)
		{
			previousPosition = lastPosition;
			previousOrientation = lastOrientation;
			lastPosition = position;
			lastOrientation = orientation;
		}

		public void A(DoubleVector3 position)
		{
			Set(position);
		}

		public void A(Orientation orientation)
		{
			Set(orientation);
		}

		public void A(DoubleVector3 position, Orientation orientation)
		{
			Set(position, orientation);
		}

		public void a(DoubleVector3 position, Orientation orientation)
		{
			Update(position, orientation);
		}

		public void a(ref DoubleVector3 position, ref Orientation orientation)
		{
			Update(position, orientation);
		}

		public DoubleVector3 GetLastPosition()
		{
			return lastPosition;
		}

		public Orientation GetLastOrientation()
		{
			return lastOrientation;
		}

		/// <summary>Position at t between the previous (0) and the latest (1) pose.</summary>
		public DoubleVector3 GetPosition(double t)
		{
			if (!interpolate)
			{
				return lastPosition;
			}
			return DoubleVector3.A(previousPosition, lastPosition, t);
		}

		/// <summary>Orientation at t between the previous (0) and the latest (1) pose.</summary>
		public Orientation GetRotation(double t)
		{
			if (!interpolate)
			{
				return lastOrientation;
			}
			return Orientation.Slerp(previousOrientation, lastOrientation, t);
		}

		public DoubleVector3 A(double t)
		{
			return GetPosition(t);
		}

		public Orientation a(double t)
		{
			return GetRotation(t);
		}

		public DoubleVector3 CalculateSplineValue(float t)
		{
			return GetPosition(t);
		}

		public void CopyFrom(KeyframeTrack other)
		{
			previousPosition = other.previousPosition;
			lastPosition = other.lastPosition;
			previousOrientation = other.previousOrientation;
			lastOrientation = other.lastOrientation;
		}
	}
}
