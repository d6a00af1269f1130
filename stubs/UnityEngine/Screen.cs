// Stand-in for the Unity engine: the screen size (set by the host) and cursor visibility.
namespace UnityEngine
{
	public static class Screen
	{
		public static int width { get; internal set; } = 1024;

		public static int height { get; internal set; } = 768;

		public static float dpi { get; internal set; } = 96f;

		public static bool showCursor { get; set; } = true;
	}
}
