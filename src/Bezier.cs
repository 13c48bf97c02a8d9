/*
 * Evaluates quadratic and cubic Bézier curves and their first derivatives from control points and
 * a parameter t.
 */
using UnityEngine;

public static class Bezier
{
		// Quadratic
    public static Vector3 GetPoint (Vector3 p0, Vector3 p1, Vector3 p2, float t)
    {
        // Outside 0–1, t is held at the end points. At t 0.5 the point is 0.25 p0 + 0.5 p1 + 0.25
        // p2.
        t = Mathf.Clamp01(t);
        float oneMinusT = 1f - t;
        return
            oneMinusT * oneMinusT * p0 +
            2f * oneMinusT * t * p1 +
            t * t * p2;
    }

    public static Vector3 GetFirstDerivative (Vector3 p0, Vector3 p1, Vector3 p2, float t)
    {
        // Tangent of the quadratic curve; its direction gives the curve's heading at t.
        return
            2f * (1f - t) * (p1 - p0) +
            2f * t * (p2 - p1);
    }

		// Cubic
    public static Vector3 GetPoint (Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
    {
        t = Mathf.Clamp01(t);
        float oneMinusT = 1f - t;
        // The Bernstein weights (1-t)^3, 3(1-t)^2 t, 3(1-t) t^2 and t^3 sum to 1, so the curve
        // starts at p0 and ends at p3.
        return
            oneMinusT * oneMinusT * oneMinusT * p0 +
            3f * oneMinusT * oneMinusT * t * p1 +
            3f * oneMinusT * t * t * p2 +
            t * t * t * p3;
    }

    public static Vector3 GetFirstDerivative (Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
    {
        t = Mathf.Clamp01(t);
        float oneMinusT = 1f - t;
        // At t 0 this is 3(p1 - p0), so p1 sets the starting tangent.
        return
            3f * oneMinusT * oneMinusT * (p1 - p0) +
            6f * oneMinusT * t * (p2 - p1) +
            3f * t * t * (p3 - p2);
    }
}
