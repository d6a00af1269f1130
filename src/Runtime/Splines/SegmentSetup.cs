/*
 * Represents one cubic curve piece between two ControlPointSetup objects and keeps the two-way
 * links with them consistent. Subdivide samples the curve into SubdivPositions, an ordered
 * polyline with running lengths. ArcLength, the constant-speed mappings, closest-point search and
 * gizmo drawing all read that list, so Subdivide has to run again after the control points or
 * their handles move. GetPosition and GetVelocity instead read the live control point transforms.
 * The preview cube mesh is built in Awake and released in OnDestroy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Runtime.Splines
{
    [ExecuteInEditMode]
    [AddComponentMenu("Bratenor/Splines/SegmentSetup")]
    public class SegmentSetup : MonoBehaviour
    {
        /// <summary>
        /// One sample of the subdivided curve. T is its curve parameter, LengthTillPoint the summed
        /// polyline length from the curve start up to it, and SubDivLength the length of the
        /// polyline piece ending at it (0 for the first sample). GlobalT stays -1 until
        /// SplineSetup.UpdateGlobalT sets it.
        /// </summary>
        public class SubdivPosition
        {
            public Vector3 Point;
            public float GlobalT;
            // position in 0..1 on linear curve
            public float T;
            public float LengthTillPoint;
            public float SubDivLength;

            public SubdivPosition(Vector3 p, float t, float length, float subDivLength)
            {
                Point = p;
                T = t;
                LengthTillPoint = length;
                SubDivLength = subDivLength;
                GlobalT = -1;
            }
        }

        /// <summary>
        /// A parameter interval waiting on Subdivide's work stack.
        /// </summary>
        public struct SubSegment
        {
            // t values in [0,1] on cubic bezier (possibly factored by .Global param)
            public float StartT;
            public float EndT;
            // the length of this subsegment approx.
            public float Length;

            public SubSegment (float start, float end, float length = -1)
            {
                StartT = start;
                EndT = end;
                Length = length;
            }
        }

        public const int NUM_CONTROL_POINTS = 2;
        public const int CONTROL_POINT_A = 0;
        public const int CONTROL_POINT_B = 1;
        /// <summary>
        /// Number of equal parameter steps whose chords are summed to get an interval's polyline
        /// length in Subdivide.
        /// </summary>
        public const int SUBDIV_STEPS = 3;
        /// <summary>
        /// Tolerance used by Subdivide when no SplineSetup is found on this object or its parents.
        /// </summary>
        public const float DEFAULT_SUBDIV_ERROR = 0.002f;
        public const float SUBDIV_POINT_SIZE = 0.05f;

        /// <summary>
        /// When set, samples after the first are drawn with this material and the cube mesh instead
        /// of gizmo cubes; Awake tries Resources if none is assigned.
        /// </summary>
        public Material SubDivPreviewMaterial;

        // Properties -------------------------------------------------------------------
        [SerializeField] private ControlPointSetup[] mControlPoints = new ControlPointSetup[NUM_CONTROL_POINTS];

        // the subdivision criterion is multiplied by this to make it rougher or finer grained
        public float SubDivisionErrorMultiplier = 1.0f;

        /// <summary>
        /// Subdivide clears and refills this in increasing T order, from the sample at T 0 to the
        /// sample at T 1.
        /// </summary>
        public List<SubdivPosition> SubdivPositions = new List<SubdivPosition>();
        public Runtime.Splines.CustomData.SegmentCustomDataContainer CustomData { get; private set; }

        // gizmo draw color
        public static readonly Color SPLINE_COLOR = new Color(0.7f, 0.7f, 0.8f);
        public static readonly Vector3 SUBDIV_POINT_SIZE_VEC3 = new Vector3(SUBDIV_POINT_SIZE, SUBDIV_POINT_SIZE, SUBDIV_POINT_SIZE);

        // descr: accessor for control point data
        public ControlPointSetup ControlPointA
        {
            get { return mControlPoints[CONTROL_POINT_A]; }
            set { SetControlPoint(CONTROL_POINT_A, value); }
        }
        // descr: accessor for control point data
        public ControlPointSetup ControlPointB
        {
            get { return mControlPoints[CONTROL_POINT_B]; }
            set { SetControlPoint(CONTROL_POINT_B, value); }
        }

        /// <summary>
        /// The last sample's running length, or 0 before Subdivide has produced samples.
        /// </summary>
        public float ArcLength
        {
            get
            {
                // the last position is also the last (lowest) segment position
                if (SubdivPositions.Count == 0)
                {
                    return 0.0f;
                }
                return SubdivPositions[SubdivPositions.Count - 1].LengthTillPoint;
                
            }
        }


        // Methods ----------------------------------------------------------------------

        // Desc: sets a segment control point to particular object passed. WhichCP is an id - segment has two control points (control point A=0, B=1)
        public void SetControlPoint(int whichCp, ControlPointSetup controlPoint)
        {
            // The control point stores its link to this segment in the opposite slot: a point used
            // as A (0) sees the segment in its slot 1, and vice versa, which is what (whichCp + 1)
            // % 2 below computes.
            ControlPointSetup prevControlPoint = mControlPoints[whichCp];  // save for later
            ControlPointSetup newControlPoint = controlPoint;       // just for readability

            // replace
            mControlPoints[whichCp] = controlPoint;

            // make sure there is no conflict by changing the connected control point's segment references
            int otherWhichCp = (whichCp + 1) % NUM_CONTROL_POINTS;

            // make previously connected cp disconnected
            if (prevControlPoint != null)
            {
                // A mismatch is only logged; the old point's slot is cleared either way.
                if (prevControlPoint.GetSegment(otherWhichCp) != this)
                {
                    Debug.LogWarning("ControlPoint '" + prevControlPoint.name + "' has different associated segment '" + prevControlPoint.GetSegment(otherWhichCp) + "'! Possible inconsistency in ControlPointSetup<->SegmentSetup connection!");
                }
                prevControlPoint.SetSegment(otherWhichCp, null);
            }

            // make new control point one connected to us where necessary
            if (newControlPoint != null)
            {
                // An existing link on the new point is logged and then overwritten with this
                // segment.
                if (newControlPoint.GetSegment(otherWhichCp) != null)
                {
                    Debug.LogWarning("ControlPoint '" + newControlPoint.name + "' already has a segment (" + newControlPoint.GetSegment(otherWhichCp).name + ") attached! Possible inconsistency in ControlPointSetup<->SegmentSetup connection!");
                }
                // attach back ref segment
                newControlPoint.SetSegment(otherWhichCp, this);
            }
        }

        // Desc: returns the segment control point for a particular id. WhichCp is an id - segment has two control points (control point A=0, B=1)
        public ControlPointSetup GetControlPoint(int whichCp)
        {
            return mControlPoints[whichCp];
        }

        /// <summary>
        /// Subdivides lazily when the list is empty, draws the polyline with a cube at each sample,
        /// then lets the custom data draw its gizmos.
        /// </summary>
        public void OnDrawGizmos()
        {
            if (!IsDefined())
            {
                return;
            }

            Gizmos.color = SPLINE_COLOR;
            // visual feedback in scene view (gizmos)
            if (SubdivPositions.Count == 0)
            {
                // IsDefined passed, so Subdivide adds at least the start sample and index 0 below
                // exists.
                Subdivide();
            }

            Gizmos.DrawCube(SubdivPositions[0].Point, SUBDIV_POINT_SIZE_VEC3);
            for (int i = 1; i < SubdivPositions.Count; ++i)
            {
                Vector3 prev = SubdivPositions[i - 1].Point;
                Vector3 cur = SubdivPositions[i].Point;
                Gizmos.DrawLine(prev, cur);

                if (SubDivPreviewMaterial != null)
                {
                    // SetPass binds the material's first pass for the immediate-mode DrawMeshNow
                    // call that follows.
                    SubDivPreviewMaterial.SetPass(0);
                    Graphics.DrawMeshNow(mCubeMesh, SubdivPositions[i].Point, Quaternion.identity);
                }
                else
                {
                    Gizmos.DrawCube(SubdivPositions[i].Point, SUBDIV_POINT_SIZE_VEC3);
                }
            }

            if (CustomData != null)
            {
                CustomData.DrawGizmos();
            }
        }

        /// <summary>
        /// GetPosition and GetVelocity read both control points' transforms, so they require this
        /// to be true.
        /// </summary>
        public bool IsDefined()
        {
            return ControlPointA != null && ControlPointB != null;
        }

        /// <summary>
        /// Builds the four world-space points from A's position, A's HandleB, B's HandleA and B's
        /// position. The handles are converted through their own control point's transform. Equal
        /// steps in t generally do not give equal distances, which the ConstantSpeed methods
        /// correct for.
        /// </summary>
        public Vector3 GetPosition(float t)
        {
            // get actual resolved bezier points from memebers
            Vector3 cpA = ControlPointA.transform.position;
            Vector3 handleA = ControlPointA.transform.TransformPoint(mControlPoints[CONTROL_POINT_A].HandleB);
            Vector3 handleB = ControlPointB.transform.TransformPoint(mControlPoints[CONTROL_POINT_B].HandleA);
            Vector3 cpB = ControlPointB.transform.position;

            return Bezier.CubicInterpolation(cpA, handleA, handleB, cpB, t);
        }

        /// <summary>
        /// Same four points as GetPosition, passed to the first-derivative evaluator; the result is
        /// not normalized.
        /// </summary>
        public Vector3 GetVelocity(float t)
        {
            // get actual resolved bezier points from memebers
            Vector3 cpA = ControlPointA.transform.position;
            Vector3 handleA = ControlPointA.transform.TransformPoint(mControlPoints[CONTROL_POINT_A].HandleB);
            Vector3 handleB = ControlPointB.transform.TransformPoint(mControlPoints[CONTROL_POINT_B].HandleA);
            Vector3 cpB = ControlPointB.transform.position;

            return Bezier.CubicFirstDerivative(cpA, handleA, handleB, cpB, t);
        }

        /// <summary>
        /// Maps t, a fraction of arc length, to a piece and a fraction within it, then interpolates
        /// linearly between that piece's two samples. The result therefore lies on the polyline.
        /// Vector3.zero is returned when no piece is found.
        /// </summary>
        public Vector3 GetPositionConstantSpeed(float t)
        {
            int index;
            float t2;
            MapParametricToConstantSpeed(out index, out t2, t);

            if (index <= 0)
            {
                return Vector3.zero;
            }

            Vector3 diff = SubdivPositions[index].Point - SubdivPositions[index - 1].Point;
            return SubdivPositions[index - 1].Point + diff * t2;
        }

        /// <summary>
        /// Converts the length fraction to a curve parameter and evaluates the true derivative
        /// there, so the magnitude still varies along the curve.
        /// </summary>
        public Vector3 GetVelocityConstantSpeed(float t)
        {
            return GetVelocity(MapParametricToConstantSpeed(t));
        }

        /// <summary>
        /// Blends the values a custom data category stores for the two samples around the length
        /// fraction t, using the same local fraction as GetPositionConstantSpeed. Returns null when
        /// no piece is found or the type has no category.
        /// </summary>
        public Runtime.Splines.CustomData.BaseCustomData.InterpolatedData GetInterpolatedCustomDataConstantSpeed(Type type, float t, SplineSetup ownerSpline)
        {
            int index;
            float t2;
            MapParametricToConstantSpeed(out index, out t2, t);

            if (index <= 0)
            {
                return null;
            }

            if (CustomData.DataCategories.ContainsKey(type))
            {
                return CustomData.DataCategories[type].PointA.GetInterpolated(t2,
                    CustomData.DataCategories[type].Values[index - 1],
                    CustomData.DataCategories[type].Values[index],
                    ownerSpline, this);
            }

            return null;
        }


        /// <summary>
        /// t * ArcLength is the distance to reach, and the first sample whose running length
        /// reaches it ends the enclosing piece. The distance becomes a fraction of that piece and
        /// then a T, interpolated linearly between the two samples. Example: ArcLength 10, samples
        /// at lengths 0, 3, 6 with T 0, 0.25, 0.5, and t 0.45. Distance 4.5 is first reached at
        /// index 2, subDivT = 1 - (6 - 4.5) / 3 = 0.5, and the result is 0.25 + 0.25 * 0.5 = 0.375.
        /// </summary>
        public float MapParametricToConstantSpeed(out int subDivIndex, out float subDivT, float t)
        {
            // length: [         p         ]
            // length: [    L1   ][    L2   ][         L3       ]
            //           s1        s2                 s3
            // arc len:[  a1   ] [   a2   ] [        a3        ]
            // t:      [ t1  ]   [  t2  ]    [          t3      ]
            
            // track distance till point
            float test = t * ArcLength;

            // iterate all subdivideted positions and figure which ones enclose the current distance
            for (int i = 1; i < SubdivPositions.Count; ++i)
            {
                // Starting at 1 keeps i - 1 valid; t = 0 stops at the first piece with subDivT 0
                // and returns T 0.
                if (SubdivPositions[i].LengthTillPoint >= test)
                {
                    // magic
                    // (1 - (s2 - p)/L1) = t2
                    subDivT = 1.0f - (SubdivPositions[i].LengthTillPoint - test) / SubdivPositions[i].SubDivLength;
                    float newT = (SubdivPositions[i].T - SubdivPositions[i - 1].T) * subDivT;
                    
                    subDivIndex = i;
                    return SubdivPositions[i - 1].T + newT;
                }
            }

            // Reached with fewer than two samples or a distance past the last running length, such
            // as t above 1.
            subDivIndex = -1;
            subDivT = 0.0f;
            return 0.0f;
        }

        public float MapParametricToConstantSpeed(float t)
        {
            int subDivIndex;
            float subDivT;
            float res = MapParametricToConstantSpeed(out subDivIndex, out subDivT, t);

            return res;
        }

        /// <summary>
        /// Adaptive subdivision. An interval is accepted when the summed length of its SUBDIV_STEPS
        /// chords differs from its single end-to-end chord by at most the criterion; otherwise it
        /// is halved. Each accepted interval appends its end sample with the running polyline
        /// length.
        /// </summary>
        public void Subdivide()
        {
            SubdivPositions.Clear();

            // With a control point missing the list stays empty, giving ArcLength 0 and no piece
            // for the lookups.
            if (!IsDefined())
            {
                return;
            }

            // subdivide to make curve
            float errorCriterion = DEFAULT_SUBDIV_ERROR;
            // The criterion comes from the nearest SplineSetup and is scaled by this segment's
            // multiplier; SubdivisionError 0.002 with multiplier 2 accepts differences up to
            // 0.004.
            var parentSpline = GetComponentInParent<SplineSetup>();

            if (parentSpline != null)
            {
                errorCriterion = parentSpline.SubdivisionError;
            }

            errorCriterion *= SubDivisionErrorMultiplier;

            var subdivStack = new Stack<SubSegment>();

            // push first subdiv positions
            SubdivPositions.Add(new SubdivPosition(GetPosition(0), 0, 0, 0));
            float curLength = 0.0f;

            // initialize recursion - push all non-subdivided segments on stack
            subdivStack.Push(new SubSegment(0.0f, 1.0f));

            // The right half is pushed before the left, so the left pops first and samples arrive
            // in increasing T without sorting. Example: [0, 1] fails and pushes [0.5, 1], then [0,
            // 0.5]. [0, 0.5] is tested next and, if accepted, adds T 0.5 before anything from
            // [0.5, 1].
            while (subdivStack.Count > 0)
            {
                SubSegment curSegment = subdivStack.Pop();
                // measure chord length
                float chord = GetLinearLength(curSegment.StartT, curSegment.EndT);
                float difference = curSegment.EndT - curSegment.StartT;

                // measure polyline length
                float polyLength = 0.0f;
                // With 3 steps the interval is sampled at its start, one third, two thirds and
                // end.
                for (int subdiv = 1; subdiv <= SUBDIV_STEPS; ++subdiv)
                {
                    float t1 = (subdiv - 1) / (float)SUBDIV_STEPS;
                    float t2 = subdiv / (float)SUBDIV_STEPS;
                    polyLength += GetLinearLength(curSegment.StartT + t1 * difference, curSegment.StartT + t2 * difference);
                }

                // check if error criterion fits
                if (Mathf.Abs(polyLength - chord) > errorCriterion)
                {
                    // split into two smaller segments and push them
                    subdivStack.Push(new SubSegment(curSegment.StartT + (difference / 2), curSegment.EndT));
                    subdivStack.Push(new SubSegment(curSegment.StartT, curSegment.StartT + (difference / 2)));
                }
                else
                {
                    curLength += polyLength;
                    SubdivPositions.Add(new SubdivPosition(GetPosition(curSegment.EndT), curSegment.EndT, curLength, polyLength));
                }
            }
        }

        /// <summary>
        /// Straight distance between the curve points at t1 and t2, used for both chord and
        /// polyline measures in Subdivide.
        /// </summary>
        public float GetLinearLength(float t1, float t2)
        {
            Vector3 cpA = GetPosition(t1);
            Vector3 cpB = GetPosition(t2);

            return (cpB - cpA).magnitude;
        }

        public void UpdateCustomData()
        {
            if (CustomData == null)
            {
                CustomData = new Runtime.Splines.CustomData.SegmentCustomDataContainer(this);
            }
            CustomData.CollectData();
        }

        /// <summary>
        /// Also runs in edit mode. It releases any existing cube mesh, builds a new one, collects
        /// custom data and looks up a preview material if none is assigned.
        /// </summary>
        public void Awake()
        {
            if (mCubeMesh != null)
            {
                // Destroy cannot be used in edit mode, and this branch covers every run inside the
                // editor.
                if (Application.isEditor)
                {
                    DestroyImmediate(mCubeMesh);
                }
                else
                {
                    Destroy(mCubeMesh);
                }
            }
            mCubeMesh = CreateCube(SUBDIV_POINT_SIZE);

            UpdateCustomData();

            if (SubDivPreviewMaterial == null)
            {
                SubDivPreviewMaterial = Resources.Load("SubDiv.mat", typeof (Material)) as Material;
            }
        }

        public void OnDestroy()
        {
            if (mCubeMesh != null)
            {
                if (Application.isEditor)
                {
                    DestroyImmediate(mCubeMesh);
                }
                else
                {
                    Destroy(mCubeMesh);
                }
                mCubeMesh = null;
            }
        }

        /// <summary>
        /// Reasserts the back links every frame, in edit mode too. If A's PostSegment is not this
        /// segment, A's slot CONTROL_POINT_B is set to it. If B's PreSegment is not this segment,
        /// B's slot CONTROL_POINT_A is set.
        /// </summary>
        public void Update()
        {
            if (mControlPoints[0] != null && mControlPoints[0].PostSegment != this)
            {
                mControlPoints[0].SetSegment(CONTROL_POINT_B, this);
            }

            if (mControlPoints[1] != null && mControlPoints[1].PreSegment != this)
            {
                mControlPoints[1].SetSegment(CONTROL_POINT_A, this);
            }
        }

        #region PrimitiveCubeCreationCode

        private Mesh mCubeMesh;

        /// <summary>
        /// Builds a cube of edge length size centred on the origin. Each face has its own four
        /// vertices (24 in all), so it can carry a flat normal and full 0..1 UVs, and two
        /// triangles.
        /// </summary>
        public static Mesh CreateCube(float size)
        {
            Mesh mesh = new Mesh();

            float width = size;
            float height = size;
            float depth = size;

                    //Vertices
            var _vertices = new Vector3[]
                    {
                    new Vector3 (-width * 0.5f, -height * 0.5f, depth * 0.5f),  // bottom 0
                    new Vector3 (width * 0.5f, -height * 0.5f, depth * 0.5f),   // bottom 1
                    new Vector3 (width * 0.5f, -height * 0.5f, -depth * 0.5f),  // bottom 2
                    new Vector3 (-width * 0.5f, -height * 0.5f, -depth * 0.5f), // bottom 3

                    new Vector3 (-width * 0.5f, height * 0.5f, -depth * 0.5f),  // left 4
                    new Vector3 (-width * 0.5f, height * 0.5f, depth * 0.5f),   // left 5
                    new Vector3 (-width * 0.5f, -height * 0.5f, depth * 0.5f),  // left 6
                    new Vector3 (-width * 0.5f, -height * 0.5f, -depth * 0.5f), // left 7

                    new Vector3 (-width * 0.5f, height * 0.5f, depth * 0.5f),   // front 8
                    new Vector3 (width * 0.5f, height * 0.5f, depth * 0.5f),    // front 9
                    new Vector3 (width * 0.5f, -height * 0.5f, depth * 0.5f),   // front 10
                    new Vector3 (-width * 0.5f, -height * 0.5f, depth * 0.5f),  // front 11

                    new Vector3 (width * 0.5f, height * 0.5f, -depth * 0.5f),   // back 12
                    new Vector3 (-width * 0.5f, height * 0.5f, -depth * 0.5f),  // back 13
                    new Vector3 (-width * 0.5f, -height * 0.5f, -depth * 0.5f), // back 14
                    new Vector3 (width * 0.5f, -height * 0.5f, -depth * 0.5f),  // back 15

                    new Vector3 (width * 0.5f, height * 0.5f, depth * 0.5f),    // right 16
                    new Vector3 (width * 0.5f, height * 0.5f, -depth * 0.5f),   // right 17
                    new Vector3 (width * 0.5f, -height * 0.5f, -depth * 0.5f),  // right 18
                    new Vector3 (width * 0.5f, -height * 0.5f, depth * 0.5f),   // right 19

                    new Vector3 (-width * 0.5f, height * 0.5f, -depth * 0.5f),  // top 20
                    new Vector3 (width * 0.5f, height * 0.5f, -depth * 0.5f),   // top 21
                    new Vector3 (width * 0.5f, height * 0.5f, depth * 0.5f),    // top 22
                    new Vector3 (-width * 0.5f, height * 0.5f, depth * 0.5f),   // top 23
                    };

            //Normales
            Vector3 _h = Vector3.up;
            Vector3 _b = Vector3.down;
            Vector3 _f = Vector3.forward;
            Vector3 _a = Vector3.back;
            Vector3 _l = Vector3.left;
            Vector3 _r = Vector3.right;

            var _normals = new Vector3[]
                           {
                            _b,_b,_b,_b,    // Bottom
                            _l,_l,_l,_l,    // Left
                            _f,_f,_f,_f,    // Front
                            _a,_a,_a,_a,    // Back
                            _r,_r,_r,_r,    // Right
                            _h,_h,_h,_h,    // Top
                           };

            //UVs
            Vector2 _00 = new Vector2(0, 0);
            Vector2 _10 = new Vector2(1, 0);
            Vector2 _01 = new Vector2(0, 1);
            Vector2 _11 = new Vector2(1, 1);
            var _uvs = new Vector2[]
                       {
                        _11,_01,_00,_10,
                        _11,_01,_00,_10,
                        _11,_01,_00,_10,
                        _11,_01,_00,_10,
                        _11,_01,_00,_10,
                        _11,_01,_00,_10,
                       };

            //Triangles
            var _tris = new[]
                   {
                    // bottom
                    3, 1, 0,
                    3, 2, 1,

                    // left
                    7, 5, 4,
                    7, 6, 5,

                    // front
                    11, 9, 8,
                    11, 10, 9,

                    // back
                    15, 13, 12,
                    15, 14, 13,

                    // right
                    19, 17, 16,
                    19, 18, 17,

                    // top
                    23, 21, 20,
                    23, 22, 21,
                   };

            mesh.vertices = _vertices;
            mesh.normals = _normals;
            mesh.uv = _uvs;
            mesh.triangles = _tris;
            mesh.RecalculateBounds();
            mesh.Optimize();

            // DontSave keeps this mesh built at run time out of saved scenes.
            mesh.hideFlags = HideFlags.DontSave;
            return mesh;
        } 
#endregion

        // Desc: finds the next closest of the (discrete) subdiv points to a given point in space
        public Vector3 FindClosestPoint(out float t, Vector3 p)
        {
            // Checks every polyline piece and keeps the nearest by squared distance, with ties
            // going to the earlier piece. t is interpolated linearly between the piece's sample T
            // values, so it approximates the curve parameter. With fewer than two samples the
            // result is Vector3.zero and t 0.
            float bestDistnace = float.MaxValue;
            Vector3 bestPoint = Vector3.zero;
            float bestParam = 0.0f;
            for (int i = 1; i < SubdivPositions.Count; ++i)
            {
                float lineParam;
                Vector3 closestPoint = FindClosestPointOnLine(out lineParam, p, SubdivPositions[i - 1].Point, SubdivPositions[i].Point);

                float distance = (closestPoint - p).sqrMagnitude;
                if (distance < bestDistnace)
                {
                    bestDistnace = distance;
                    bestPoint = closestPoint;
                    // hint t param
                    bestParam = SubdivPositions[i - 1].T + lineParam * (SubdivPositions[i].T - SubdivPositions[i - 1].T);
                }
            }
            t = bestParam;
            return bestPoint;
        }

        // Desc: finds the closest point on a line defined by two points given a point. Function returns closest point on line and the line paramter t out.
        public Vector3 FindClosestPointOnLine(out float t, Vector3 p, Vector3 lineA, Vector3 lineB)
        {
            // Projects p onto the line and clamps to [0, 1] to stay between the ends. Example:
            // lineA (0,0,0), lineB (2,0,0), p (3,1,0) gives proj 6 and sqrLen 4, so t = clamp(1.5)
            // = 1 and the result is lineB.
            Vector3 dir = p - lineA;
            Vector3 line = lineB - lineA;

            float sqrLen = line.sqrMagnitude;
            float proj = Vector3.Dot(dir, line);

            t = Mathf.Clamp01(proj / sqrLen);
            return (lineA + line * t);
        }
    }
}
