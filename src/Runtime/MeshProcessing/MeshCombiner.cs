/*
 * Merges the renderers under a transform (this object or a given parent) into new GameObjects
 * whose mesh has one submesh per distinct material name. CombineScene chooses between slicing
 * along a spline and combining everything at once. The sliced path sorts renderers into buckets by
 * which fixed-length stretch of the spline their bounds centre lies closest to, combines each
 * bucket separately and parents the results under one new root. CombineRenderers groups submeshes
 * by material name, bakes skinned meshes into temporary meshes, combines each group, joins the
 * groups with MergeMeshes and then destroys the temporary meshes. OnDrawGizmos draws the slice
 * boundaries and colours each renderer's link to the spline by its slice.
 */
using System.Collections.Generic;
using System.Linq;
using Runtime.Splines;
using UnityEngine;

namespace Runtime.MeshProcessing
{
    [ObfuscatorSkipMonoBehaviour]
    [AddComponentMenu( "Bratenor/MeshProcessing/MeshCombiner" )]
    public class MeshCombiner : MonoBehaviour
    {
        /// <summary>
        /// Scales the red boundary marker in DrawSliceMarker, which extends this far on each side
        /// of the spline, along the cross product of the tangent and world up.
        /// </summary>
        public const float SLICE_VIS_LENGTH = 10;

        [Tooltip( "Execute script when scene is loading at runtime" )]
        public bool ExecuteOnSceneLoad;

        [Tooltip( "Delete source game object" )]
        public bool DeleteSource;

        [Tooltip( "Slice the generated geometry along a specified spline" )]
        public bool SliceGeometry;

        [Tooltip( "Spline used for slicing" )]
        public SplineSetup SlicingGuideSpline;

        [Tooltip( "Length of slice segment along spline" )]
        [Range( 1, 300 )]
        public float SliceSegmentLength = 10;

        [Tooltip( "Check if you want UVs for lightmapping - only works in Editor Mode" )]
        public bool GenerateSecondaryUvSet;

        [Tooltip( "Name of generated object" )]
        public string GeneratedName = "NewCombinedMesh";

        public MeshCombiner()
        {

        }

        /// <summary>
        /// Builds the combined object once at load when ExecuteOnSceneLoad is set; the returned
        /// GameObject is not stored.
        /// </summary>
        public void Awake()
        {
            if( ExecuteOnSceneLoad )
            {
                CombineScene();
            }
        }

        /// <summary>
        /// Slicing needs both the flag and an assigned spline; if either is missing, everything is
        /// combined into a single object.
        /// </summary>
        public GameObject CombineScene()
        {
            if( SliceGeometry && SlicingGuideSpline != null )
            {
                return CombineSliced();
            }
            return CombineAll();
        }

        public GameObject CombineSliced( Transform parent = null )
        {
            var combinedMesh = new GameObject {
                name = GeneratedName
            };

            // Maps a slice index to the renderers whose bounds centre falls in that slice.
            Dictionary<int, List<Renderer>> sliceMap = new Dictionary<int, List<Renderer>>();

            // GetComponentsInChildren also returns renderers on the starting transform itself.
            var meshes = ( parent ?? transform ).GetComponentsInChildren<Renderer>();

            int startSegment = 0;
            foreach( var m in meshes )
            {
                float r;
                int sindex;
                // The ratio r is later divided by a fraction of the arc length, so it is treated
                // as a position between 0 and 1 along the spline.
                SlicingGuideSpline.FindClosestPointOnSpline( out r, out sindex, m.bounds.center, startSegment );

                // Example: ArcLength 200, SliceSegmentLength 10 and r 0.37 give 0.37 / 0.05 = 7.4,
                // which is floored to slice 7.
                int segIndex = (int)Mathf.Floor( r / ( SliceSegmentLength / SlicingGuideSpline.ArcLength ) );

                if( !sliceMap.ContainsKey( segIndex ) )
                    sliceMap.Add( segIndex, new List<Renderer>() );

                sliceMap[segIndex].Add( m );
            }

            // Every non-empty bucket becomes a child named "Sub" under the root. Reparenting keeps
            // world position, so the world-space vertices stay in place.
            foreach( var slice in sliceMap.Values )
            {
                var sub = CombineRenderers( slice );
                sub.name = "Sub";
                sub.transform.parent = combinedMesh.transform;
            }
            return combinedMesh;
        }

