using UnityEngine;

namespace RuntimeFlags
{
	/// <summary>
	/// Whether the player is pressing: a screen waits for a press, or for a press to be let go,
	/// before it goes on (skipping result animations, starting a race).
	/// </summary>
	public static class GameLoader
	{
		/// <summary>
		/// A mouse button, a touch or the confirm keys (Return, Space) is held.
		/// </summary>
		public static bool b()
		{
			return Input.GetMouseButton(0) || Input.touchCount > 0 || Input.GetKey(KeyCode.Return) || Input.GetKey(KeyCode.Space);
		}

		public static bool IsLoaded()
		{
			return GameLoader.b();
		}

		public static bool IsPaused()
		{
			return GameLoader.b();
		}

		/// <summary>
		/// Nothing is held.
		/// </summary>
		public static bool IsReady()
		{
			return !GameLoader.b();
		}
	}
}
