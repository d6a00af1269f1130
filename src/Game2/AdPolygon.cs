/*
 * Keeps a polygon as paired 2D canvas points and 3D world points, and maps rectangles given in
 * that 2D space onto world positions. CalcWorldRect fits coefficients for each world axis from the
 * vertex pairs and evaluates them at four corners. TryMergeWith grows one polygon by another's
 * vertices when both 2D centres fall in the same integer cell and the two share a vertex.
 */
using UnityEngine;
using System.Collections.Generic;
using AchievementsAndAds;

namespace Game2
{
	// To pack AdRect into a MeshRenderers mesh, the relative canvas positions (Square in pixel space) should be in UVs and then
	// some code calculate the world space position from UVs.
	public class AdPolygon
	{
		/// <summary>
		/// points2D[i] pairs with points3D[i], and both lists are indexed with the same index, so
		/// they must stay the same length and order.
		/// </summary>
		public List<Vector2> points2D = new List<Vector2>();
		public List<Vector3> points3D = new List<Vector3>();
		
		/// <summary>
		/// Needs exactly four corners; each world coordinate comes out as c0 + c1*u + c2*v, with
		/// the c values fitted from the vertex pairs.
		/// </summary>
		public List<Vector3> CalcWorldRect(Vector2[] topLeftBotRight4)
		{
			Client.Logger.Assert(topLeftBotRight4.Length == 4, "VTPoly.CalcWorldRect(): AdRect does not have 4 corners.");
			
			Matrix mat1 = new Matrix(0, 0);
			Vector com1 = new Vector(0);
			com1.a(points3D.Count);
			mat1.a(points3D.Count, 3);
			Vector rowVec = new Vector(0);
			rowVec.a(3);
			Vector result0 = new Vector(0);
			Vector result1 = new Vector(0);
			Vector result2 = new Vector(0);
			result0.a(3);
			result1.a(3);
			result2.a(3);
			
			// Each vertex supplies the triple 1, u, v, matching the constant and two linear terms
			// of the evaluation below.
			for(int i = 0; i < points3D.Count; i++)
			{
				rowVec.A(0, 1);
				rowVec.A(1, points2D[i].x);
				rowVec.A(2, points2D[i].y);
				mat1.A(i, rowVec);
			}
			
			Matrix comInv = mat1.B();
			Matrix comInv2 = new Matrix(0, 0);
			(comInv * mat1).A(ref comInv2);
			// compound depends only on the 2D points, so it is built once and reused for the x, y
			// and z fits.
			Matrix compound = comInv2 * comInv;
			
			double sumX = 0;
			double sumZ = 0;
			
			for(int i = 0; i < points3D.Count; i++)
			{
				sumX += points2D[i].x;
				sumZ += points2D[i].y;
			}
			
			sumX /= points3D.Count;
			sumZ /= points3D.Count;
			
			// Floors the mean by truncating and stepping down when negative: 2.7 gives 2, and -1.5
			// gives -1 and then -2.
			int intPartOfSumX = (int)sumX;
			if(sumX < 0) { intPartOfSumX--; }
			int intPartOfSumZ = (int)sumZ;
			if(sumZ < 0) { intPartOfSumZ--; }
			
			for(int i = 0; i < points3D.Count; i++)
			{
				com1.A(i, points3D[i].x);
			}
			
			result0 = compound * com1;
			
			for(int i = 0; i < points3D.Count; i++)
			{
				com1.A(i, points3D[i].y);
			}
			
			result1 = compound * com1;
			
			for(int i = 0; i < points3D.Count; i++)
			{
				com1.A(i, points3D[i].z);
			}
			
			result2 = compound * com1;
			
			List<Vector3> worldCorners = new List<Vector3>();
			for(int i = 0; i < 4; i++)
			{
				// Corners are offsets within the integer cell of the 2D mean, so that cell is
				// added back before evaluation; for example, a mean u of 3.4 and a corner u of 0.5
				// evaluate at u 3.5.
				worldCorners.Add(new Vector3(
					(float)(result0.A(0) + result0.A(1) * (topLeftBotRight4[i].x + (double)intPartOfSumX) + result0.A(2) * (topLeftBotRight4[i].y + (double)intPartOfSumZ)),
					(float)(result1.A(0) + result1.A(1) * (topLeftBotRight4[i].x + (double)intPartOfSumX) + result1.A(2) * (topLeftBotRight4[i].y + (double)intPartOfSumZ)),
					(float)(result2.A(0) + result2.A(1) * (topLeftBotRight4[i].x + (double)intPartOfSumX) + result2.A(2) * (topLeftBotRight4[i].y + (double)intPartOfSumZ))
				));
			}
			
			return worldCorners;
		}
		
