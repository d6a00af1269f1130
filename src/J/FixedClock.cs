namespace J
{
	/// <summary>
	/// Physics world stepping with a fixed step length.
	/// </summary>
	public class FixedClock : IClock
	{
		public FixedClock(double timeStep) : base(timeStep)
		{
		}
	}
}
