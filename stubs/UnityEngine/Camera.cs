// Stand-in for the Unity engine: cameras, lights, and the draw calls (Graphics, Gizmos), which draw nothing.
namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public float fieldOfView { get; set; } = 60f;

		public RenderTexture targetTexture { get; set; }

		// The first enabled camera tagged MainCamera.
		public static Camera main
		{
			get
			{
				foreach (GameObject go in GameObject.FindGameObjectsWithTag("MainCamera"))
				{
					Camera c = go.GetComponent<Camera>();
					if (c != null && c.enabled)
					{
						return c;
					}
				}
				return null;
			}
		}
	}

	// Stand-in for the Unity engine: a light (switched on and off; it lights nothing).
	public class Light : Behaviour
	{
	}

	// Stand-in for the Unity engine: copies and mesh draws; with no renderer there is nothing to draw.
	public static class Graphics
	{
		public static void Blit(RenderTexture source, RenderTexture dest)
		{
		}

		public static void Blit(RenderTexture source, RenderTexture dest, Material mat)
		{
		}

		public static void DrawMeshNow(Mesh mesh, Vector3 position, Quaternion rotation)
		{
		}
	}

	// Stand-in for the Unity engine: editor gizmos (the colour is kept; lines and cubes are not shown).
	public static class Gizmos
	{
		public static Color color { get; set; } = new Color(1f, 1f, 1f, 1f);

		public static void DrawLine(Vector3 from, Vector3 to)
		{
		}

		public static void DrawCube(Vector3 center, Vector3 size)
		{
		}
	}
}
