// Stand-in for the Unity engine: where text sits inside its rectangle.
namespace UnityEngine
{
	public enum TextAnchor
	{
		UpperLeft = 0,
		UpperCenter = 1,
		MiddleLeft = 3,
		MiddleCenter = 4,
		MiddleRight = 5
	}
}
