// Stand-in for the Unity engine: the stages of a touch.
namespace UnityEngine
{
	public enum TouchPhase
	{
		Began = 0,
		Ended = 3,
		Canceled = 4
	}
}
