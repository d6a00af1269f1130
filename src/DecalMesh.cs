/*
 * Merges many DecalData objects into one Unity mesh that is rebuilt every LateUpdate. Decals are
 * kept in a linked list, newest first. Each frame FindVisibleDecals walks that list against the
 * main camera, dropping expired, out-of-range and off-screen decals and charging visible ones
 * against a vertex and index budget. It records totals in fields that UpdateMesh then uses to size
 * and fill fresh arrays. Decal positions are copied straight into the mesh, so the object must sit
 * at the world origin with no rotation or scale.
 */
using System.Collections.Generic;
using Client;
using UnityEngine;

[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class DecalMesh : MonoBehaviour
{
    public static float DefaultFov = 60;
    /// <summary>
    /// Shared by all instances and recomputed only when the main camera's field of view changes, as
    /// field of view over DefaultFov: 30 over 60 gives 0.5.
    /// </summary>
    private static float fovMultiplier = 1f;
    
    private static float _lastValueReference;
    
    public int MaxVertexCount = 1000;
    public int MaxTriangles = 1000;
    public float DecalCullDistance = 100;
    public float DecalFadeDistance = 80;
    /// <summary>
    /// Fraction of the vertex and index budgets beyond which newly counted visible decals start
    /// fading.
    /// </summary>
    public float DecalRemovalFactor = 0.7f;
    
    /// <summary>
    /// Totals for the visible decals from the last FindVisibleDecals, which UpdateMesh uses to size
    /// its arrays.
    /// </summary>
    private int mVertexCount;
    private int mTriangleIndexCount;
    private Mesh mMesh;
    private MeshRenderer mMeshRenderer;
    private Transform mTransform;

    private LinkedList<DecalData> mDecals;
    
    private bool mHasNormals;
    private bool mHasTangents;
    private bool mHasColors;
    private bool mHasUvs;

    public void OnDestroy()
    {
        Destroy(this.mMesh);
    }
    
    public void Awake()
    {
        var meshFilter = GetComponent<MeshFilter>();
        // Reading MeshFilter.mesh gives this component its own mesh instance, which OnDestroy
        // destroys.
        this.mMesh            = meshFilter.mesh;
        this.mTransform       = GetComponent<Transform>();
        this.mMeshRenderer    = GetComponent<MeshRenderer>();
    }
    
    // Use AddDecal once to add it to the DecalMesh's decal list.
    // This will auto remove it when there is no space left.
    // Using AddFirst should mean that newly added decals are not immediately removed.
    public void AddDecal(DecalData decal)
    {
        if (this.mDecals == null)
        {
            this.mDecals = new LinkedList<DecalData>();
        }
        
        // Duplicates are ignored; Contains scans the whole list.
        if (!this.mDecals.Contains(decal))
        {
            this.mDecals.AddFirst(decal);
        }
    }
    
    public void RemoveDecal(DecalData decal)
    {
        // The list is created by the first AddDecal, so removal before any decal was added throws.
        this.mDecals.Remove(decal);
    }
    
    public void RemoveDecals(bool forceful = false)
    {
        var current = this.mDecals.First;
        while (current != null)
        {
            // Next is saved before removing, because a removed node no longer links to the rest of
            // the list.
            var next = current.Next;
            
            if (forceful || !current.Value.IsVisible)
            {
                this.mDecals.Remove(current);
            }
            
            current = next;
        }
    }
    
    public void LateUpdate()
    {
        // Clear the mesh if no decals have been added
        if (this.mDecals == null || this.mDecals.Count == 0 || !this.mMeshRenderer.enabled)
        {
            this.mMesh.Clear();
            return;
        }

        // The renderer must be have the correct bounds, local position, rotation and scale
		if (this.mTransform.position != Vector3.zero || this.mTransform.rotation != Quaternion.identity || this.mTransform.lossyScale != Vector3.one )
		{
			Logger.Error("'" + this.gameObject.name + "' must have identity transformation", this.gameObject);
			return;
		}

        var mainCamera = Camera.main;
        if (mainCamera == null)
        {
            return; // Nothing to render
        }
        
        // Caching the last field of view avoids a division every frame.
        if (_lastValueReference != mainCamera.fieldOfView)
        {
            _lastValueReference = mainCamera.fieldOfView;
            fovMultiplier       = _lastValueReference / DefaultFov;
        }
        
        // Find all visible decals
        var visibleDecals = this.FindVisibleDecals(mainCamera);
        
        // Update the mesh object
        this.UpdateMesh(visibleDecals, mainCamera.transform.position);
    }
    
    // Find all decals that are visible from this camera
    private List<DecalData> FindVisibleDecals(Camera camera)
    {
        var planes = GeometryUtility.CalculateFrustumPlanes(camera);
        var visible = new List<DecalData>(this.mDecals.Count);
        // Totals and attribute flags are reset here and rebuilt by the walk, so this must run
        // before UpdateMesh in the same frame.
        this.mVertexCount = 0;
        this.mTriangleIndexCount = 0;
        this.mHasNormals = false;
        this.mHasColors = false;
        this.mHasUvs = false;

        var currentNode = this.mDecals.First;
        var deltaTime = Time.deltaTime;
        while (currentNode != null)
        {
            var decal = currentNode.Value;
            // Fading decals lose deltaTime of Lifetime per frame, so a decal starting from 1 is
            // removed after about one second.
            if (decal.IsFading)
            {
                decal.Lifetime -= deltaTime;
                if (decal.Lifetime <= 0)
                {
                    var nextNode = currentNode.Next;
                    this.mDecals.Remove(currentNode);
                    currentNode = nextNode; // resume iteration and CONTINUE
                    continue;
                }
            }
            
            // Compared in squared units to match SqrDistance: a cull distance of 100 means 10000.
            var cullDistance = this.DecalCullDistance * this.DecalCullDistance; // sqr
            var distanceToBounds = decal.Bounds.SqrDistance(camera.transform.position);
            if (distanceToBounds > cullDistance)
            {
                decal.InCullRange  = false;
                currentNode        = currentNode.Next; // resume iteration and CONTINUE
                continue;
            }

            if (GeometryUtility.TestPlanesAABB(planes, decal.Bounds))
            {
                var newCount = this.mVertexCount + decal.VertexCount;
                var newTriangleIndexCount = this.mTriangleIndexCount + decal.TriangleIndexCount;
                // Because the list is newest first, the budget fills with newer decals, and older
                // ones that no longer fit are removed from the list for good. With MaxVertexCount
                // 1000 and DecalRemovalFactor 0.7, a decal that brings the running total to 1050
                // vertices is removed, and one that brings it to 750 starts fading.
                if (newCount > this.MaxVertexCount || newTriangleIndexCount > this.MaxTriangles * 3)
                {
                    var nextNode = currentNode.Next;
                    this.mDecals.Remove(currentNode);
                    currentNode = nextNode; // resume iteration and CONTINUE
                    continue;
                }
                
                if (newCount > this.DecalRemovalFactor * this.MaxVertexCount || newTriangleIndexCount > this.DecalRemovalFactor * this.MaxTriangles * 3)
                {
                    decal.IsFading = true;
                }
                
                visible.Add(currentNode.Value);
                decal.InCullRange = true;
                this.mVertexCount += decal.VertexCount;
                this.mTriangleIndexCount += decal.TriangleIndexCount;
				// These flags take the value of the last visible decal counted, so the merged mesh
				// gets an attribute according to that decal.
				this.mHasNormals = decal.GetNormals() != null && decal.GetNormals().Length > 0;
				this.mHasTangents = decal.GetTangents() != null && decal.GetTangents().Length > 0;
				this.mHasColors = decal.GetColors() != null && decal.GetColors().Length > 0;
				this.mHasUvs = decal.GetUvs() != null && decal.GetUvs().Length > 0;
            }
            else
            {
                // Frustum-culled decals stay in the list and are tested again next frame.
                decal.InCullRange = false;
            }

            currentNode = currentNode.Next;
        }

        return visible;
    }

    public void UpdateBounds(List<DecalData> visibleDecals)
    {
        // With no visible decals the mesh bounds are left unchanged.
        if (visibleDecals.Count == 0)
        {
            return;
        }
        
        // Starts from the first decal's box and widens it with each of the others.
        var bounds = visibleDecals[0].Bounds;
        for (int i = 1; i < visibleDecals.Count; i++)
        {
            bounds.Encapsulate(visibleDecals[i].Bounds);
        }
        
        this.mMesh.bounds = bounds;
    }

    private void UpdateMesh(IEnumerable<DecalData> visibleDecals, Vector3 cameraPosition) 
    {
        // Fill up The mesh with vertices & triangle indices
        var vertices = new Vector3[this.mVertexCount];
        var triangles = new int[this.mTriangleIndexCount];
        var normals = this.mHasNormals ? (new Vector3[this.mVertexCount]) : null;
        var colors = this.mHasColors ? (new Color32[this.mVertexCount]) : null;
        var uvs = this.mHasUvs ? (new Vector2[this.mVertexCount]) : null;
        var tangents = this.mHasTangents ? (new Vector4[this.mVertexCount]) : null;

        var tempVertexCount = 0;
        var tempTriCount = 0;
        foreach (var decal in visibleDecals)
        {
            var newVertexCount = tempVertexCount + decal.VertexCount;
            var newTriangleIndexCount = tempTriCount + decal.TriangleIndexCount;
            // These are the same limits as in FindVisibleDecals, so writes stay inside arrays
            // sized from its totals.
            if (newVertexCount > this.MaxVertexCount || newTriangleIndexCount > this.MaxTriangles * 3)
            {
                continue;
            }

            System.Array.Copy(decal.GetVertices(), 0, vertices, tempVertexCount, decal.VertexCount);
            
            for (int i = 0; i < decal.TriangleIndexCount; i++)
            {
                // Indices are local to each decal, so they are shifted by the vertices already
                // written: after a first decal with 4 vertices, index 0 of the next becomes 4.
                triangles[tempTriCount + i] = decal.GetTriangles()[i] + tempVertexCount;
            }
            
            if (normals != null)
            {
                // A decal lacking an attribute that the merged mesh has logs an error, and its
                // slots in that array keep default values.
                if (decal.GetNormals().Length > 0)
                {
                    System.Array.Copy(decal.GetNormals(), 0, normals, tempVertexCount, decal.VertexCount);
                }
                else
                {
                    Logger.Error("Decal requires normals");
                }
            }
            
            if (tangents != null)
            {
                if (decal.GetTangents().Length > 0)
                {
                    System.Array.Copy(decal.GetTangents(), 0, tangents, tempVertexCount, decal.VertexCount);
                }
                else
                {
                    Logger.Error("Decal requires tangents");
                }
            }

            if (colors != null)
            {
                if (decal.GetColors().Length > 0)
                {
                    // The squared fade and cull distances and the squared camera distance are all
                    // scaled by fovMultiplier.
                    var fadeDistanceSqr = this.DecalFadeDistance * this.DecalFadeDistance * fovMultiplier;
                    var d2 = decal.Bounds.SqrDistance(cameraPosition) * fovMultiplier;
                    var alpha = 1f;
                    // Between fade and cull distance, alpha falls linearly in squared distance:
                    // with fade 80, cull 100, multiplier 1 and distance 90, it is 1 minus 1700
                    // over 3600, about 0.53.
                    if (d2 > fadeDistanceSqr)
                    {
                        if (d2 < fadeDistanceSqr)
                        {
                            Logger.Error("Decal fade distance must be smaller than Decal cull distance.", this.gameObject);
                        }
                        var cullDistanceSqr = this.DecalCullDistance * this.DecalCullDistance * fovMultiplier;
                        alpha = d2 - fadeDistanceSqr;
                        alpha = 1f - alpha / (cullDistanceSqr - fadeDistanceSqr);
                    }

                    // Only fading decals have a Lifetime below 1, which scales alpha down further.
                    if (decal.Lifetime != 1)
                    {
                        alpha *= decal.Lifetime;
                    }
                    
                    if (alpha == 1f)
                    {
                        System.Array.Copy(decal.GetColors(), 0, colors, tempVertexCount, decal.VertexCount);
                    }
                    else
                    {
                        // Per-vertex alpha is scaled and truncated to a byte: 255 at 0.53 becomes
                        // 135.
                        for (int i = 0; i < decal.VertexCount; ++i)
                        {
                            var v = decal.GetColors()[i];
                            v.a = (byte)(v.a * alpha);
                            colors[tempVertexCount + i] = v;
                        }
                    }
                }
                else
                {
                    Logger.Error("Decal requires colors");
                }
            }
            
            if (uvs != null)
            {
                if (decal.GetUvs().Length > 0)
                {
                    System.Array.Copy(decal.GetUvs(), 0, uvs, tempVertexCount, decal.VertexCount);
                }
                else
                {
                    Logger.Error("Decal requires UVs");
                }
            }
            
            tempVertexCount += decal.VertexCount;
            tempTriCount += decal.TriangleIndexCount;
        }

        // Update the mesh
        this.mMesh.Clear();
        this.mMesh.vertices = vertices;
        if (this.mHasNormals)   this.mMesh.normals   = normals;
        if (this.mHasColors)    this.mMesh.colors32  = colors;
        if (this.mHasUvs)       this.mMesh.uv        = uvs;
        if (this.mHasTangents)  this.mMesh.tangents  = tangents;
        this.mMesh.triangles = triangles;
    }
}
