using AchievementsAndAds;

namespace Physics
{
	/// <summary>The bone's world pose under the names the axle physics reads.</summary>
	public partial class BoneNode
	{
		public Matrix3 pX
		{
			get { return WorldRotation; }
		}

		public DoubleVector3 pV
		{
			get { return WorldPosition; }
		}
	}
}
