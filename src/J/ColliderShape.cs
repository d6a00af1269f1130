using AchievementsAndAds;

namespace J
{
	/// <summary>
	/// Shape of a collider in the collider's own frame.
	/// </summary>
	public abstract class ColliderShape
	{
		/// <summary>Hit of the segment from..to (local frame) with the shape: fraction along it and surface normal.</summary>
		public abstract bool Raycast(DoubleVector3 from, DoubleVector3 to, out double fraction, out DoubleVector3 normal);

		/// <summary>Half size of the axis-aligned box around the shape, in the local frame, and its centre.</summary>
		public abstract void GetLocalBounds(out DoubleVector3 center, out DoubleVector3 halfSize);
	}
}
