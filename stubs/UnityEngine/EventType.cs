// Stand-in for the Unity engine: kinds of GUI event (Unity's numbers).
namespace UnityEngine
{
	public enum EventType
	{
		KeyUp = 5
	}
}
