/*
 * Draws a forest as one batched mesh of quads and swaps in real prefab copies for trees near the
 * camera. Tree records arrive through AddTreeData. CreateTreeMesh then bakes one four-vertex quad
 * per kept tree, snapped to ground colliders, with size and orientation packed into the normals
 * and the second UV set. Each Update reads blend distances and modes from the TreeSystem on the
 * parent object and pushes changed distances into the materials. It then creates, shows, hides or
 * destroys each tree's prefab copy by its horizontal distance to the camera. Trees whose Priority
 * is below 1 - Density are skipped in both passes.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Runtime.Vegetation
{
	[ExecuteInEditMode]
	[ObfuscatorSkipMonoBehaviour]
	public class TreeMesh : MonoBehaviour
	{
		public bool UseGlobalBlendDistances = true;
		public float Density = 1.0f;
		public float BlendDistanceNear = 15.0f;
		public float BlendDistanceCrossover = 25.0f;
		public float BlendDistanceFar = 35.0f;
		public GameObject Camera;
		public GameObject PrefabMesh;
		public List<GameObject> GroundCollision;
		
		
		protected List<TreeSystem.TreeInstance> mTreeInstances;
		protected TreeSystem mTreeSystem;
		/// <summary>
		/// These hold the last distances sent to the materials; Update compares the public fields
		/// against them so SetFloat runs only when a value changes.
		/// </summary>
		protected float mBlendDistanceCrossover = 25.0f;
		protected float mBlendDistanceNear = 15.0f;
		protected float mBlendDistanceFar = 35.0f;
		protected float mTreeRadius = 5f;
		
		protected bool mLightmapMode;
		protected bool mShowInEditor;
		
		public void Start()
		{
		}

		public void OnDestroy()
		{
		}

		public void Update()
		{
			if (Camera == null)
			{
				Debug.LogError("camera is null");
				return;
			}
			
			Vector3 cameraPos = Camera.transform.position;
			
			if ( (mTreeInstances == null) || (mTreeInstances.Count == 0) )
			{
				return;
			}
			
			if (mTreeSystem == null)
			{
				// The parent object must carry a TreeSystem; it is looked up once and then cached.
				mTreeSystem = transform.parent.gameObject.GetComponent<TreeSystem>();
			}

			if (mTreeSystem.ShowInEditor != mShowInEditor)
			{
				mShowInEditor = mTreeSystem.ShowInEditor;
			}
			
			// this fixes problems when exiting play mode
			bool changedEditMode = false;
			
			// In edit mode nothing happens unless the TreeSystem's ShowInEditor flag is on. A
			// change of its LightmapMode is recorded so that the renderer, the distances and the
			// copies' shadow settings are reset further down.
			if (Application.isPlaying == false)
			{
				if (mShowInEditor == false)
				{
					return;
				}
				
				transform.hasChanged = true;
				
				if (mTreeSystem.LightmapMode != mLightmapMode)
				{
					changedEditMode = true;
					mLightmapMode = mTreeSystem.LightmapMode;
				}
			}
 
			// make sure shading is up-to-date
			bool precache = false;
			bool showhq = false;
			if (mTreeSystem != null)
			{
				if (UseGlobalBlendDistances)
				{
					BlendDistanceCrossover = mTreeSystem.BlendCrossover;
					BlendDistanceNear = mTreeSystem.BlendNear;
					BlendDistanceFar = mTreeSystem.BlendFar;
				}
				
				precache = mTreeSystem.Precache3dTrees;
				showhq = mTreeSystem.ShowOnlyHQ;
				
				if (changedEditMode)
				{
					MeshRenderer mr = GetComponent<MeshRenderer>();
					mr.enabled = !mLightmapMode;
					// Lightmap mode hides this quad mesh and pushes every distance to 20000, so
					// nearly every tree falls inside the fade range and gets a prefab copy.
					if (mLightmapMode)
					{
						BlendDistanceFar = 20000;
						BlendDistanceCrossover = 20000;
						BlendDistanceNear = 20000;
					}
					else
					{
						BlendDistanceCrossover = mTreeSystem.BlendCrossover;
						BlendDistanceNear = mTreeSystem.BlendNear;
						BlendDistanceFar = mTreeSystem.BlendFar;
					}
				}
			}
				
			bool changedFade = false;
			if (BlendDistanceFar != mBlendDistanceFar)
			{
				mBlendDistanceFar = BlendDistanceFar;
				changedFade = true;
			}
			
			// This mesh's material receives the crossover distance as _BlendDistFar, while the
			// prefab material below receives it as _BlendDistNear, so the two distance ranges meet
			// at the crossover.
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
			
			if ( (changedFade == true) && (PrefabMesh != null) )
			{
				MeshRenderer mr = PrefabMesh.GetComponent<MeshRenderer>();
				mr.sharedMaterial.SetFloat("_BlendDistFar", mBlendDistanceFar);
				mr.sharedMaterial.SetFloat("_BlendDistNear", mBlendDistanceCrossover);
			}
			
			// update visibility of the trees
			float distSq_fade = BlendDistanceFar * BlendDistanceFar;
			float TreeRadiusSq = mTreeRadius * mTreeRadius;
			Vector2 testvec = new Vector2();
			
			if ( (mBlendDistanceFar == 0) || (PrefabMesh == null) )
			{
				return;
			}
			
			foreach (TreeSystem.TreeInstance tree in mTreeInstances)
			{
				// Example: Density 0.75 puts the cut at 0.25, so a tree with Priority 0.2 gets no
				// prefab copy here and no quad in CreateTreeMesh.
				if (tree.Priority < (1.0f - Density))
				{
					continue;
				}
				
				testvec.Set(tree.Position.x - cameraPos.x, tree.Position.z - cameraPos.z);
				// Only the XZ distance counts; height is ignored. Example: far 35 and mTreeRadius
				// 5 give 1225 + 25 = 1250, so a tree stays visible up to about 35.4 units away.
				bool visiblenow = (testvec.sqrMagnitude <= (distSq_fade + TreeRadiusSq) );

				if (tree.Mesh == null)
				{
					// A copy is made when the tree is in range, or for every tree regardless of
					// distance when ShowOnlyHQ or Precache3dTrees is on.
					if (visiblenow == true || showhq == true || precache == true)
					{
						Vector3 pos = tree.Position;
						tree.Mesh = Instantiate(PrefabMesh, pos, tree.Rotation) as GameObject;
						
						if (tree.Mesh == null)
						{
							// shouldn't happen
							continue;
						}
						
						float scaleAve = tree.Scale.y;
						tree.Mesh.transform.localScale = new Vector3(scaleAve, scaleAve, scaleAve);
						tree.Mesh.transform.parent = transform;
						
						// (per mesh lod isnt supported)
						LODGroup lg = tree.Mesh.GetComponent<LODGroup>();
						if (lg != null)
						{
							DestroyImmediate(lg);
						}
						
						// tint shading
						MeshFilter mf = tree.Mesh.GetComponentInChildren<MeshFilter>();
						if (mf != null)
						{
							Color[] colors = new Color[mf.sharedMesh.vertices.Length];
							for (int i = 0; i < colors.Length; i++)
							{
								colors[i] = tree.Shade;
							}
							mf.sharedMesh.colors = colors;
						}
						
						tree.Visible = true;
					}
				}
				
				// With precaching on, copies are kept and only switched active or inactive as the
				// tree enters or leaves range, rather than being destroyed.
				if (precache == true && tree.Mesh != null)
				{
					if (visiblenow == true && tree.Visible == false)
					{
						tree.Mesh.SetActive(true);
						tree.Visible = true;
					}
					else if (visiblenow == false && tree.Visible == true)
					{
						tree.Mesh.SetActive(false);
						tree.Visible = false;
					}
				}
				
				// After a lightmap mode change, copies still cast shadows but receive them only
				// outside lightmap mode and while ShowInEditor is on.
				if (tree.Mesh && changedEditMode)
				{
					MeshRenderer mr = tree.Mesh.GetComponent<MeshRenderer>();
					
					mr.castShadows = true;
					mr.receiveShadows = !mLightmapMode && mTreeSystem.ShowInEditor;
				}
				
				// destroy the object if need be
				if ((tree.Mesh != null) && (visiblenow == false) && (showhq == false) && (precache == false) )
				{
					// Out of range with neither flag set, the copy is destroyed at once and the
					// slot is cleared, so a new copy is built when the tree comes back into range.
					DestroyImmediate(tree.Mesh);
					tree.Mesh = null;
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
		/// AddTreeData must run first; with no trees the method returns and leaves the mesh
		/// unchanged. preScale is passed by value, and when a PrefabMesh is set it is replaced by
		/// the width and height of the prefab mesh's bounds.
		/// </summary>
		public void CreateTreeMesh(Vector2 preScale)
		{
			if ( (mTreeInstances == null) || (mTreeInstances.Count == 0) )
			{
				return;
			}
			
			int num = 0;
			
			foreach (TreeSystem.TreeInstance tree in mTreeInstances)
			{
				if (tree.Priority >= (1.0f - Density) )	// if density is 0, all of them will be cut
				{
					num++;
				}
			}
			
			// 16250 quads of four vertices each make 65000 vertices, which stays below the 65535
			// limit of 16-bit mesh indices.
			const int MaxSegment = 16250;
			
			if (num > MaxSegment)
			{
				Client.Logger.UnityDebugLogWarning("TreeMesh: too many trees for one mesh: "+num, null);
				num = MaxSegment;
			}
			
			// get the prefab mesh's scale
			if (PrefabMesh != null)
			{
				GameObject obj = Instantiate(PrefabMesh) as GameObject;
				MeshFilter mf = obj.GetComponentInChildren<MeshFilter>();
				if (mf != null)
				{
					Mesh m = mf.sharedMesh;
					preScale.y = m.bounds.size.y;
					preScale.x = m.bounds.size.x;
				}
				else
				{
					 Client.Logger.UnityDebugLog("prefab meshfilter is null", null);
				}
				
				DestroyImmediate(obj);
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
			
			
			MeshFilter meshFilter = GetComponent<MeshFilter>();
			
			Mesh mesh = new Mesh();
			
			meshFilter.mesh = mesh;
			
			Vector3[] vertices = new Vector3[num*4];
			Vector3[] normals = new Vector3[num*4];
			Vector2[] uv = new Vector2[num*4];
			Vector2[] uv2 = new Vector2[num*4];
			int[] triangles = new int[num*6];
			Color[] lodcolors = new Color[num*4];
			
			// Both corners start at zero, so the final box always contains the world origin as
			// well as every quad.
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
				
				
				// Each tree owns vertices 4n to 4n+3 and triangle entries 6n to 6n+5. Its two
				// triangles, (0,2,1) and (3,1,2), cover the quad whose corners are set out by the
				// uv values.
				int vertIndex = treeNum * 4;
				int triIndex = treeNum * 6;
				
				// Example: the identity rotation gives up axis (0,1,0) and right axis (1,0,0), so
				// Atan2(1,0)/(2π) = 0.25. The packed normal is then (0,0,0.25): the up axis's X
				// and Z, plus the yaw as a fraction of a turn.
				Matrix4x4 rot = Matrix4x4.TRS(Vector3.zero, tree.Rotation, new Vector3(1.0f, 1.0f, 1.0f));
				Vector3 p = rot.GetColumn(1);	// normal
				Vector3 nn = rot.GetColumn(0);
				float rotYXZ = Mathf.Atan2(nn.x, nn.z) / (Mathf.PI * 2);
				Vector3 normal = new Vector3(p.x, p.z, rotYXZ);

				// try clamping onto terrain
				foreach(Collider collision in collisionObjects)
				{
					// The ray starts 20 units above the tree and runs 50 units, so ground up to 30
					// units below is found. The first collider hit wins, and the hit point is
					// written back into the shared tree record.
					Ray terrainCheck = new Ray(tree.Position + Vector3.up * 20.0f, Vector3.down);
					RaycastHit terrainHit;
					
					if (collision.Raycast(terrainCheck, out terrainHit, 50.0f) == true)
					{
						tree.Position = terrainHit.point;
						break;
					}
					
				}
				// This lowers the base by half a unit, and it also changes the stored position
				// that Update measures from.
				tree.Position.y -= 0.5f;
				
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
				
				// Example: prefab bounds of 5 by 10 and Scale.y 2 give a 10 by 20 quad. uv2 then
				// holds x offsets of -5 and 5 with heights 0 and 20, and the bounds grow 5 to each
				// side and 20 upward from the base.
				Vector2 scale = new Vector2(preScale.x * tree.Scale.y, preScale.y * tree.Scale.y);
				boundsMin = Vector3.Min(boundsMin, tree.Position - new Vector3(scale.x * 0.5f, 0, scale.x * 0.5f));
				boundsMax = Vector3.Max(boundsMax, tree.Position + new Vector3(scale.x * 0.5f, scale.y, scale.x * 0.5f));
				
				uv2[vertIndex + 0] = new Vector2( -scale.x * 0.5f, 0);
				uv2[vertIndex + 1] = new Vector2( scale.x * 0.5f, 0);
				uv2[vertIndex + 2] = new Vector2( -scale.x * 0.5f, scale.y);
				uv2[vertIndex + 3] = new Vector2( scale.x * 0.5f, scale.y);
				
				treeNum++;
			}
			
			// assign mesh
			mesh.vertices = vertices;
			mesh.normals = normals;
			// Vertices are assigned before triangles because Unity rejects triangle indices that
			// point past the current vertex array.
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
