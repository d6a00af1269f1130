/*
 * Chains SegmentSetup pieces into one spline addressed by a global fraction of its total length. A
 * per-segment cache of lengths and running totals is built by AddSegment or RecalculateLengthInfo.
 * It turns a global t into a segment index and a local length fraction, which that segment's
 * constant-speed methods then resolve. The cache must match Segments in count, which the lookups
 * check and repair. Its values are read when it is built, so segments need current subdivisions at
 * that time.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Runtime.Splines
{
    [AddComponentMenu("Bratenor/Splines/SplineSetup")]
    public class SplineSetup : MonoBehaviour
    {
        //-----------------------------------------------
        public struct LengthInfo
        {
            /// <summary>
            /// Running length of all segments up to and including this one, followed by this
            /// segment's own length.
            /// </summary>
            public float AccumulatedLength;
            public float SegmentLength;

            public LengthInfo(float accumulatedLength, float segmentLength)
            {
                AccumulatedLength = accumulatedLength;
                SegmentLength = segmentLength;
            }
        }

        // editor data
        public GameObject ControlPointsGroup;

        public List<SegmentSetup> Segments = new List<SegmentSetup>();
        public Material SubDivPreviewMaterial;

        /// <summary>
        /// Tolerance that SegmentSetup.Subdivide uses for segments under this object, before each
        /// segment's multiplier.
        /// </summary>
        [Range(0.0001f, 0.5f)]
        public float SubdivisionError = 0.002f;

        /// <summary>
        /// Summed from the segments on every read rather than taken from the cache. An empty cache
        /// still yields 0 even when Segments has entries.
        /// </summary>
        public float ArcLength
        {
            get
            {
                if (mSegmentAccumLength.Count == 0)
                {
                    return 0.0f;
                }
                return CalculateTotalArcLength();
            }
        }

        // global spline info - internal cache
        private List<LengthInfo> mSegmentAccumLength = new List<LengthInfo>();

        // Desc: Clears all spline segments
        public void ClearSegments()
        {
            Segments.Clear();
            mSegmentAccumLength.Clear();
        }

        // Desc: Adds a spline segment
        public void AddSegment(SegmentSetup segment)
        {

            // The count check first rebuilds the cache if Segments was changed directly. The new
            // segment's ArcLength is read now, so it should already be subdivided.
            float accumLength = 0.0f;
            if (Segments.Count != mSegmentAccumLength.Count)
            {
                RecalculateLengthInfo();
            }
            if (mSegmentAccumLength.Count > 0)
            {
                // Reads the last cache entry; the cache and Segments match in size at this point.
                accumLength = mSegmentAccumLength[mSegmentAccumLength.Count - 1].AccumulatedLength;
            }

            Segments.Add(segment);

            accumLength += segment.ArcLength;
            mSegmentAccumLength.Add(new LengthInfo(accumLength, segment.ArcLength));
        }

        // -------------------------------------------------
        // accessors and conversion functions for data
        // -------------------------------------------------

        // Desc: Returns the (global) arc length of the spline as the sum of all segment arc lengths
        public float CalculateTotalArcLength()
        {
            // Reads current segment lengths, so it can differ from the cached last total after a
            // segment is subdivided again.
            return Segments.Sum(x => x.ArcLength);
        }

        /// <summary>
        /// Rebuilds every entry. Call it after any segment's subdivision changes, since the count
        /// checks elsewhere notice only added or removed segments.
        /// </summary>
        public void RecalculateLengthInfo()
        {
            mSegmentAccumLength.Clear();

            float accumLength = 0.0f;
            foreach (var segment in Segments)
            {
                accumLength += segment.ArcLength;
                mSegmentAccumLength.Add(new LengthInfo(accumLength, segment.ArcLength));
            }
        }

        // Desc: Returns a position on a spline for a normalized parameter (0..1) with constant speed mapping. Note: you can call normalizeT on splineSetup if you don't have normalized t parameter
        public Vector3 GetPositionConstantSpeed(float t)
        {
            // Vector3.zero when t maps past the end of the spline or the spline is empty.
            int segmentIndex;
            float segT = MapConstantSpeedToSegmentT(out segmentIndex, t);
            if (segmentIndex != -1)
            {
                return Segments[segmentIndex].GetPositionConstantSpeed(segT);
            }
            return Vector3.zero;
        }

        public Vector3 GetVelocityConstantSpeed(float t)
        {
            int segmentIndex;
            float segT = MapConstantSpeedToSegmentT(out segmentIndex, t);
            if (segmentIndex != -1)
            {
                return Segments[segmentIndex].GetVelocityConstantSpeed(segT);
            }
            return Vector3.zero;
        }

        public Runtime.Splines.CustomData.BaseCustomData.InterpolatedData GetInterpolatedCustomDataConstantSpeed<T>(float t) where T : CustomData.BaseCustomData
        {
            int segmentIndex;
            float segT = MapConstantSpeedToSegmentT(out segmentIndex, t);
            if (segmentIndex != -1)
            {
                return Segments[segmentIndex].GetInterpolatedCustomDataConstantSpeed(typeof(T), segT, this);
            }

            return null;
        }

        // Desc: Returns a normalized segment t (0..1) with constant speed mapping and a segmentIndex which correspomds to the spline segment the normalized parameter is found on!
        public float MapConstantSpeedToSegmentT(out int segmentIndex, float t)
        {
            if (Segments.Count != mSegmentAccumLength.Count)
            {
                Debug.LogWarning("Segments list and segment length info list are not same size, recalculating!");
                RecalculateLengthInfo();
            }

            // distance to find
            float distanceToFind = t * ArcLength;

            // find where this distance lies on the spline
            for (int i = 0; i < mSegmentAccumLength.Count; ++i)
            {
                // where does this distance belong
                if (distanceToFind <= mSegmentAccumLength[i].AccumulatedLength)
                {
                    // The first segment whose running total reaches the distance holds it, and
                    // segT is the fraction of that segment's length. Example: lengths 4 and 6
                    // (totals 4 and 10) with t 0.7 give distance 7. Segment 0 is skipped, then ds
                    // = 10 - 7 = 3 and segT = 1 - 3 / 6 = 0.5 on segment 1.
                    float ds = mSegmentAccumLength[i].AccumulatedLength - distanceToFind;
                    float segT = 1.0f - (ds / mSegmentAccumLength[i].SegmentLength);

                    // found segment which includes this distance
                    segmentIndex = i;
                    return segT;
                }
            }

            // Callers treat index -1 as not found.
            segmentIndex = -1;
            return 0.0f;
        }

        /// <summary>
        /// These overloads search every segment, or from searchStart to the last one, and drop
        /// outputs the caller does not ask for.
        /// </summary>
        public Vector3 FindClosestPointOnSpline(Vector3 p)
        {
            float t;
            return FindClosestPointOnSpline(out t, p);
        }

        public Vector3 FindClosestPointOnSpline(out float t, Vector3 p)
        {
            int whichSegt;
            return FindClosestPointOnSpline(out t, out whichSegt, p, 0, Segments.Count - 1);
        }

        public Vector3 FindClosestPointOnSpline(out float t, out int whichSeg, Vector3 p)
        {
            return FindClosestPointOnSpline(out t, out whichSeg, p, 0, Segments.Count - 1);
        }

        public Vector3 FindClosestPointOnSpline(out float t, out int whichSeg, Vector3 p, int searchStart)
        {
            return FindClosestPointOnSpline(out t, out whichSeg, p, searchStart, Segments.Count - 1);
        }

        public Vector3 FindClosestPointOnSpline(out float t, out int whichSeg, Vector3 p, int searchStart, int searchEnd)
        {
            if (Segments.Count != mSegmentAccumLength.Count)
            {
                Debug.LogWarning("Segments list and segment length info list are not same size, recalculating!");
                RecalculateLengthInfo();
            }

            // Clamped to valid indices; an empty or inverted range leaves Vector3.zero, t 0 and
            // segment -1.
            searchStart = searchStart < 0 ? 0 : searchStart;
            searchEnd = searchEnd > Segments.Count - 1 ? Segments.Count - 1 : searchEnd;

            float bestDistnace = float.MaxValue;
            Vector3 bestPoint = Vector3.zero;
            float bestParam = 0.0f;
            int bestSegIndex = -1;

            for (int i = searchStart; i <= searchEnd; ++i)
            {
                float segParam;
                Vector3 closestPoint = Segments[i].FindClosestPoint(out segParam, p);
                float distance = (closestPoint - p).sqrMagnitude;

                if (distance < bestDistnace)
                {
                    // segParam is a curve parameter from the segment's search, mapped linearly
                    // into the segment's share of the global range. Example: totals 4 and 10 and a
                    // hit on segment 1 at 0.5 give start 0.4, end 1.0 and global t 0.7.
                    bestPoint = closestPoint;
                    bestDistnace = distance;

                    // total global param - X / ArcLength - [X = length till with of startT]
                    // total global param - X / ArcLength - [X = length till with of endT ]
                    float globalStartT = (i > 0 ? mSegmentAccumLength[i - 1].AccumulatedLength : 0.0f) / ArcLength;
                    float globalEndT = mSegmentAccumLength[i].AccumulatedLength / ArcLength;
                    bestSegIndex = i;
                    bestParam = globalStartT + (globalEndT - globalStartT) * segParam;
                }
            }

            t = bestParam;
            whichSeg = bestSegIndex;
            return bestPoint;
        }

        public void UpdateCustomData()
        {
            foreach (SegmentSetup segment in Segments)
            {
                segment.UpdateCustomData();
            }
        }

        /// <summary>
        /// Segments take consecutive shares of 0..1 in proportion to their length, and each
        /// sample's T is mapped linearly into its segment's share. Example: lengths 4 and 6 give
        /// shares 0.4 and 0.6, so T 0.5 on the second segment becomes 0.4 + 0.6 * 0.5 = 0.7.
        /// </summary>
        public void UpdateGlobalT()
        {
            float currentGlobalT = 0.0f;
            foreach (SegmentSetup segment in Segments)
            {
                float segmentGlobalT = segment.ArcLength / ArcLength;

                float segmentGlobalStartT = currentGlobalT;
                float segmentGlobalEndT = currentGlobalT + segmentGlobalT;
                for (int i = 0; i < segment.SubdivPositions.Count; ++i)
                {
                    SegmentSetup.SubdivPosition subDivPos = segment.SubdivPositions[i];
                    subDivPos.GlobalT = segmentGlobalStartT + (segmentGlobalEndT - segmentGlobalStartT) * subDivPos.T;
                    segment.SubdivPositions[i] = subDivPos;
                }
                currentGlobalT = segmentGlobalEndT;
            }
        }

        /// <summary>
        /// Requires ControlPointsGroup. Each ControlPointSetup on it or beneath it gets the mode
        /// first and then OnChangedMode, so the callback sees the new mode.
        /// </summary>
        public void SetAllControlPointModes(ControlPointSetup.ControlPointMode mode)
        {
            var cps = ControlPointsGroup.GetComponentsInChildren<ControlPointSetup>();
            foreach (var cp in cps)
            {
                cp.Mode = mode;
                cp.OnChangedMode();
            }
        }
    }
}
