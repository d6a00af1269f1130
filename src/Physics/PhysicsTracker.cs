using System.Collections.Generic;
using AchievementsAndAds;

namespace Physics
{
	/// <summary>
	/// Follows a skier through the run and keeps the line it skied: a point each time the board has
	/// moved a metre on. The weather is kept with the line.
	/// </summary>
	public class PhysicsTracker
	{
		private const double PointSpacing = 1.0;
		protected readonly SkierPhysic skier;
		protected readonly Magic.Game.Common.User.Weather weather;
		protected readonly List<DoubleVector3> points = new List<DoubleVector3>();

		public PhysicsTracker( SkierPhysic skier, Magic.Game.Common.User.Weather weather )
		{
			this.skier = skier;
			this.weather = weather;
		}

		public List<DoubleVector3> Points
		{
			get { return points; }
		}

		public Magic.Game.Common.User.Weather Weather
		{
			get { return weather; }
		}

		public virtual void Update()
		{
			DoubleVector3 position = skier.GetHeading();
			if ( points.Count == 0 || ( position - points[points.Count - 1] ).Length() >= PointSpacing )
			{
				points.Add( position );
			}
		}

		public virtual void OnDestroy()
		{
			points.Clear();
		}
	}
}
