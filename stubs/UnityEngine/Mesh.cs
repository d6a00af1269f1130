// Stand-in for the Unity engine: meshes and the components that hold, show or collide with them (geometry is kept, nothing drawn).
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Mesh : Object
	{
		public Vector3[] vertices { get; set; } = new Vector3[0];

		public Vector3[] normals { get; set; } = new Vector3[0];

		public Vector4[] tangents { get; set; } = new Vector4[0];

		public Vector2[] uv { get; set; } = new Vector2[0];

		public Vector2[] uv2 { get; set; } = new Vector2[0];

		public Color[] colors { get; set; } = new Color[0];

		public Color32[] colors32 { get; set; } = new Color32[0];

		public int[] triangles { get; set; } = new int[0];

		public Bounds bounds { get; set; }

		// The stand-in keeps one triangle list: one sub-mesh.
		public int subMeshCount { get { return 1; } }

		public void Clear()
		{
			this.vertices = new Vector3[0];
			this.normals = new Vector3[0];
			this.tangents = new Vector4[0];
			this.uv = new Vector2[0];
			this.uv2 = new Vector2[0];
			this.colors = new Color[0];
			this.colors32 = new Color32[0];
			this.triangles = new int[0];
			this.bounds = new Bounds();
		}

		public void RecalculateBounds()
		{
			Vector3[] v = this.vertices;
			if (v.Length == 0)
			{
				this.bounds = new Bounds();
				return;
			}
			Vector3 min = v[0];
			Vector3 max = v[0];
			foreach (Vector3 p in v)
			{
				min = new Vector3(System.Math.Min(min.x, p.x), System.Math.Min(min.y, p.y), System.Math.Min(min.z, p.z));
				max = new Vector3(System.Math.Max(max.x, p.x), System.Math.Max(max.y, p.y), System.Math.Max(max.z, p.z));
			}
			Bounds b = new Bounds();
			b.SetMinMax(min, max);
			this.bounds = b;
		}

		// The vertex order is already what the stand-in keeps; there is no GPU layout to improve.
		public void Optimize()
		{
		}

		public void CombineMeshes(CombineInstance[] combine)
		{
			this.CombineMeshes(combine, true, true);
		}

		// Joins the meshes into this one, each moved by its matrix (sub-meshes are always merged here).
		public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices)
		{
			List<Vector3> verts = new List<Vector3>();
			List<Vector3> norms = new List<Vector3>();
			List<Vector2> uvs = new List<Vector2>();
			List<Vector2> uvs2 = new List<Vector2>();
			List<Color> cols = new List<Color>();
			List<int> tris = new List<int>();
			foreach (CombineInstance ci in combine)
			{
				Mesh m = ci.mesh;
				if (m == null)
				{
					continue;
				}
				int offset = verts.Count;
				Matrix4x4 mat = useMatrices ? ci.transform : Matrix4x4.identity;
				foreach (Vector3 v in m.vertices)
				{
					Vector4 p = mat * new Vector4(v.x, v.y, v.z, 1f);
					verts.Add(new Vector3(p.x, p.y, p.z));
				}
				foreach (Vector3 n in m.normals)
				{
					norms.Add(mat.MultiplyVector(n));
				}
				uvs.AddRange(m.uv);
				uvs2.AddRange(m.uv2);
				cols.AddRange(m.colors);
				foreach (int t in m.triangles)
				{
					tris.Add(t + offset);
				}
			}
			this.vertices = verts.ToArray();
			this.normals = norms.Count == verts.Count ? norms.ToArray() : new Vector3[0];
			this.uv = uvs.Count == verts.Count ? uvs.ToArray() : new Vector2[0];
			this.uv2 = uvs2.Count == verts.Count ? uvs2.ToArray() : new Vector2[0];
			this.colors = cols.Count == verts.Count ? cols.ToArray() : new Color[0];
			this.triangles = tris.ToArray();
			this.RecalculateBounds();
		}
	}

	// Stand-in for the Unity engine: the mesh of an object.
	public sealed class MeshFilter : Component
	{
		public Mesh sharedMesh { get; set; }

		// As in the engine, reading the mesh of a filter that has none gives it a new empty one.
		public Mesh mesh
		{
			get { return this.sharedMesh ?? (this.sharedMesh = new Mesh()); }
			set { this.sharedMesh = value; }
		}
	}

	// Stand-in for the Unity engine: what shows an object (its materials; nothing is drawn).
	public class Renderer : Component
	{
		private Material[] materials = new Material[0];

		public bool enabled { get; set; } = true;

		public bool receiveShadows { get; set; } = true;

		public bool castShadows { get; set; } = true;

		public Material sharedMaterial
		{
			get { return this.materials.Length > 0 ? this.materials[0] : null; }
			set { this.materials = new[] { value }; }
		}

		public Material[] sharedMaterials
		{
			get { return (Material[])this.materials.Clone(); }
			set { this.materials = value ?? new Material[0]; }
		}

		// The object's own copy of its first material, made on first use, as in the engine.
		public Material material
		{
			get
			{
				if (this.materials.Length > 0 && this.materials[0] != null && !this.ownsMaterial)
				{
					this.materials[0] = new Material(this.materials[0]);
					this.ownsMaterial = true;
				}
				return this.sharedMaterial;
			}
			set
			{
				this.sharedMaterial = value;
				this.ownsMaterial = true;
			}
		}

		private bool ownsMaterial;

		// World bounds of the object's mesh.
		public Bounds bounds
		{
			get
			{
				Mesh m = this.GetComponent<MeshFilter>()?.sharedMesh ?? (this as SkinnedMeshRenderer)?.sharedMesh;
				if (m == null || m.vertices.Length == 0)
				{
					return new Bounds(this.transform.position, new Vector3(0f, 0f, 0f));
				}
				Bounds b = new Bounds(this.transform.TransformPoint(m.vertices[0]), new Vector3(0f, 0f, 0f));
				foreach (Vector3 v in m.vertices)
				{
					b.Encapsulate(this.transform.TransformPoint(v));
				}
				return b;
			}
		}
	}

	// Stand-in for the Unity engine: shows the mesh of the object's MeshFilter.
	public class MeshRenderer : Renderer
	{
	}

	// Stand-in for the Unity engine: shows a skinned mesh (there is no skeleton; the mesh stays as it is).
	public class SkinnedMeshRenderer : Renderer
	{
		public Mesh sharedMesh { get; set; }

		// A copy of the mesh as posed now; without bones that is the mesh itself.
		public void BakeMesh(Mesh mesh)
		{
			Mesh source = this.sharedMesh;
			if (source == null)
			{
				mesh.Clear();
				return;
			}
			mesh.vertices = (Vector3[])source.vertices.Clone();
			mesh.normals = (Vector3[])source.normals.Clone();
			mesh.tangents = (Vector4[])source.tangents.Clone();
			mesh.uv = (Vector2[])source.uv.Clone();
			mesh.uv2 = (Vector2[])source.uv2.Clone();
			mesh.colors = (Color[])source.colors.Clone();
			mesh.triangles = (int[])source.triangles.Clone();
			mesh.bounds = source.bounds;
		}
	}

	// Stand-in for the Unity engine: a level-of-detail group (data only).
	public class LODGroup : Component
	{
	}

	// Stand-in for the Unity engine: a collider; rays are tested against the shape for real.
	public class Collider : Component
	{
		public bool enabled { get; set; } = true;

		public virtual bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = new RaycastHit();
			return false;
		}
	}

	// Stand-in for the Unity engine: a collider shaped by a mesh (rays hit its triangles).
	public class MeshCollider : Collider
	{
		private Mesh meshValue;

		public Mesh sharedMesh
		{
			get { return this.meshValue ?? this.GetComponent<MeshFilter>()?.sharedMesh; }
			set { this.meshValue = value; }
		}

		public override bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = new RaycastHit();
			Mesh m = this.sharedMesh;
			if (m == null || !this.enabled)
			{
				return false;
			}
			Vector3[] v = m.vertices;
			int[] t = m.triangles;
			float best = maxDistance;
			bool hit = false;
			for (int i = 0; i + 2 < t.Length; i += 3)
			{
				Vector3 a = this.transform.TransformPoint(v[t[i]]);
				Vector3 b = this.transform.TransformPoint(v[t[i + 1]]);
				Vector3 c = this.transform.TransformPoint(v[t[i + 2]]);
				if (IntersectTriangle(ray, a, b, c, out float distance, out Vector3 normal) && distance <= best)
				{
					best = distance;
					hit = true;
					Vector3 o = ray.origin;
					Vector3 d = ray.direction;
					hitInfo.point = new Vector3(o.x + d.x * distance, o.y + d.y * distance, o.z + d.z * distance);
					hitInfo.normal = normal;
				}
			}
			return hit;
		}

		// Möller-Trumbore ray/triangle test; both faces count.
		private static bool IntersectTriangle(Ray ray, Vector3 a, Vector3 b, Vector3 c, out float distance, out Vector3 normal)
		{
			distance = 0f;
			Vector3 e1 = b - a;
			Vector3 e2 = c - a;
			normal = Vector3.Cross(e1, e2).normalized;
			Vector3 p = Vector3.Cross(ray.direction, e2);
			float det = Vector3.Dot(e1, p);
			if (System.Math.Abs(det) < 1e-8f)
			{
				return false;
			}
			float inv = 1f / det;
			Vector3 s = ray.origin - a;
			float u = Vector3.Dot(s, p) * inv;
			if (u < 0f || u > 1f)
			{
				return false;
			}
			Vector3 q = Vector3.Cross(s, e1);
			float w = Vector3.Dot(ray.direction, q) * inv;
			if (w < 0f || u + w > 1f)
			{
				return false;
			}
			distance = Vector3.Dot(e2, q) * inv;
			return distance >= 0f;
		}
	}
}
