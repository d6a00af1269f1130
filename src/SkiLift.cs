/*
 * Builds and previews the cables and gondolas of a lift from its child towers. Towers are gathered
 * into a cache in child order. Each pair of neighbours is joined by a cubic Bezier curve that runs
 * from one tower's end handles to the next tower's start handles, with the two inner handles
 * lowered by the looseness settings so the rope sags. The same curve drives the yellow scene
 * gizmos, the rope meshes (triangular tubes made of three-vertex rings) and gondola placement,
 * which first measures every straight and curved section and then walks them by distance.
 * CollectTowers must have run, in Awake or in the editor Update, before anything can be built.
 */
using Runtime.Splines;
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("SC16/SkiLift/SkiLift")]
[ExecuteInEditMode]
[ObfuscatorSkipMonoBehaviour]
public class SkiLift : MonoBehaviour
{
    /// <summary>
    /// One cached tower: the child root, the SkiLiftTowerConfig found under it, and the curve
    /// lengths from this tower to the next, which stay 0 until MeasureRopeLengths fills them.
    /// </summary>
    public class TowerSegment
    {
        public Transform Root;
        public SkiLiftTowerConfig Config;
        public float LeftLength;
        public float RightLength;
    }

    /// <summary>
    /// When set, moving a tower in the editor re-collects the tower cache; meshes and gondolas are
    /// still rebuilt only by their Build methods.
    /// </summary>
    public bool AutoUpdateMesh;
    public GameObject GondolaRef;
    public Material RopeMaterial;
    /// <summary>
    /// Sag factor: each inner curve handle is lowered by span length / 3 × looseness × 0.1, so 1
    /// lowers them by a thirtieth of the span and 0 gives a straight rope.
    /// </summary>
    public float LeftRopeLooseness = 1f;
    public float RightRopeLooseness = 1f;
    public float RopeRadius = 0.1f;
    /// <summary>
    /// Each span gets StepsPerCurve + 1 mesh rings and is measured with StepsPerCurve chords, so it
    /// should be at least 1.
    /// </summary>
    public int StepsPerCurve = 10;
    /// <summary>
    /// BuildGondolas advances by this amount until the rope length is passed, so it must be
    /// positive.
    /// </summary>
    public float GondolaDistance = 10f;

    /// <summary>
    /// Null until CollectTowers runs, and set back to null by the editor Update when a cached tower
    /// or its config has been destroyed, which forces a re-collect.
    /// </summary>
    private TowerSegment[] TowerConfigCache;

    private GameObject[] m_cables;

    public void Awake()
    {
        CollectTowers();
    }

    /// <summary>
    /// With ExecuteInEditMode this also runs while editing. Only the editor branch does work: it
    /// watches each tower root's hasChanged flag and clears it so that the next move is seen again.
    /// </summary>
    public void Update()
    {
        if (Application.isEditor)
        {
            bool towerHasChanged = false;
            if (TowerConfigCache != null)
            {
                foreach (TowerSegment entry in TowerConfigCache)
                {
                    if (entry.Root == null || entry.Config == null)
                    {
                        // A destroyed tower makes the whole cache stale; the loop stops here, and
                        // the re-collect below runs because the cache is now null.
                        TowerConfigCache = null;
                        break;
                    }
                    if (entry.Root.transform.hasChanged)
                    {
                        towerHasChanged = true;
                        entry.Root.transform.hasChanged = false;
                    }
                }
            }

            if ((towerHasChanged && AutoUpdateMesh) || TowerConfigCache == null)
            {
                CollectTowers();
            }
        }
    }

