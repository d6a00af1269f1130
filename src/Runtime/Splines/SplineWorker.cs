/*
 * Base for components on the same object as a SplineSetup that derive data from it. Only in the
 * editor outside play mode do Awake and OnDestroy call OnAttachedToSpline and OnRemovedFromSpline
 * with that SplineSetup; the base attach stores it in Spline. mRecalculate starts true and the
 * base Calculate only clears it.
 */
using UnityEngine;

namespace Runtime.Splines
{
    [RequireComponent(typeof(Runtime.Splines.SplineSetup))]
    [ExecuteInEditMode]
    public abstract class SplineWorker : MonoBehaviour
    {
        public SplineSetup Spline;

        protected bool mRecalculate = true;

        public void Awake()
        {
            if (Application.isEditor && !Application.isPlaying)
            {
                OnAttachedToSpline(GetComponent<Runtime.Splines.SplineSetup>());
            }
        }

        public void OnDestroy()
        {
            if (Application.isEditor && !Application.isPlaying)
            {
                OnRemovedFromSpline(GetComponent<Runtime.Splines.SplineSetup>());
            }
        }

        protected virtual void OnAttachedToSpline(SplineSetup splineSetup)
        {
            Spline = splineSetup;
        }

        protected abstract void OnRemovedFromSpline(SplineSetup splineSetup);

        public virtual void Calculate()
        {
            mRecalculate = false;
        }
    }
}
