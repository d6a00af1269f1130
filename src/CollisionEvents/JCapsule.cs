using System.Collections.Generic;
using AchievementsAndAds;
using Signals;

namespace CollisionEvents
{
	/// <summary>
	/// Shape made of many triangles. Prepare picks the triangles near a box or ray, SetCurrentShape
	/// selects one, and the support mapping then answers for that triangle. Prepare and
	/// SetCurrentShape change state, so they run on a working clone.
	/// </summary>
	public abstract class JCapsule : JInjectivVertices
	{
		protected readonly List<int> prepared = new List<int>();
		protected Series vertexA;
		protected Series vertexB;
		protected Series vertexC;
		private readonly Stack<JCapsule> clones = new Stack<JCapsule>();
		private JCapsule owner;

		/// <summary>Picks the triangles whose bounds overlap the box (local frame); returns their count.</summary>
		public abstract int Prepare(ref BoundingBox box);

		/// <summary>Picks the triangles near the segment origin..origin+delta (local frame); returns their count.</summary>
		public int Prepare(ref Series origin, ref Series delta)
		{
			Series end = origin + delta;
			BoundingBox box = BoundingBox.FromPoints(new Series[] { origin, end });
			return Prepare(ref box);
		}

		/// <summary>Selects the index-th prepared triangle.</summary>
		public void SetCurrentShape(int index)
		{
			GetTriangle(prepared[index], out vertexA, out vertexB, out vertexC);
		}

		protected abstract void GetTriangle(int triangle, out Series a, out Series b, out Series c);

		/// <summary>Box around the whole shape in its own frame.</summary>
		protected abstract BoundingBox GetLocalBounds();

		protected abstract JCapsule CreateWorkingClone();

		public JCapsule RequestWorkingClone()
		{
			JCapsule clone = null;
			lock (clones)
			{
				if (clones.Count > 0)
				{
					clone = clones.Pop();
				}
			}
			if (clone == null)
			{
				clone = CreateWorkingClone();
				clone.owner = this;
			}
			return clone;
		}

		public void ReturnWorkingClone()
		{
			if (owner == null)
			{
				return;
			}
			prepared.Clear();
			lock (owner.clones)
			{
				owner.clones.Push(this);
			}
		}

		public override void SupportMapping(ref Series direction, out Series result)
		{
			result = vertexA;
			double best = Series.Dot(ref vertexA, ref direction);
			double dot = Series.Dot(ref vertexB, ref direction);
			if (dot > best)
			{
				best = dot;
				result = vertexB;
			}
			dot = Series.Dot(ref vertexC, ref direction);
			if (dot > best)
			{
				result = vertexC;
			}
		}

		public override void SupportCenter(out Series center)
		{
			center = (vertexA + vertexB + vertexC) * (1.0 / 3.0);
		}

		/// <summary>Unit normal of the selected triangle (counter-clockwise front).</summary>
		public void GetNormal(out Series normal)
		{
			Series edge1 = vertexB - vertexA;
			Series edge2 = vertexC - vertexA;
			Series.Cross(ref edge1, ref edge2, out normal);
			normal.Normalize();
		}

		public override void GetBoundingBox(ref DoubleMatrix3 orientation, out BoundingBox box)
		{
			Series[] corners = new Series[8];
			GetLocalBounds().GetCorners(corners);
			for (int i = 0; i < 8; i++)
			{
				Series.Transform(ref corners[i], ref orientation, out corners[i]);
			}
			box = BoundingBox.FromPoints(corners);
		}
	}
}
