// Stand-in for the Unity engine: camera frustum planes and box-against-planes tests.
using System;

namespace UnityEngine
{
	public static class GeometryUtility
	{
		// Unity's default clip distances; the stand-in camera has no others.
		private const float NearClip = 0.3f;
		private const float FarClip = 1000f;

		// The six planes around what camera sees, normals pointing inward, in Unity's order:
		// left, right, bottom, top, near, far.
		public static Plane[] CalculateFrustumPlanes(Camera camera)
		{
			Transform t = camera.transform;
			Vector3 p = t.position;
			Quaternion q = t.rotation;
			Vector3 r = q * Vector3.right;
			Vector3 u = q * Vector3.up;
			Vector3 f = q * Vector3.forward;
			float aspect = Screen.height > 0 ? (float)Screen.width / Screen.height : 1f;
			float tanV = (float)Math.Tan(camera.fieldOfView * Mathf.Deg2Rad * 0.5f);
			float tanH = tanV * aspect;
			Plane[] planes = new Plane[6];
			planes[0] = Through(r + f * tanH, p);
			planes[1] = Through(-r + f * tanH, p);
			planes[2] = Through(u + f * tanV, p);
			planes[3] = Through(-u + f * tanV, p);
			planes[4] = new Plane(f, -Vector3.Dot(f, p) - NearClip);
			planes[5] = new Plane(-f, Vector3.Dot(f, p) + FarClip);
			return planes;
		}

		// True unless the box lies wholly outside one of the planes.
		public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
		{
			Vector3 c = bounds.center;
			Vector3 e = bounds.size * 0.5f;
			foreach (Plane plane in planes)
			{
				Vector3 n = plane.normal;
				float reach = Math.Abs(n.x) * e.x + Math.Abs(n.y) * e.y + Math.Abs(n.z) * e.z;
				if (Vector3.Dot(n, c) + plane.distance + reach < 0f)
				{
					return false;
				}
			}
			return true;
		}

		private static Plane Through(Vector3 normal, Vector3 point)
		{
			Vector3 n = normal.normalized;
			return new Plane(n, -Vector3.Dot(n, point));
		}
	}
}