    /// <summary>
    /// Draws only the sagging spans between towers; the straight section across each tower is drawn
    /// by SkiLiftTowerConfig's own gizmo.
    /// </summary>
    private void OnDrawGizmos()
    {
        if (TowerConfigCache == null)
        {
            return;
        }

        for (int i = 1; i < TowerConfigCache.Length; ++i)
        {
            Vector3 left = TowerConfigCache[i - 1].Config.LeftEndRopeHandleWorld;
            Vector3 right = TowerConfigCache[i - 1].Config.RightEndRopeHandleWorld;
            Vector3 targetLeft = TowerConfigCache[i].Config.LeftStartRopeHandleWorld;
            Vector3 targetRight = TowerConfigCache[i].Config.RightStartRopeHandleWorld;

            DrawRopeCurve(left, targetLeft, LeftRopeLooseness);
            DrawRopeCurve(right, targetRight, RightRopeLooseness);
        }
    }
    /// <summary>
    /// Samples the curve in t steps of 0.1 and joins the samples with yellow lines. t is clamped so
    /// the last segment ends exactly on the right point even when the float sum runs past 1, and
    /// the loop breaks right after drawing that segment.
    /// </summary>
    public void DrawRopeCurve(Vector3 left, Vector3 right, float looseness)
    {
        Vector3 leftControl0;
        Vector3 rightControl0;
        GetCurveHandles(left, right, out leftControl0, out rightControl0, looseness);

        // Draw the path in the scene view
        float i = 0.1f;
        float t = 0;
        Vector3 prevPoint = Bezier.CubicInterpolation(left, leftControl0, rightControl0, right, t);
        while (t <= 1f)
        {
            t += i;
            Vector3 nextPoint = Bezier.CubicInterpolation(left, leftControl0, rightControl0, right, Mathf.Clamp01(t));

            Gizmos.color = Color.yellow;
            Gizmos.DrawLine(prevPoint, nextPoint);

            prevPoint = nextPoint;
            if (t > 1f)
            {
                break;
            }
        }
    }

    /// <summary>
    /// Places both inner handles a third of the way in from each end (factor 0.33) and lowers both
    /// by the same amount. Example: left (0,10,0), right (30,10,0) and looseness 1 give handles
    /// (9.9,9,0) and (20.1,9,0), since the drop is 30 / 3 × 0.1 = 1. Every curve in this class uses
    /// these handles, so gizmos, meshes, lengths and gondolas agree.
    /// </summary>
    void GetCurveHandles(Vector3 left, Vector3 right, out Vector3 leftControl0, out Vector3 rightControl0, float looseness)
    {
        // Compute control points
        Vector3 direction = right - left;
        leftControl0 = left + direction * 0.33f;
        rightControl0 = right - direction * 0.33f;
        float leftLooseness = direction.magnitude / 3f;
        leftControl0.y -= leftLooseness * (looseness * 0.1f);
        rightControl0.y -= leftLooseness * (looseness * 0.1f);
    }

    /// <summary>
    /// Each direct child with a SkiLiftTowerConfig on itself or below becomes one segment, in child
    /// order, which is the order the rope runs; other children are skipped. Because new segments
    /// start with zero lengths, MeasureRopeLengths must run again before any distance lookup.
    /// </summary>
    public void CollectTowers()
    {
        List<TowerSegment> cache = new List<TowerSegment>();

        for (int i = 0; i < transform.childCount; ++i)
        {
            Transform childTransform = transform.GetChild(i);
            SkiLiftTowerConfig config = childTransform.gameObject.GetComponentInChildren<SkiLiftTowerConfig>();
            if (config == null) continue;

            cache.Add(new TowerSegment
            {
                Root = childTransform,
                Config = config,
            });
        }
        TowerConfigCache = cache.ToArray();
    }

