using TouchState = i.AppServices.TouchState;

/// <summary>
/// The swipe axes by the names the menus use for them: pages side by side swipe horizontally,
/// lists and long texts vertically.
/// </summary>
public static class AppServices
{
	public static class Orientation
	{
		public const TouchState Horizontal = TouchState.Horizontal;
	}

	public static class SwipeDirection
	{
		public const TouchState Vertical = TouchState.Vertical;
	}

	public static class UiSettings
	{
		public const TouchState SwipeFactor = TouchState.Horizontal;
	}

	public static class SwipeStyle
	{
		public const TouchState SwipeSpeedFactor = TouchState.Vertical;
	}

	public static class ResizingStrategy
	{
		public const TouchState ALWAYS = TouchState.Vertical;
	}

	public static class iB
	{
		public const TouchState aYi = TouchState.Horizontal;

		public const TouchState aYJ = TouchState.Vertical;
	}
}
