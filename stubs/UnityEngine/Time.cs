// Stand-in for the Unity engine: game time, advanced by the player loop in fixed steps so runs repeat exactly.
namespace UnityEngine
{
	public static class Time
	{
		private static float timeScaleValue = 1f;

		internal const float FrameStep = 1f / 30f;
		internal static float unscaledDelta;
		internal static bool inFixedUpdate;

		public static float time { get; internal set; }

		public static float deltaTime
		{
			get { return inFixedUpdate ? fixedDeltaTime : unscaledDelta * timeScaleValue; }
		}

		public static float fixedDeltaTime { get; set; } = 0.02f;

		public static float maximumDeltaTime { get; set; } = 1f / 3f;

		public static float realtimeSinceStartup { get; internal set; }

		public static int frameCount { get; internal set; }

		public static float timeScale
		{
			get { return timeScaleValue; }
			set { timeScaleValue = value < 0f ? 0f : value; }
		}
	}
}