    /// <summary>
    /// Always gives the object a fresh mesh, destroying the previous shared mesh first.
    /// DestroyImmediate is used whenever running in the editor, because Destroy cannot be used in
    /// edit mode.
    /// </summary>
    public void ApplyMesh(string name, GameObject meshObject, List<Vector3> vertices, List<Vector3> normals, List<Vector2> uvs, List<int> indices)
    {
        Mesh mesh = new Mesh();
        mesh.name = name;

        MeshFilter filter = meshObject.GetComponent<MeshFilter>();
        if (filter == null)
        {
            filter = meshObject.AddComponent<MeshFilter>();
        }
        if (filter.sharedMesh != null)
        {
            if (Application.isEditor)
                DestroyImmediate(filter.sharedMesh);
            else
                Destroy(filter.sharedMesh);
        }
        filter.sharedMesh = mesh;

        // Vertices are assigned before triangles because Unity checks triangle indices against the
        // vertex count; the vertex, uv and normal lists must all have the same length.
        mesh.vertices = vertices.ToArray();
        mesh.uv = uvs.ToArray();
        mesh.normals = normals.ToArray();
        mesh.triangles = indices.ToArray();
        mesh.RecalculateBounds();
        mesh.Optimize();

        MeshRenderer renderer = meshObject.GetComponent<MeshRenderer>();
        if (renderer == null)
        {
            renderer = meshObject.AddComponent<MeshRenderer>();
        }
        renderer.sharedMaterial = RopeMaterial;
    }

    /// <summary>
    /// Joins consecutive three-vertex rings into a triangular tube. For a ring starting at a, the
    /// edges (a, a+1), (a+1, a+2) and (a+2, a) are each joined to the matching edge of the next
    /// ring by two triangles. Example: 36 vertices give 12 rings, 11 joins and 66 triangles.
    /// startIndex lets a second rope in the same vertex list be indexed from its own first vertex.
    /// </summary>
    public void AddRopeIndices(List<int> result, int numVertices, int startIndex = 0)
    {
        for (int i = 0; i < numVertices / 3 - 1; ++i)
        {
            int a = i * 3 + startIndex;
            result.Add(a); result.Add(a + 3); result.Add(a + 1);
            result.Add(a + 1); result.Add(a + 3); result.Add(a + 4);

            result.Add(a + 2); result.Add(a + 1); result.Add(a + 5);
            result.Add(a + 5); result.Add(a + 1); result.Add(a + 4);

            result.Add(a); result.Add(a + 2); result.Add(a + 3);
            result.Add(a + 3); result.Add(a + 2); result.Add(a + 5);
        }
    }
    /// <summary>
    /// Appends the span's curve rings, then one more ring at ref_target facing from the curve's end
    /// toward it, so the tube continues straight across the arriving tower; this ring gets u = 0.5.
    /// </summary>
    public void AppendRopeEnd(Vector3 left, Vector3 right, float looseness, List<Vector3> vertices, List<Vector2> UVs, List<Vector3> normals, Vector3 ref_target)
    {
        AppendRopeCurve(left, right, looseness, vertices, UVs, normals);

        Vector3 direction = ref_target - right;
        AppendRopeRing(RopeRadius, ref_target, direction.normalized, vertices, normals);

        UVs.Add(new Vector2(0.5f, 0));
        UVs.Add(new Vector2(0.5f, 0.33f));
        UVs.Add(new Vector2(0.5f, 0.66f));
    }
    public void AppendRopeCurve(Vector3 left, Vector3 right, float looseness, List<Vector3> vertices, List<Vector2> UVs, List<Vector3> normals)
    {
        Vector3 controlPoint0;
        Vector3 controlPoint1;
        GetCurveHandles(left, right, out controlPoint0, out controlPoint1, looseness);

        float frequence = 1 / (float)StepsPerCurve;
        for (int i = 0; i < StepsPerCurve + 1; ++i)
        {
            float t = i * frequence;

            Vector3 circleCenterB = Bezier.CubicInterpolation(left, controlPoint0, controlPoint1, right, Mathf.Clamp01(t));
            Vector3 direction = Bezier.CubicFirstDerivative(left, controlPoint0, controlPoint1, right, Mathf.Clamp01(t));
            AppendRopeRing(RopeRadius, circleCenterB, direction.normalized, vertices, normals);

            // Alternating u between 0 and 1 on every other ring repeats the texture once per two
            // rings; v steps 0, 0.33, 0.66 around the ring.
            if (i % 2 == 0)
            {
                UVs.Add(new Vector2(0, 0));
                UVs.Add(new Vector2(0, 0.33f));
                UVs.Add(new Vector2(0, 0.66f));
            }
            else
            {
                UVs.Add(new Vector2(1, 0));
                UVs.Add(new Vector2(1, 0.33f));
                UVs.Add(new Vector2(1, 0.66f));
            }
        }
    }

