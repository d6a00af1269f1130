/*
 * Represents terrain as a height field and feeds its triangles to the JCapsule base through
 * Prepare and GetTriangle. The grid spans x from 0 to CellsX*scaleX and z from 0 to CellsZ*scaleZ,
 * and each cell holds two triangles. Prepare turns a local query box into a range of cells, drops
 * cells whose height range misses the box's Y span, and stores the triangle numbers in prepared.
 * GetTriangle later turns each number back into a cell and rebuilds that triangle's corner
 * vertices on demand.
 */
using System;
using Signals;

namespace CollisionEvents
{
	/// <summary>
	/// Height field: heights[x, z] on a grid with cell sizes scaleX and scaleZ, two triangles per cell.
	/// </summary>
	public class JCapsuleFaceVertices : JCapsule
	{
		private readonly double[,] heights;
		private readonly double scaleX;
		private readonly double scaleZ;
		private readonly BoundingBox bounds;

		public JCapsuleFaceVertices(double[,] heights, double scaleX, double scaleZ)
		{
			this.heights = heights;
			this.scaleX = scaleX;
			this.scaleZ = scaleZ;
			// The Y extent of the bounds is the lowest and highest sample over the whole grid; X
			// and Z run from 0 to the far grid edge.
			double min = double.MaxValue;
			double max = double.MinValue;
			foreach (double h in heights)
			{
				min = Math.Min(min, h);
				max = Math.Max(max, h);
			}
			bounds = new BoundingBox(new Series(0.0, min, 0.0), new Series((heights.GetLength(0) - 1) * scaleX, max, (heights.GetLength(1) - 1) * scaleZ));
		}

		/// <summary>
		/// Working clones share the same heights array instance with their source, because arrays
		/// are reference types, so the grid data is never duplicated.
		/// </summary>
		private JCapsuleFaceVertices(JCapsuleFaceVertices source)
		{
			heights = source.heights;
			scaleX = source.scaleX;
			scaleZ = source.scaleZ;
			bounds = source.bounds;
		}

		private int CellsX
		{
			get { return heights.GetLength(0) - 1; }
		}

		private int CellsZ
		{
			get { return heights.GetLength(1) - 1; }
		}

		public override int Prepare(ref BoundingBox box)
		{
			prepared.Clear();
			// Clamping keeps the range inside the grid; a box that lies wholly outside gives x0 >
			// x1 or z0 > z1, and the loops then add nothing.
			int x0 = Math.Max(0, (int)Math.Floor(box.Min.X / scaleX));
			int x1 = Math.Min(CellsX - 1, (int)Math.Floor(box.Max.X / scaleX));
			int z0 = Math.Max(0, (int)Math.Floor(box.Min.Z / scaleZ));
			int z1 = Math.Min(CellsZ - 1, (int)Math.Floor(box.Max.Z / scaleZ));
			for (int x = x0; x <= x1; x++)
			{
				for (int z = z0; z <= z1; z++)
				{
					// low and high are the extremes of the cell's four corner samples, so a cell
					// is skipped only when its whole height range lies above or below the box.
					double low = Math.Min(Math.Min(heights[x, z], heights[x + 1, z]), Math.Min(heights[x, z + 1], heights[x + 1, z + 1]));
					double high = Math.Max(Math.Max(heights[x, z], heights[x + 1, z]), Math.Max(heights[x, z + 1], heights[x + 1, z + 1]));
					if (high < box.Min.Y || low > box.Max.Y)
					{
						continue;
					}
					// Triangle numbering is 2*(x*CellsZ+z) and that plus one; with CellsZ = 3,
					// cell (1,2) is cell 5 and yields triangles 10 and 11.
					int cell = x * CellsZ + z;
					prepared.Add(cell * 2);
					prepared.Add(cell * 2 + 1);
				}
			}
			return prepared.Count;
		}

		private Series Vertex(int x, int z)
		{
			return new Series(x * scaleX, heights[x, z], z * scaleZ);
		}

		/// <summary>Triangles wind so their normal points up (+Y).</summary>
		protected override void GetTriangle(int triangle, out Series a, out Series b, out Series c)
		{
			// Reverses Prepare's numbering: triangle 11 gives cell 5, x = 5/3 = 1 and z = 5%3 = 2.
			int cell = triangle / 2;
			int x = cell / CellsZ;
			int z = cell % CellsZ;
			// Both triangles share the diagonal from (x+1,z) to (x,z+1): the even one takes the
			// corner (x,z) and the odd one takes the corner (x+1,z+1).
			if (triangle % 2 == 0)
			{
				a = Vertex(x, z);
				b = Vertex(x, z + 1);
				c = Vertex(x + 1, z);
			}
			else
			{
				a = Vertex(x + 1, z);
				b = Vertex(x, z + 1);
				c = Vertex(x + 1, z + 1);
			}
		}

		protected override BoundingBox GetLocalBounds()
		{
			return bounds;
		}

		protected override JCapsule CreateWorkingClone()
		{
			return new JCapsuleFaceVertices(this);
		}
	}
}
