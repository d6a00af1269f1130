using UnityEngine;

namespace RuntimeFlags
{
	/// <summary>
	/// Whether the player is pressing: a screen waits for a press, or for a press to be let go,
	/// before it goes on (skipping result animations, starting a race).
	/// </summary>
	public static class PressInput
	{
		/// <summary>
		/// A mouse button, a touch or the confirm keys (Return, Space) is held.
		/// </summary>
		public static bool IsPressed()
		{
			return Input.GetMouseButton(0) || Input.touchCount > 0 || Input.GetKey(KeyCode.Return) || Input.GetKey(KeyCode.Space);
		}

		/// <summary>
		/// Nothing is held.
		/// </summary>
		public static bool IsReady()
		{
			return !PressInput.IsPressed();
		}
	}
}