    /// <summary>
    /// Builds a frame from forward_vector and world up, then puts three vertices 120 degrees apart
    /// around circle_center and reuses the offset directions as normals. A forward_vector pointing
    /// straight up or down gives a zero cross product and collapses the ring onto its centre.
    /// </summary>
    public void AppendRopeRing(float circle_ratio, Vector3 circle_center, Vector3 forward_vector, List<Vector3> vertices, List<Vector3> normals)
    {
        Vector3 kRight = Vector3.Cross(forward_vector, Vector3.up);
        Vector3 kOtherUp = Vector3.Cross(kRight, forward_vector);

        float angle0 = 0.0f;
        float angle1 = 120f * Mathf.Deg2Rad;
        float angle2 = 240f * Mathf.Deg2Rad;

        Vector3 normal_v0 = kOtherUp * Mathf.Cos(angle0) + kRight * Mathf.Sin(angle0);
        Vector3 normal_v1 = kOtherUp * Mathf.Cos(angle1) + kRight * Mathf.Sin(angle1);
        Vector3 normal_v2 = kOtherUp * Mathf.Cos(angle2) + kRight * Mathf.Sin(angle2);

        Vector3 position_v0 = circle_center + normal_v0 * circle_ratio;
        Vector3 position_v1 = circle_center + normal_v1 * circle_ratio;
        Vector3 position_v2 = circle_center + normal_v2 * circle_ratio;

        vertices.Add(position_v0);
        vertices.Add(position_v1);
        vertices.Add(position_v2);

        normals.Add(normal_v0);
        normals.Add(normal_v1);
        normals.Add(normal_v2);
    }

    /// <summary>
    /// removes generated cables
    /// </summary>
    public void ClearRopeMeshes()
    {
        Transform meshes = transform.Find("RopeMeshes");
        if (meshes != null)
        {
            DestroyChildren(meshes);

            if (Application.isEditor)
                DestroyImmediate(meshes.gameObject);
            else
                Destroy(meshes.gameObject);
        }
    }

    /// <summary>
    /// removes generated gondolas
    /// </summary>
    public void ClearGondolas()
    {
        Transform leftGondolas = transform.Find("LeftGondolas");
        // Only containers tagged with SkiLiftGondolaConfig, which BuildGondolas adds, are removed,
        // so an unrelated child with the same name is left alone.
        if (leftGondolas != null && leftGondolas.GetComponentInChildren<SkiLiftGondolaConfig>())
        {
            DestroyChildren(leftGondolas);

            if (Application.isEditor)
                DestroyImmediate(leftGondolas.gameObject);
            else
                Destroy(leftGondolas.gameObject);
        }

        Transform rightGondolas = transform.Find("RightGondolas");
        if (rightGondolas != null && rightGondolas.GetComponentInChildren<SkiLiftGondolaConfig>())
        {
            DestroyChildren(rightGondolas);

            if (Application.isEditor)
                DestroyImmediate(rightGondolas.gameObject);
            else
                Destroy(rightGondolas.gameObject);
        }
    }

    /// <summary>
    /// Clears the mesh reference of every MeshFilter under the node, its own included, then
    /// destroys children from last to first so that the remaining indices stay valid as
    /// DestroyImmediate removes each one.
    /// </summary>
    public void DestroyChildren(Transform outputToken)
    {
        MeshFilter[] filters = outputToken.GetComponentsInChildren<MeshFilter>();
        foreach (MeshFilter f in filters)
        {
            f.sharedMesh = null;
        }

        for (int i = outputToken.childCount - 1; i >= 0; i--)
        {
            Transform child = outputToken.GetChild(i);
            if (Application.isEditor)
                DestroyImmediate(child.gameObject);
            else
                Destroy(child.gameObject);
        }
    }