		// Only adds new vertices if polys are connected.
		public bool TryMergeWith(ref AdPolygon newPoly)
		{
			// Early out if not connected
			Vector2 oldPolyMiddle = MiddlePoint();
			Vector2 newPolyMiddle = newPoly.MiddlePoint();
			
			// Uses the same truncate-then-step-down floor as CalcWorldRect; polygons whose centres
			// lie in different integer cells are never merged.
			int oldIntPartOfCenterX = (int)oldPolyMiddle.x;
			if(oldPolyMiddle.x < 0) { oldIntPartOfCenterX--; }
			int oldIntPartOfCenterY = (int)oldPolyMiddle.y;
			if(oldPolyMiddle.y < 0) { oldIntPartOfCenterY--; }
			int newIntPartOfCenterX = (int)newPolyMiddle.x;
			if(newPolyMiddle.x < 0) { newIntPartOfCenterX--; }
			int newIntPartOfCenterY = (int)newPolyMiddle.y;
			if(newPolyMiddle.y < 0) { newIntPartOfCenterY--; }
			
			if(oldIntPartOfCenterX != newIntPartOfCenterX || oldIntPartOfCenterY != newIntPartOfCenterY)
			{
				return false;
			}
			
			// Check polys for shared vertices
			bool foundSharedVertices = false;
			for(int i = 0; i < points3D.Count; i++)
			{
				for(int j = 0; j < newPoly.points3D.Count; j++)
				{
					// One pair matching in both position and UV is enough to count as connected.
					if(VertsAreEqual(points3D[i], newPoly.points3D[j],
						             points2D[i], newPoly.points2D[j]))
					{
						foundSharedVertices = true;
						break;
					}
				}
				if(foundSharedVertices) { break; }
			}
			
			if(!foundSharedVertices)
			{
				return false;
			}
			
			// Copies every vertex of newPoly, shared ones included, so the merged lists can hold
			// duplicates; newPoly's own lists are not modified.
			for(int j = 0; j < newPoly.points3D.Count; j++)
			{
				points3D.Add(new Vector3(newPoly.points3D[j].x, newPoly.points3D[j].y, newPoly.points3D[j].z));
				points2D.Add(new Vector2(newPoly.points2D[j].x, newPoly.points2D[j].y));
			}
			
			return true;
		}
		
		private bool VertsAreEqual(Vector3 vert1, Vector3 vert2, Vector2 vert1Uv, Vector2 vert2Uv)
		{
			return vert1 == vert2 && vert1Uv == vert2Uv;
		}
		
		// Returns the center coordinates of an 2d adSlot.
		private Vector2 MiddlePoint()
		{
			// An empty polygon reports (0, 0), which puts it in cell (0, 0) for the merge check.
			if(points2D.Count == 0)
			{
				return new Vector2(0.0f, 0.0f);
			}
			
			Vector2 middleOfPoly = points2D[0];
			for(int i = 1; i < points2D.Count; i++)
			{
				middleOfPoly += points2D[i];
			}
			
			return middleOfPoly / points2D.Count;
		}
	}
}
