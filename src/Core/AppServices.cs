namespace Core
{
	/// <summary>
	/// The swipe axis of the level-up pages, which sit side by side.
	/// </summary>
	public static class AppServices
	{
		public static class Display
		{
			public const i.AppServices.TouchState SwipeThreshold = i.AppServices.TouchState.Horizontal;
		}
	}
}
