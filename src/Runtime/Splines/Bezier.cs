/*
 * Evaluates quadratic and cubic Bezier curves and their first derivatives in Bernstein form, for
 * vectors and, in the cubic case, for plain floats. The interpolation methods clamp t to [0,1], so
 * inputs outside that range give the end points.
 */
using UnityEngine;

namespace Runtime.Splines
{
    public static class Bezier
    {
        // Quadratic Hermite, Bezier
        public static Vector3 QuadraticInterpolation(Vector3 p0, Vector3 p1, Vector3 p2, float t)
        {
            t = Mathf.Clamp01(t);
            float oneMinusT = 1f - t;
            return
                oneMinusT * oneMinusT * p0 +
                2f * oneMinusT * t * p1 +
                t * t * p2;
        }

        public static Vector3 QuadraticFirstDerivative(Vector3 p0, Vector3 p1, Vector3 p2, float t)
        {
            // Unlike the other methods, this one does not clamp t, so values outside [0,1] extend
            // the linear derivative.
            return
                2f * (1f - t) * (p1 - p0) +
                2f * t * (p2 - p1);
        }


        // Cubic Hermite, Bezier
        public static Vector3 CubicInterpolation(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
        {
            t = Mathf.Clamp01(t);
            float oneMinusT = 1f - t;
            // At t = 0.5 the four weights are 1/8, 3/8, 3/8 and 1/8, so floats 0, 1, 1, 0 give
            // 0.75.
            return
                oneMinusT * oneMinusT * oneMinusT * p0 +
                3f * oneMinusT * oneMinusT * t * p1 +
                3f * oneMinusT * t * t * p2 +
                t * t * t * p3;
        }

        // Cubic Hermite, Bezier
        public static Vector3 CubicFirstDerivative(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
        {
            t = Mathf.Clamp01(t);
            float oneMinusT = 1f - t;
            // At t = 0 this is 3 * (p1 - p0), so the tangent at the start points toward the first
            // inner control point.
            return
                3f * oneMinusT * oneMinusT * (p1 - p0) +
                6f * oneMinusT * t * (p2 - p1) +
                3f * t * t * (p3 - p2);
        }

        public static float CubicInterpolation(float p0, float p1, float p2, float p3, float t)
        {
            t = Mathf.Clamp01(t);
            float oneMinusT = 1f - t;
            return
                oneMinusT * oneMinusT * oneMinusT * p0 +
                3f * oneMinusT * oneMinusT * t * p1 +
                3f * oneMinusT * t * t * p2 +
                t * t * t * p3;
        }

        public static float CubicFirstDerivative(float p0, float p1, float p2, float p3, float t)
        {
            t = Mathf.Clamp01(t);
            float oneMinusT = 1f - t;
            return
                3f * oneMinusT * oneMinusT * (p1 - p0) +
                6f * oneMinusT * t * (p2 - p1) +
                3f * t * t * (p3 - p2);
        }
    }
}