    /// <summary>
    /// generates mesh objects for all cables 
    /// </summary>
    public void BuildRopeMeshes()
    {
        // Nothing is built before CollectTowers has run; an empty or one-tower cache creates only
        // the empty RopeMeshes root.
        if (TowerConfigCache == null)
        {
            return;
        }

        ClearRopeMeshes();

        GameObject ropesRoot = new GameObject();
        ropesRoot.name = "RopeMeshes";
        ropesRoot.transform.parent = transform;
        ropesRoot.transform.position = transform.position;
        ropesRoot.transform.rotation = transform.rotation;


        for (int i = 1; i < TowerConfigCache.Length; ++i)
        {
            GameObject ropesMeshObject = new GameObject();
            ropesMeshObject.name = TowerConfigCache[i].Root.name + "Mesh";
            ropesMeshObject.transform.parent = ropesRoot.transform;
            ropesMeshObject.transform.position = transform.position;
            ropesMeshObject.transform.rotation = transform.rotation;

            // Span points are converted into the span object's local space, so the mesh lines up
            // with the towers in world space.
            Vector3 left = ropesMeshObject.transform.InverseTransformPoint(TowerConfigCache[i - 1].Config.LeftEndRopeHandleWorld);
            Vector3 targetLeft = ropesMeshObject.transform.InverseTransformPoint(TowerConfigCache[i].Config.LeftStartRopeHandleWorld);
            Vector3 right = ropesMeshObject.transform.InverseTransformPoint(TowerConfigCache[i - 1].Config.RightEndRopeHandleWorld);
            Vector3 targetRight = ropesMeshObject.transform.InverseTransformPoint(TowerConfigCache[i].Config.RightStartRopeHandleWorld);

            // The arriving tower's end handles receive the extra end ring that covers its straight
            // section.
            Vector3 localEnd = ropesMeshObject.transform.InverseTransformPoint(TowerConfigCache[i].Config.LeftEndRopeHandleWorld);
            Vector3 localEndRight = ropesMeshObject.transform.InverseTransformPoint(TowerConfigCache[i].Config.RightEndRopeHandleWorld);

            List<Vector3> vertices = new List<Vector3>();
            List<Vector2> uvs = new List<Vector2>();
            List<Vector3> normals = new List<Vector3>();

            AppendRopeEnd(left, targetLeft, LeftRopeLooseness, vertices, uvs, normals, localEnd);
            AppendRopeEnd(right, targetRight, RightRopeLooseness, vertices, uvs, normals, localEndRight);

            List<int> indices = new List<int>();
            // Both ropes share one vertex list, left first. With StepsPerCurve 10 each rope has 11
            // curve rings plus the end ring, or 36 vertices, so the right rope's indices start at
            // 36.
            AddRopeIndices(indices, vertices.Count / 2);
            AddRopeIndices(indices, vertices.Count / 2, vertices.Count / 2);
            ApplyMesh(TowerConfigCache[i].Root.name + "Mesh", ropesMeshObject, vertices, normals, uvs, indices);
        }
    }