        public GameObject CombineAll( Transform parent = null )
        {
            Debug.Log( "Combining Meshes (all)..." );

            var meshes = ( parent ?? transform ).GetComponentsInChildren<Renderer>();

            // Skips any renderer that is neither a MeshRenderer nor a SkinnedMeshRenderer, such as
            // particle or line renderers.
            var filteredMeshes = meshes.Where( IsMeshRenderer ).ToList();

            return CombineRenderers( filteredMeshes );
        }

        /// <summary>
        /// The new GameObject sits at the origin with an identity transform. Vertices are baked in
        /// with each source's localToWorldMatrix, so the result lines up with the sources only
        /// while its transform stays at identity.
        /// </summary>
        public GameObject CombineRenderers( List<Renderer> meshes )
        {
            var combinedMesh = new GameObject {
                name = GeneratedName
            };

            // Both maps are keyed by material name. Different materials that share a name fall
            // into one bucket, and the first of them seen supplies the material.
            Dictionary<string, List<CombineInstance>> combineInstanceDict = new Dictionary<string, List<CombineInstance>>();
            Dictionary<string, Material> materialDict = new Dictionary<string, Material>();

            foreach( var m in meshes )
            {
                if( !( m is MeshRenderer || m is SkinnedMeshRenderer ) )
                    continue;

                // Null material slots are skipped and create no bucket.
                foreach( var mat in m.sharedMaterials )
                {
                    if( mat != null && !combineInstanceDict.ContainsKey( mat.name ) )
                    {
                        combineInstanceDict.Add( mat.name, new List<CombineInstance>() );
                        materialDict.Add( mat.name, mat );
                    }
                }
            }

            // Create MeshCombines out of the regular (non skinned) meshes and put them in the bucket according
            // to their material name.
            foreach( var m in meshes )
            {
                MeshFilter mf = m.GetComponent<MeshFilter>();
                if( mf == null )
                    continue;

                if( mf.sharedMesh == null )
                    continue;

                // Adds one CombineInstance per submesh, and each is filed under the name of the
                // renderer's sharedMaterial.
                for( int i = 0; i < mf.sharedMesh.subMeshCount; i++ )
                {
                    CombineInstance c = new CombineInstance {
                        mesh = mf.sharedMesh,
                        subMeshIndex = i,
                        transform = mf.transform.localToWorldMatrix
                    };

                    combineInstanceDict[mf.renderer.sharedMaterial.name].Add( c );
                }
            }
            // Again, Create MeshCombines
            List<Mesh> bakedMeshes = new List<Mesh>();

            foreach( var m in meshes )
            {
                SkinnedMeshRenderer smr = m.GetComponent<SkinnedMeshRenderer>();
                if( smr == null )
                    continue;

                if( smr.sharedMesh == null )
                    continue;

                // BakeMesh captures the skinned mesh's current pose into a fresh mesh. That mesh
                // is recorded in bakedMeshes so it can be destroyed after combining.
                CombineInstance c = new CombineInstance {
                    mesh = new Mesh {
                        name = "Baked_" + m.name
                    }
                };

                bakedMeshes.Add( c.mesh );

                smr.BakeMesh( c.mesh );

                c.transform = smr.transform.localToWorldMatrix;

                // CombineInstance is a struct, so each Add stores a copy; reusing c with a new
                // subMeshIndex does not change the entries already added.
                for( int i = 0; i < c.mesh.subMeshCount; i++ )
                {
                    c.subMeshIndex = i;
                    combineInstanceDict[smr.sharedMaterial.name].Add( c );
                }
            }

            // Create the new combine instances
            List<Material> newMaterials = new List<Material>();
            List<Mesh> newMeshes = new List<Mesh>();
            foreach( var meshKey in combineInstanceDict.Keys )
            {
                // Materials are added in the same order as the meshes, so material i is the one
                // that renders submesh i of the merged mesh.
                newMaterials.Add( materialDict[meshKey] );
                Mesh m = new Mesh();
                // Setting mergeSubMeshes to true collapses all entries in the bucket into one
                // submesh, and useMatrices applies each entry's world transform.
                m.CombineMeshes( combineInstanceDict[meshKey].ToArray(), true, true );
                m.name = meshKey;
                newMeshes.Add( m );
            }

            // When there is only one bucket, its mesh is used directly, and the cleanup loop below
            // skips it.
            Mesh filter = null;
            if( newMeshes.Count == 1 )
            {
                filter = newMeshes[0];
            }
            else
            {
                filter = MergeMeshes( newMeshes, combinedMesh.transform );
            }

            // Ad components to combinedMesh
            MeshRenderer r = combinedMesh.AddComponent<MeshRenderer>();
            r.sharedMaterials = newMaterials.ToArray();

            MeshFilter meshFilter = combinedMesh.AddComponent<MeshFilter>();

            meshFilter.sharedMesh = filter;

            // Application.isEditor is true in edit mode and in the editor's play mode, and
            // DestroyImmediate is used in both. Outside the editor, Destroy defers removal to the
            // end of the frame.
            foreach( var mesh in bakedMeshes )
            {
                if( Application.isEditor )
                {
                    DestroyImmediate( mesh );
                }
                else
                {
                    Destroy( mesh );
                }
            }

            foreach( var mesh in newMeshes )
            {
                if( mesh == filter )
                    continue;
                if( Application.isEditor )
                {
                    DestroyImmediate( mesh );
                }
                else
                {
                    Destroy( mesh );
                }
            }

            return combinedMesh;
        }

