// Stand-in for the Unity engine: texture filtering modes.
namespace UnityEngine
{
	public enum FilterMode
	{
		Point = 0
	}
}
