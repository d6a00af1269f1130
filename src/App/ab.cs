namespace App
{
	/// <summary>
	/// Holds the callback type the XP bar hands to CoinTween.cy (a value per tween step).
	/// </summary>
	public class ab
	{
		public delegate void TweenCallback(double value);
	}
}
