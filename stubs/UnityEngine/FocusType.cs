// Stand-in for the Unity engine: how a GUI control takes focus.
namespace UnityEngine
{
	public enum FocusType
	{
		Keyboard = 1
	}
}
