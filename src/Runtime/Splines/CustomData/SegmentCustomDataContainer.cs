/*
 * Builds, for one segment, lists of interpolated custom data sampled at each of its subdivision
 * positions. CollectData pairs each BaseCustomData on the segment's first control point with the
 * component of the same type on its second, stores one category per type, and then notifies both
 * ends. DrawGizmos later draws each sample at its subdivision point.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Runtime.Splines.CustomData
{
    public class SegmentCustomDataContainer
    {
        public class DataCategory
        {
            public BaseCustomData PointA;
            public BaseCustomData PointB;
            public Type DataType;
            public List<BaseCustomData.InterpolatedData> Values = new List<BaseCustomData.InterpolatedData>();
        }

        public Dictionary<Type, DataCategory> DataCategories = new Dictionary<Type, DataCategory>();

        internal SegmentSetup mSegmentSetup;
        public SegmentCustomDataContainer(SegmentSetup owner)
        {
            mSegmentSetup = owner;
        }

        public void DrawGizmos()
        {
            foreach (var data in DataCategories.Values)
            {
                // A category whose sample count no longer matches the subdivisions, as after a
                // re-subdivision without a new CollectData, is not drawn.
                if (data.Values.Count != mSegmentSetup.SubdivPositions.Count)
                    continue;

                int index = 0;
                foreach (var intData in data.Values)
                {
                    intData.DrawGizmo(mSegmentSetup.SubdivPositions[index].Point);
                    ++index;
                }
            }
        }

        public void CollectData()
        {
            // Old results are cleared first, so a segment that lacks a control point or a parent
            // spline ends up with no data.
            DataCategories.Clear();

            if (mSegmentSetup.ControlPointA == null || mSegmentSetup.ControlPointB == null)
                return;

            SplineSetup spline = mSegmentSetup.GetComponentInParent<SplineSetup>();

            if (spline == null)
                return;

            IEnumerable<BaseCustomData> elementsA = mSegmentSetup.ControlPointA.GetComponents<BaseCustomData>();
            foreach (var element in elementsA)
            {
                // Types found only on the first control point are skipped, and a type present only
                // on B is never seen.
                BaseCustomData elementB = mSegmentSetup.ControlPointB.GetComponent(element.GetType()) as BaseCustomData;
                if (elementB == null)
                    continue;

                DataCategory category = new DataCategory()
                { 
                    PointA = element,
                    PointB = elementB,
                    DataType = element.GetType(),
                };

                foreach (SegmentSetup.SubdivPosition subdivPos in mSegmentSetup.SubdivPositions)
                {
                    BaseCustomData.InterpolatedData interpolatedData = element.GetInterpolated(
                        subdivPos.T, 
                        element.GetValue(), 
                        elementB.GetValue(), 
                        spline, 
                        mSegmentSetup);
                    category.Values.Add(interpolatedData);
                }
                // The first control point must carry at most one component of each type, since Add
                // throws on a repeated key.
                DataCategories.Add(category.DataType, category);
            }

            foreach (var element in elementsA)
            {
                BaseCustomData elementB = mSegmentSetup.ControlPointB.GetComponent(element.GetType()) as BaseCustomData;
                if (elementB == null)
                    continue;

                // Notification comes after all categories are built and reaches both ends of every
                // matched pair.
                element.OnUpdateSubdivisions();
                elementB.OnUpdateSubdivisions();
            }
        }
    }
}
