using UnityEngine;

/// <summary>
/// A path of Bezier curves set by control points in this object's space. Four or more points are
/// read as joined cubic curves (p0, c, c, p1, c, c, p2 ...); three points make one quadratic curve
/// and two a straight line. t runs from 0 to 1 over the whole path; values outside that range
/// wrap around, so a looping animation can keep counting past 1.
/// </summary>
public class BezierSpline : MonoBehaviour {
	[Tooltip("Control points in this object's space")]
	public Vector3[] points = new Vector3[] {
		new Vector3(0f, 0f, 0f), new Vector3(1f, 0f, 0f), new Vector3(2f, 0f, 0f), new Vector3(3f, 0f, 0f)
	};
	[Tooltip("Samples per curve for the length table behind uniform motion")]
	public int samplesPerCurve = 16;

	// Cumulative length at evenly spaced raw t values, built when first needed.
	private float[] lengthTable;
	private int lengthTablePoints = -1;

	/// <summary>
	/// The world position at t, with t spread evenly over the curves (not by distance).
	/// </summary>
	public Vector3 GetPoint(float t) {
		return transform.TransformPoint(getLocalPoint(wrap(t)));
	}

	/// <summary>
	/// The position at t. With uniform, t is a share of the path's length, so equal steps in t
	/// are equal distances. With localSpace the point stays in this object's space, otherwise it
	/// is in world space.
	/// </summary>
	public Vector3 GetPoint(float t, bool uniform, bool localSpace) {
		t = wrap(t);
		if (uniform) {
			t = uniformToRaw(t);
		}
		Vector3 p = getLocalPoint(t);
		return localSpace ? p : transform.TransformPoint(p);
	}

	/// <summary>
	/// The path's length in this object's space, measured along the sampled curves.
	/// </summary>
	public float getLength() {
		buildLengthTable();
		return lengthTable[lengthTable.Length - 1];
	}

	private static float wrap(float t) {
		// 1 itself is the path's end; anything beyond wraps, so 1.25 reads as 0.25.
		if (t < 0f || t > 1f) {
			t = t - Mathf.Floor(t);
		}
		return t;
	}

	private int curveCount() {
		if (points == null || points.Length < 4) {
			return 1;
		}
		return (points.Length - 1) / 3;
	}

	private Vector3 getLocalPoint(float t) {
		if (points == null || points.Length == 0) {
			return Vector3.zero;
		}
		switch (points.Length) {
			case 1:
				return points[0];
			case 2:
				return Vector3.Lerp(points[0], points[1], t);
			case 3:
				return Bezier.GetPoint(points[0], points[1], points[2], t);
		}
		// The curve index comes from t; the last curve also takes t = 1.
		int count = curveCount();
		float scaled = t * count;
		int index = Mathf.Min(Mathf.FloorToInt(scaled), count - 1);
		float u = scaled - index;
		int i = index * 3;
		return Bezier.GetPoint(points[i], points[i + 1], points[i + 2], points[i + 3], u);
	}

	private void buildLengthTable() {
		int pointCount = (points == null) ? 0 : points.Length;
		if (lengthTable != null && lengthTablePoints == pointCount) {
			return;
		}
		lengthTablePoints = pointCount;
		int steps = Mathf.Max(1, samplesPerCurve) * curveCount();
		lengthTable = new float[steps + 1];
		Vector3 last = getLocalPoint(0f);
		lengthTable[0] = 0f;
		for (int s = 1; s <= steps; ++s) {
			Vector3 p = getLocalPoint((float)s / steps);
			lengthTable[s] = lengthTable[s - 1] + (p - last).magnitude;
			last = p;
		}
	}

	/// <summary>
	/// Turns a share of the length into the raw t that reaches it, by searching the length table
	/// and interpolating within the sample step found.
	/// </summary>
	private float uniformToRaw(float t) {
		buildLengthTable();
		int steps = lengthTable.Length - 1;
		float total = lengthTable[steps];
		if (total <= 0f) {
			return t;
		}
		float target = t * total;
		int lo = 0;
		int hi = steps;
		while (hi - lo > 1) {
			int mid = (lo + hi) / 2;
			if (lengthTable[mid] < target) {
				lo = mid;
			} else {
				hi = mid;
			}
		}
		float segment = lengthTable[hi] - lengthTable[lo];
		float frac = (segment > 0f) ? (target - lengthTable[lo]) / segment : 0f;
		return (lo + frac) / steps;
	}
}
