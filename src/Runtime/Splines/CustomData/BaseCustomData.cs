/*
 * Base component for per-control-point data that segments interpolate along the spline. Each
 * subclass returns its stored value and builds an interpolated value between two such values at a
 * parameter t. The parent spline is found lazily and cached, and editing a field in the inspector
 * makes the control point recompute its segments.
 */
using UnityEngine;

namespace Runtime.Splines.CustomData
{
    [ExecuteInEditMode]
    [RequireComponent(typeof(ControlPointSetup))]
    abstract public class BaseCustomData : MonoBehaviour
    {
        protected ControlPointSetup mControlPoint = null;
        private SplineSetup mSpline = null;
        protected SplineSetup Spline
        {
            get
            {
                if (mSpline == null)
                {
                    mSpline = gameObject.GetComponentInParent<SplineSetup>();
                }
                return mSpline;
            }
        }

        abstract public class InterpolatedData
        {
            public abstract void DrawGizmo(Vector3 position);

            public virtual string GetInfoString()
            {
                return ToString();
            }
        }

        abstract public class ResultData
        {
            public static readonly float QUAT_LOOK_VELOCITY_MAGNITUDE_THRESHOLD = 0.01f;
        }

        virtual public void Awake()
        {
            mControlPoint = GetComponent<ControlPointSetup>();
        }

        abstract public InterpolatedData GetValue();
        abstract public InterpolatedData GetInterpolated(
            float t, InterpolatedData value1, InterpolatedData value2, SplineSetup ownerSpline, SegmentSetup ownerSegment);

        public void OnValidate()
        {
            if (mControlPoint == null)
            {
                // OnValidate can run before Awake, so the control point is fetched here if it is
                // still unset.
                mControlPoint = GetComponent<ControlPointSetup>();
            }
            mControlPoint.OnTransformChanged();
        }

        public virtual void OnUpdateSubdivisions() { }
    }
}
