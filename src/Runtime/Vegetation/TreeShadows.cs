/*
 * Builds one batched mesh of ground-placed quads, one per kept tree, from records given through
 * AddTreeData, and keeps its material's blend distances in step with the parent TreeSystem. It
 * uses the same quad layout as TreeMesh but with a fixed 5 by 10 base size, the tree's X and Y
 * scale, and the ground's hit normal instead of a packed rotation. Update only syncs the
 * _BlendDistFar and _BlendDistNear material values and never creates objects.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Runtime.Vegetation
{
	[ObfuscatorSkipMonoBehaviour]
	public class TreeShadows : MonoBehaviour
	{
		public string Filename;
		public bool UseGlobalBlendDistances = true;
		public float Density = 1.0f;
		public float BlendDistanceNear = 15.0f;
		public float BlendDistanceCrossover = 25.0f;
		public float BlendDistanceFar = 35.0f;
		public GameObject Camera;
		public List<GameObject> GroundCollision;
		
		
		protected List<TreeSystem.TreeInstance> mTreeInstances;
		protected TreeSystem mTreeSystem;
		protected float mBlendDistanceCrossover = 25.0f;
		protected float mBlendDistanceNear = 15.0f;
		protected float mBlendDistanceFar = 35.0f;
		
		public void Start()
		{
		}
		
		/// <summary>
		/// Does nothing until AddTreeData has supplied a list. When UseGlobalBlendDistances is set,
		/// the parent's TreeSystem overrides the distance fields.
		/// </summary>
		public void Update()
		{
			if (Camera == null)
			{
				Debug.Log("camera is null");
				return;
			}
			
			if ( mTreeInstances == null)
			{
				return;
			}
			
			if (mTreeSystem == null)
			{
				mTreeSystem = transform.parent.gameObject.GetComponent<TreeSystem>();
			}
			
			if (mTreeSystem != null)
			{
				if (UseGlobalBlendDistances)
				{
					BlendDistanceCrossover = mTreeSystem.BlendCrossover;
					BlendDistanceNear = mTreeSystem.BlendNear;
					BlendDistanceFar = mTreeSystem.BlendFar;
				}
			}
 			
 			bool changedFade = false;
			if (BlendDistanceFar != mBlendDistanceFar)
			{
				mBlendDistanceFar = BlendDistanceFar;
				changedFade = true;
			}
			
			// As in TreeMesh, this material receives the crossover distance as its _BlendDistFar
			// value.
			if (BlendDistanceCrossover != mBlendDistanceCrossover)
			{
				mBlendDistanceCrossover = BlendDistanceCrossover;
				MeshRenderer mr = GetComponent<MeshRenderer>();
				if (mr.sharedMaterial != null)
				{
					mr.sharedMaterial.SetFloat("_BlendDistFar", mBlendDistanceCrossover);
				}
				
				changedFade = true;
			}
			
			if (BlendDistanceNear != mBlendDistanceNear)
			{
				mBlendDistanceNear = BlendDistanceNear;
				MeshRenderer mr = GetComponent<MeshRenderer>();
				if (mr.sharedMaterial != null)
				{
					mr.sharedMaterial.SetFloat("_BlendDistNear", mBlendDistanceNear);
				}
			}
		}
		
		public void AddTreeData(List<TreeSystem.TreeInstance> treeInstances)
		{
			if (mTreeInstances == null)
			{
				mTreeInstances = new List<TreeSystem.TreeInstance>();
			}

			mTreeInstances.AddRange(treeInstances);
		}

		public void AddTreeData(TreeSystem.TreeInstance treeInstance)
		{
			if (mTreeInstances == null)
			{
				mTreeInstances = new List<TreeSystem.TreeInstance>();
			}

			mTreeInstances.Add(treeInstance);
		}

		/// <summary>
		/// AddTreeData must have run first, because the list is counted here without a null check.
		/// Trees are filtered by 1 - Density and capped at 16250 quads, which keeps the vertex
		/// count at or below 65000.
		/// </summary>
		public void CreateShadows()
		{
			Vector2 preScale = new Vector2(5.0f, 10.0f);
			
			int num = 0;
			
			foreach (TreeSystem.TreeInstance tree in mTreeInstances)
			{
				if (tree.Priority >= (1.0f - Density) )	// if density is 0, all of them will be cut
				{
					num++;
				}
			}
			
			const int MaxSegment = 16250;
			
			if (num > MaxSegment)
			{
				Client.Logger.UnityDebugLogWarning("TreeShadows: too many trees for one mesh: "+num, null);
				num = MaxSegment;
			}
			
			// build list of colliders
			List<Collider> collisionObjects = new List<Collider>();
			
			if(GroundCollision != null)
			{
					foreach(GameObject go in GroundCollision)
				{
					Collider col = go.GetComponent<Collider>();
					if (col != null)
					{
						collisionObjects.Add(col);
					}
				}
			}
			
			// A MeshFilter is needed on this object; the new mesh replaces whatever it held.
			MeshFilter meshFilter = GetComponent<MeshFilter>();
			
			Mesh mesh = new Mesh();
			
			meshFilter.mesh = mesh;
			
			Vector3[] vertices = new Vector3[num*4];
			Vector3[] normals = new Vector3[num*4];
			Vector2[] uv = new Vector2[num*4];
			Vector2[] uv2 = new Vector2[num*4];
			int[] triangles = new int[num*6];
			Color[] lodcolors = new Color[num*4];
			
			// Both corners start at zero, so the box always contains the origin.
			Vector3 boundsMin = Vector3.zero;
			Vector3 boundsMax = Vector3.zero;
			
			int treeNum = 0;
			foreach (TreeSystem.TreeInstance tree in mTreeInstances)
			{
				if (tree == null)
				{
					continue;
				}
				
				if (tree.Priority < (1.0f - Density))
				{
					continue;
				}
				
				if (treeNum == MaxSegment)
				{
					break;
				}
				
				// set bounds
				if (tree.Position.x < boundsMin.x)
				{
					boundsMin.x = tree.Position.x;
				}
				if (tree.Position.y < boundsMin.y)
				{
					boundsMin.y = tree.Position.y;
				}
				if (tree.Position.z < boundsMin.z)
				{
					boundsMin.z = tree.Position.z;
				}
				if (tree.Position.x > boundsMax.x)
				{
					boundsMax.x = tree.Position.x;
				}
				if (tree.Position.y > boundsMax.y)
				{
					boundsMax.y = tree.Position.y;
				}
				if (tree.Position.z > boundsMax.z)
				{
					boundsMax.z = tree.Position.z;
				}
				
				
				int vertIndex = treeNum * 4;
				int triIndex = treeNum * 6;
				
				// create a matrix out of it
				Matrix4x4 rot = Matrix4x4.TRS(Vector3.zero, tree.Rotation, new Vector3(1.0f, 1.0f, 1.0f));
				// The rotation's up axis is the default normal; a ground hit replaces both the
				// position and the normal with those of the hit point.
				Vector3 p = rot.GetColumn(1);	// normal
				Vector3 normal = p;

				// try clamping onto terrain
				foreach(Collider collision in collisionObjects)
				{
					// The ray is cast from 20 units above over 50 units, and the first collider
					// hit wins. The snapped position is stored back in the shared record, and
					// unlike TreeMesh no downward offset is applied.
					Ray terrainCheck = new Ray(tree.Position + Vector3.up * 20.0f, Vector3.down);
					RaycastHit terrainHit;
					
					if (collision.Raycast(terrainCheck, out terrainHit, 50.0f) == true)
					{
						tree.Position = terrainHit.point;
						normal = terrainHit.normal;
						break;
					}
					
				}
				
				// vertices
				for (int i = 0; i < 4; i++)
				{
					vertices[vertIndex + i] = tree.Position;
					normals[vertIndex + i] = normal;
					lodcolors[vertIndex + i] = tree.Shade;
				}
				
				// tris
				triangles[triIndex + 0] = 0 + vertIndex;
				triangles[triIndex + 1] = 2 + vertIndex;
				triangles[triIndex + 2] = 1 + vertIndex;
				triangles[triIndex + 3] = 3 + vertIndex;
				triangles[triIndex + 4] = 1 + vertIndex;
				triangles[triIndex + 5] = 2 + vertIndex;
				
				// uvs / uvs2
				uv[vertIndex + 0] = new Vector2(1, 0);
				uv[vertIndex + 1] = new Vector2(0, 0);
				uv[vertIndex + 2] = new Vector2(1, 1);
				uv[vertIndex + 3] = new Vector2(0, 1);
				
				// Example: Scale (1,2,1) gives a 5 by 20 quad and a reach of 2.5 + 20 = 22.5, so
				// the bounds grow by 22.5 on every axis around the base.
				Vector2 scale = new Vector2(preScale.x * tree.Scale.x, preScale.y * tree.Scale.y);
				float reach = scale.x * 0.5f + scale.y;
				boundsMin = Vector3.Min(boundsMin, tree.Position - Vector3.one * reach);
				boundsMax = Vector3.Max(boundsMax, tree.Position + Vector3.one * reach);
				
				uv2[vertIndex + 0] = new Vector2( -scale.x * 0.5f, 0);
				uv2[vertIndex + 1] = new Vector2( scale.x * 0.5f, 0);
				uv2[vertIndex + 2] = new Vector2( -scale.x * 0.5f, scale.y);
				uv2[vertIndex + 3] = new Vector2( scale.x * 0.5f, scale.y);
				
				treeNum++;
			
			}
			
			// assign mesh
			mesh.vertices = vertices;
			mesh.normals = normals;
			// Vertices go in before triangles so the indices are valid when they are assigned.
			mesh.triangles = triangles;
			mesh.uv = uv;
			mesh.uv2 = uv2;
			mesh.colors = lodcolors;
			
			Bounds bounds = new Bounds();
			bounds.SetMinMax(boundsMin, boundsMax);
			mesh.bounds = bounds;
		}
	}
}
