// Stand-in for the Unity engine: texture pixel formats (Unity's numbers).
namespace UnityEngine
{
	public enum TextureFormat
	{
		RGBA32 = 4,
		ARGB32 = 5
	}
}
