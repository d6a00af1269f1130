using AchievementsAndAds;

namespace J
{
	/// <summary>
	/// Result of a ray cast into the physics world.
	/// </summary>
	public class RaycastHit2
	{
		/// <summary>Distance from the ray start to the hit point.</summary>
		public double Bcp;

		/// <summary>Surface normal at the hit.</summary>
		public DoubleVector3 Bcq;

		/// <summary>Hit point.</summary>
		public DoubleVector3 Bcr;

		/// <summary>Material of the collider that was hit.</summary>
		public JK BcQ;

		public TrackCollider Collider;
	}
}
