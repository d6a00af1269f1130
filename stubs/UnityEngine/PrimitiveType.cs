// Stand-in for the Unity engine: the built-in primitive meshes (Unity's numbers).
namespace UnityEngine
{
	public enum PrimitiveType
	{
		Cube = 3
	}
}