    /// <summary>
    /// generates gondolas depending on cable length
    /// </summary>
    public void BuildGondolas()
    {
        // Needs a collected cache and a gondola prefab; without them nothing happens, not even the
        // clearing.
        if (TowerConfigCache == null)
        {
            return;
        }

        if (GondolaRef == null)
        {
            return;
        }

        float length = 0;
        float length2 = 0;
        // Measuring must come first, because it fills the curve lengths the point lookups below
        // rely on.
        MeasureRopeLengths(ref length, ref length2);

        ClearGondolas();

        float position = 0;

        GameObject leftGameObject = new GameObject();
        leftGameObject.transform.parent = transform;
        leftGameObject.name = "LeftGondolas";
        leftGameObject.AddComponent<SkiLiftGondolaConfig>();

        GameObject rightGameObject = new GameObject();
        rightGameObject.transform.parent = transform;
        rightGameObject.name = "RightGondolas";
        rightGameObject.AddComponent<SkiLiftGondolaConfig>();

        int index = 0;
        // Both sides get a gondola at the same distances, stepping by GondolaDistance up to the
        // left total. Example: a left total of 95 with spacing 10 gives positions 0 to 90, ten
        // gondolas per side. Fewer than two towers give a total of 0 and no gondolas.
        while (position < length)
        {
            Vector3 tangent = Vector3.zero;
            Vector3 localLeftPos = GetLeftPointAtDistance(position, ref tangent);
            // The left gondola faces against the rope tangent and the right one along it, so the
            // two sides face opposite ways.
            SpawnGondola("LeftGondola", localLeftPos, -tangent, leftGameObject.transform);

            localLeftPos = GetRightPointAtDistance(position, ref tangent);
            SpawnGondola("RightGondola", localLeftPos, tangent, rightGameObject.transform);
            index++;
            position += GondolaDistance;
        }
    }

    /// <summary>
    /// The position is set in world space. The rotation looks along the horizontal part of
    /// direction, because crossing with up twice removes the vertical component, so gondolas stay
    /// upright on sloped rope.
    /// </summary>
    public void SpawnGondola(string name, Vector3 position, Vector3 direction, Transform parent)
    {
        GameObject gondola = Instantiate(GondolaRef) as GameObject;
        if (gondola != null)
        {
            gondola.name = name;
            gondola.transform.parent = parent;
            gondola.transform.position = position;
            Vector3 right = Vector3.Cross(direction, Vector3.up);
            gondola.transform.rotation = Quaternion.LookRotation(Vector3.Cross(Vector3.up, right));
        }
    }

    /// <summary>
    /// Walks the left rope from the first tower: for each tower, its straight section from start to
    /// end handle, then the curve to the next tower's start handle. Inside a curve, the leftover
    /// distance divided by the curve length is used directly as t, so t is split evenly rather than
    /// arc length. Example: straight 2 and curve 30 with position 5 gives t = (5 - 2) / 30 = 0.1. A
    /// distance past the end returns the last tower's start handle and leaves tangent as passed in.
    /// </summary>
    public Vector3 GetLeftPointAtDistance(float position, ref Vector3 tangent)
    {
        float remainingPosition = 0;

        for (int i = 0; i < TowerConfigCache.Length - 1; ++i)
        {
            Vector3 left = TowerConfigCache[i].Config.LeftEndRopeHandleWorld;
            Vector3 targetLeft = TowerConfigCache[i + 1].Config.LeftStartRopeHandleWorld;

            float lengthLeft = TowerConfigCache[i].Config.LeftRopeLength();
            float lengthLeftCurve = TowerConfigCache[i].LeftLength;

            if (remainingPosition + lengthLeft >= position)
            {
                return TowerConfigCache[i].Config.GetLeftPointAlong(position - remainingPosition, ref tangent);
            }

            remainingPosition += lengthLeft;

            if (remainingPosition + lengthLeftCurve >= position)
            {
                return EvaluateRopePoint(left, targetLeft, LeftRopeLooseness, (position - remainingPosition) / lengthLeftCurve, ref tangent);
            }
            else
            {
                remainingPosition += lengthLeftCurve;
            }
        }

        return TowerConfigCache[TowerConfigCache.Length - 1].Config.LeftStartRopeHandleWorld;
    }

