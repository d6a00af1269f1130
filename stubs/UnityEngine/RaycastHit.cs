// Stand-in for the Unity engine: the result of a ray cast (where it hit and the surface there).
namespace UnityEngine
{
	public struct RaycastHit
	{
		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
	}
}
