/*
 * Holds one spline control point: two tangent handles stored as offsets local to the transform, an
 * edit mode that couples them, and the segments before and after the point. Any handle or
 * transform change runs OnTransformChanged, which caches the world handle positions, re-subdivides
 * both attached segments, has the parent spline recompute its length and global T, and then
 * refreshes each segment's custom data. The component runs in edit mode, so Update's hasChanged
 * check keeps all of this current while the point is moved in the editor.
 */
using UnityEngine;

namespace Runtime.Splines
{
    [ExecuteInEditMode]
    [AddComponentMenu("Bratenor/Splines/ControlPointSetup")]
    public class ControlPointSetup : MonoBehaviour
    {
        /// <summary>
        /// FREE leaves the handles independent, ALIGNED keeps them pointing in opposite directions
        /// but with their own lengths, and MIRRORED makes them exact opposites.
        /// </summary>
        public enum ControlPointMode : int
        {
            FREE = 0,
            ALIGNED = 1,
            MIRRORED = 2
        }

        public const float DEFAULT_HANDLE_LENGTH = 3f;
        public const int NUM_HANDLES = 2;
        public const int NUM_SEGMENTS = 2;

        public const int HANDLE_A = 0;
        public const int HANDLE_B = 1;

        public const int PRE_SEGMENT = 0;
        public const int POST_SEGMENT = 1;

        public static readonly Vector3 HANDLE_SIZE_VEC3 = new Vector3(HANDLE_SIZE, HANDLE_SIZE, HANDLE_SIZE);
        public const float HANDLE_SIZE = 0.2f;

        public Vector3 HandleA
        {
            get { return mHandles[HANDLE_A]; }
            set
            {
                mHandles[HANDLE_A] = value;
                OnChangedHandle(HANDLE_A);
            }
        }

        public Vector3 HandleB
        {
            get { return mHandles[HANDLE_B]; }
            set
            {
                mHandles[HANDLE_B] = value;
                OnChangedHandle(HANDLE_B);
            }
        }

        public SegmentSetup PreSegment
        {
            get { return Segments[PRE_SEGMENT]; }
            set { SetSegment(PRE_SEGMENT, value); }
        }

        public SegmentSetup PostSegment
        {
            get { return Segments[POST_SEGMENT]; }
            set { SetSegment(POST_SEGMENT, value); }
        }

        public ControlPointMode Mode = ControlPointMode.FREE;

        [SerializeField]
        private Vector3[] mHandles = new Vector3[NUM_HANDLES]
        {
            new Vector3(-DEFAULT_HANDLE_LENGTH, 0, 0),
            new Vector3(DEFAULT_HANDLE_LENGTH, 0, 0)
        };

        /// <summary>
        /// World-space copies of mHandles, refreshed by UpdateHandleWorldTransforms and used for
        /// drawing.
        /// </summary>
        [SerializeField]
        private Vector3[] mHandlesWorld = new Vector3[NUM_HANDLES]
        {
            new Vector3(-DEFAULT_HANDLE_LENGTH, 0, 0),
            new Vector3(DEFAULT_HANDLE_LENGTH, 0, 0)
        };

        [SerializeField]
        private SegmentSetup[] Segments = new SegmentSetup[NUM_SEGMENTS];

        public Vector3 GetHandle(int handleIndex)
        {
            return mHandles[handleIndex];
        }

        public void SetHandle(int handleIndex, Vector3 handlePos)
        {
            mHandles[handleIndex] = handlePos;
            OnChangedHandle(handleIndex);
        }

        public SegmentSetup GetSegment(int segIndex)
        {
            return Segments[segIndex];
        }

        public void SetSegment(int segIndex, SegmentSetup segment)
        {
            Segments[segIndex] = segment;
        }

        public void SetHandlesAndMode(Vector3 a, Vector3 b, ControlPointMode mode)
        {
            // Both handles are stored as given, without the mode coupling that OnChangedHandle
            // applies, and derived data is then refreshed once.
            mHandles[HANDLE_A] = a;
            mHandles[HANDLE_B] = b;
            Mode = mode;

            OnTransformChanged();
        }

        public void OnDrawGizmos()
        {
            Gizmos.color = Color.yellow;
            Gizmos.DrawCube(transform.position, HANDLE_SIZE_VEC3);

            for (int i = 0; i < NUM_HANDLES; i++)
            {
                // Handle i is drawn only when segment i exists and is defined, so handle A pairs
                // with the pre segment and handle B with the post segment.
                SegmentSetup segment = Segments[i] == null ? null : Segments[i].GetComponent<SegmentSetup>();
                if (segment != null && segment.IsDefined())
                {
                    Gizmos.DrawLine(transform.position, mHandlesWorld[i]);
                }
            }
        }

        public void OnChangedHandle(int handleIndex)
        {
            int otherIndex = (handleIndex + 1) % NUM_HANDLES;
            Vector3 changedHandle = mHandles[handleIndex];
            Vector3 otherHandle = mHandles[otherIndex];
            if (Mode == ControlPointMode.MIRRORED)
            {
                mHandles[otherIndex] = -changedHandle;
            }
            else if (Mode == ControlPointMode.ALIGNED)
            {
                // Example: changing handle A to (0,0,-2) while B is (3,0,0) gives B = (0,0,3), the
                // opposite direction at B's old length.
                mHandles[otherIndex] = (-changedHandle).normalized * otherHandle.magnitude;
            }
            OnTransformChanged();
        }

        public void UpdateHandleWorldTransforms()
        {
            for (int i = 0; i < NUM_HANDLES; i++)
            {
                mHandlesWorld[i] = transform.TransformPoint(mHandles[i]);
            }
        }

        public void OnChangedMode()
        {
            if (Mode == ControlPointMode.FREE)
                return;

            // Averages A with the negated B to find a shared direction: A = (-3,0,0) and B =
            // (1,1,0) give (-2,-0.5,0).
            Vector3 averageDir = (mHandles[HANDLE_A] + (-mHandles[HANDLE_B])) * 0.5f;

            if (Mode == ControlPointMode.ALIGNED)
            {
                float a = HandleA.magnitude;
                float b = HandleB.magnitude;
                // Each setter runs OnChangedHandle, so segments and spline are recalculated after
                // each of the two assignments.
                HandleA = averageDir.normalized * a;
                HandleB = -averageDir.normalized * b;
            }
            else if (Mode == ControlPointMode.MIRRORED)
            {
                HandleA = averageDir;
                HandleB = -averageDir;
            }
        }

        public void OnTransformChanged()
        {
            UpdateHandleWorldTransforms();
            // Subdivision comes before the custom data refresh, since custom data is sampled at
            // the segments' subdivision positions.
            UpdateSegmentSubdivide();
            UpdateCustomData();
        }

        public void UpdateCustomData()
        {
            foreach (SegmentSetup segment in Segments)
            {
                if (segment != null)
                {
                    segment.UpdateCustomData();
                }
            }
        }

        public void UpdateSegmentSubdivide()
        {
            foreach (SegmentSetup segment in Segments)
            {
                if (segment == null)
                    continue;

                segment.Subdivide();
            }

            var spline = GetComponentInParent<SplineSetup>();
            if (spline)
            {
                spline.RecalculateLengthInfo();

                spline.UpdateGlobalT();
            }
        }

        public void Update()
        {
            if (transform.hasChanged)
            {
                OnTransformChanged();
                // Clearing the flag makes each move trigger one refresh instead of one every
                // frame.
                transform.hasChanged = false;
            }
        }
    }
}