    public Vector3 GetRightPointAtDistance(float position, ref Vector3 tangent)
    {
        float remainingPosition = 0;

        for (int i = 0; i < TowerConfigCache.Length - 1; ++i)
        {
            Vector3 right = TowerConfigCache[i].Config.RightEndRopeHandleWorld;
            Vector3 targetRight = TowerConfigCache[i + 1].Config.RightStartRopeHandleWorld;

            float lengthRight = TowerConfigCache[i].Config.RightRopeLength();
            float lengthRightCurve = TowerConfigCache[i].RightLength;

            if (remainingPosition + lengthRight >= position)
            {
                return TowerConfigCache[i].Config.GetRightPointAlong(position - remainingPosition, ref tangent);
            }

            remainingPosition += lengthRight;

            if (remainingPosition + lengthRightCurve >= position)
            {
                return EvaluateRopePoint(right, targetRight, RightRopeLooseness, (position - remainingPosition) / lengthRightCurve, ref tangent);
            }
            else
            {
                remainingPosition += lengthRightCurve;
            }
        }

        return TowerConfigCache[TowerConfigCache.Length - 1].Config.RightStartRopeHandleWorld;
    }

    /// <summary>
    /// t is clamped to 0..1, and the tangent is the unnormalized Bezier derivative at that t.
    /// </summary>
    public Vector3 EvaluateRopePoint(Vector3 start, Vector3 end, float looseness, float t, ref Vector3 tangent)
    {
        Vector3 startControl;
        Vector3 endControl;
        GetCurveHandles(start, end, out startControl, out endControl, looseness);

        tangent = Bezier.CubicFirstDerivative(start, startControl, endControl, end, Mathf.Clamp01(t));
        return Bezier.CubicInterpolation(start, startControl, endControl, end, Mathf.Clamp01(t));
    }

    /// <summary>
    /// Adds to the values passed in rather than resetting them, so callers start them at 0. For
    /// each span it stores the curve lengths on the departing tower and adds that tower's straight
    /// length, so the totals cover towers 0 to n-2 exactly as the distance lookups walk them.
    /// </summary>
    public void MeasureRopeLengths(ref float length, ref float length2)
    {
        for (int i = 1; i < TowerConfigCache.Length; ++i)
        {
            Vector3 left = TowerConfigCache[i - 1].Config.LeftEndRopeHandleWorld;
            Vector3 targetLeft = TowerConfigCache[i].Config.LeftStartRopeHandleWorld;
            Vector3 right = TowerConfigCache[i - 1].Config.RightEndRopeHandleWorld;
            Vector3 targetRight = TowerConfigCache[i].Config.RightStartRopeHandleWorld;

            TowerConfigCache[i - 1].LeftLength = MeasureRopeCurveLength(left, targetLeft, LeftRopeLooseness);
            TowerConfigCache[i - 1].RightLength = MeasureRopeCurveLength(right, targetRight, RightRopeLooseness);

            length += TowerConfigCache[i - 1].Config.LeftRopeLength();
            length2 += TowerConfigCache[i - 1].Config.RightRopeLength();

            length += TowerConfigCache[i - 1].LeftLength;
            length2 += TowerConfigCache[i - 1].RightLength;
        }
    }

    /// <summary>
    /// Approximates arc length with StepsPerCurve straight chords between curve samples. The sum
    /// can only fall short of the true length and gets closer as steps rise. With looseness 0 the
    /// handles lie on the chord and the result is the straight distance.
    /// </summary>
    public float MeasureRopeCurveLength(Vector3 left, Vector3 right, float looseness)
    {
        Vector3 leftControl0;
        Vector3 rightControl0;
        GetCurveHandles(left, right, out leftControl0, out rightControl0, looseness);

        float frequence = 1 / (float)StepsPerCurve;
        float result = 0;

        Vector3 prevPoint = Bezier.CubicInterpolation(left, leftControl0, rightControl0, right, Mathf.Clamp01(0));
        for (int i = 1; i < StepsPerCurve + 1; ++i)
        {
            float t = i * frequence;
            Vector3 nextPoint = Bezier.CubicInterpolation(left, leftControl0, rightControl0, right, Mathf.Clamp01(t));
            result += (nextPoint - prevPoint).magnitude;
            prevPoint = nextPoint;
        }

        return result;
    }
}