        /// <summary>
        /// With mergeSubMeshes false, each input mesh becomes its own submesh in input order. With
        /// useMatrices false, the vertices are copied unchanged because they are already in world
        /// space.
        /// </summary>
        public Mesh MergeMeshes( List<Mesh> meshes, Transform t )
        {
            // Make a combine instance for each mesh
            List<CombineInstance> combineInstances = new List<CombineInstance>();
            for( int i = 0; i < meshes.Count; i++ )
            {
                var mesh = meshes[i];
                CombineInstance ci = new CombineInstance {
                    mesh = mesh,
                    subMeshIndex = 0
                };
                combineInstances.Add( ci );
            }
            // Combine into one mesh
            Mesh filter = new Mesh();
            filter.CombineMeshes( combineInstances.ToArray(), false, false );
            return filter;
        }

        public void OnDrawGizmos()
        {
            if( SliceGeometry && SlicingGuideSpline != null )
            {
                float splineLength = SlicingGuideSpline.ArcLength;
                // Steps through the spline in slice-sized fractions: with ArcLength 200 and
                // SliceSegmentLength 10, markers are drawn at 0, 0.05, 0.10 and so on, up to just
                // below 1.
                for( float f = 0; f < 1.0f; f += SliceSegmentLength / splineLength )
                    DrawSliceMarker( f );

                var renderers = transform.GetComponentsInChildren<Renderer>();

                int startSegment = 0;
                foreach( var m in renderers )
                {
                    float ratio;
                    int segment;
                    var p = SlicingGuideSpline.FindClosestPointOnSpline( out ratio, out segment, m.bounds.center, startSegment );

                    // Uses the same floor-of-ratio formula as CombineSliced, so the colours match
                    // the buckets the combine would build.
                    int renderedFrom = (int)Mathf.Floor( ratio / ( SliceSegmentLength / SlicingGuideSpline.ArcLength ) );

                    // Even slices are drawn green and odd slices blue, so neighbouring slices can
                    // be told apart.
                    if( renderedFrom % 2 == 0 )
                        Gizmos.color = Color.green;
                    else
                        Gizmos.color = Color.blue;

                    Gizmos.DrawLine( m.bounds.center, p );
                }
            }
        }

        /// <summary>
        /// f is a constant-speed fraction along the spline. The marker runs across the tangent in
        /// the horizontal plane, through the point at f.
        /// </summary>
        public void DrawSliceMarker( float f )
        {
            var p = SlicingGuideSpline.GetPositionConstantSpeed( f );
            var tan = SlicingGuideSpline.GetVelocityConstantSpeed( f ).normalized;

            var cVis = Vector3.Cross( tan, Vector3.up ) * SLICE_VIS_LENGTH;
            Gizmos.color = Color.red;
            Gizmos.DrawLine( p - cVis, p + cVis );
        }

        private static bool IsMeshRenderer( Renderer r )
        { return r is MeshRenderer || r is SkinnedMeshRenderer; }
    }
}
