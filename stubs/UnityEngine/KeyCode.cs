// Stand-in for the Unity engine: keyboard key codes (Unity's numbers).
namespace UnityEngine
{
	public enum KeyCode
	{
		None = 0,
		Return = 13,
		Escape = 27,
		Space = 32,
		R = 114,
		UpArrow = 273,
		DownArrow = 274,
		RightArrow = 275,
		LeftArrow = 276,
		F1 = 282,
		F5 = 286,
		F9 = 290
	}
}
