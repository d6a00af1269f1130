using Physics;

namespace J
{
	/// <summary>
	/// Tracker used when the skier runs without auto-break: it only keeps the skied line.
	/// </summary>
	public class SimpleTracker : PhysicsTracker
	{
		public SimpleTracker(SkierPhysic skier, Magic.Game.Common.User.Weather weather) : base(skier, weather)
		{
		}
	}
}
