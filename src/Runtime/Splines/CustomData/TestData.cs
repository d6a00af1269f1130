/*
 * Sample custom data holding one float per control point. Segments interpolate it linearly, and
 * both the point and each sample draw it as a cyan vertical line of that length.
 */
using System;
using UnityEngine;

namespace Runtime.Splines.CustomData
{
    public class TestData : BaseCustomData
    {
        [Serializable]
        public class InterpolatedTestData : InterpolatedData
        {
            public float InterpolatedValue = 0;

            public override void DrawGizmo(Vector3 position)
            {
                Gizmos.color = Color.cyan;
                Gizmos.DrawLine(position, position + Vector3.up * InterpolatedValue);
            }

            public override string GetInfoString()
            {
                return "Value: " + InterpolatedValue;
            }
        }

        public InterpolatedTestData TestDataValue = new InterpolatedTestData();

        public override InterpolatedData GetValue()
        {
            return TestDataValue;
        }

        public void OnDrawGizmos()
        {
            Gizmos.color = Color.cyan;
            Gizmos.DrawLine(transform.position, transform.position + Vector3.up * TestDataValue.InterpolatedValue);
        }

        public override InterpolatedData GetInterpolated(float t, InterpolatedData value1, InterpolatedData value2, SplineSetup ownerSpline, SegmentSetup ownerSegment)
        {
            InterpolatedTestData data1 = value1 as InterpolatedTestData;
            InterpolatedTestData data2 = value2 as InterpolatedTestData;
            // If either argument is of another data type, the result is null instead of a value.
            if (data1 == null || data2 == null)
                return null;

            InterpolatedTestData interpolated = new InterpolatedTestData()
            {
                InterpolatedValue = data1.InterpolatedValue + (data2.InterpolatedValue - data1.InterpolatedValue) * Mathf.Clamp01(t)
            };
            return interpolated;
        }
    }
}
