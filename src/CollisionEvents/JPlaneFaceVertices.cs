/*
 * Holds a triangle mesh as shared vertices plus an index array in which every three entries form
 * one triangle. The constructor precomputes a box for each triangle and one for the whole mesh.
 * Prepare then scans all triangles and keeps those whose box overlaps the query box, and
 * GetTriangle reads a kept triangle's three vertices through its indices.
 */
using Signals;

namespace CollisionEvents
{
	/// <summary>
	/// Triangle mesh: vertices and a list of index triples.
	/// </summary>
	public class JPlaneFaceVertices : JCapsule
	{
		private readonly Series[] vertices;
		private readonly int[] triangles;
		private readonly BoundingBox[] triangleBounds;
		private readonly BoundingBox bounds;

		public JPlaneFaceVertices(Series[] vertices, int[] triangles)
		{
			this.vertices = vertices;
			this.triangles = triangles;
			// Integer division drops leftover indices: a triangles array of length 10 gives 3
			// triangles, and index 9 is never used.
			triangleBounds = new BoundingBox[triangles.Length / 3];
			for (int i = 0; i < triangleBounds.Length; i++)
			{
				triangleBounds[i] = BoundingBox.FromPoints(new Series[] { vertices[triangles[i * 3]], vertices[triangles[i * 3 + 1]], vertices[triangles[i * 3 + 2]] });
			}
			// The overall bounds include every vertex, even vertices that no triangle references.
			bounds = BoundingBox.FromPoints(vertices);
		}

		/// <summary>
		/// The clone shares the arrays and precomputed boxes with its source instead of rebuilding
		/// them.
		/// </summary>
		private JPlaneFaceVertices(JPlaneFaceVertices source)
		{
			vertices = source.vertices;
			triangles = source.triangles;
			triangleBounds = source.triangleBounds;
			bounds = source.bounds;
		}

		/// <summary>
		/// Linear scan over every triangle box; the triangle numbers stored in prepared are the
		/// same indices that GetTriangle takes.
		/// </summary>
		public override int Prepare(ref BoundingBox box)
		{
			prepared.Clear();
			for (int i = 0; i < triangleBounds.Length; i++)
			{
				if (triangleBounds[i].Overlaps(ref box))
				{
					prepared.Add(i);
				}
			}
			return prepared.Count;
		}

		protected override void GetTriangle(int triangle, out Series a, out Series b, out Series c)
		{
			a = vertices[triangles[triangle * 3]];
			b = vertices[triangles[triangle * 3 + 1]];
			c = vertices[triangles[triangle * 3 + 2]];
		}

		protected override BoundingBox GetLocalBounds()
		{
			return bounds;
		}

		protected override JCapsule CreateWorkingClone()
		{
			return new JPlaneFaceVertices(this);
		}
	}
}
