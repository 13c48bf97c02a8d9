using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Extension methods used across the game (global, so files without "using Tether;" see them).
/// </summary>
public static class ExtensionMethods {
	public static void Activate(this GameObject go) {
		go.SetActive(true);
	}

	public static void Deactivate(this GameObject go) {
		go.SetActive(false);
	}

	/// <summary>
	/// Sets the alpha of the object's graphics and sprites (see Tools.setAlpha).
	/// </summary>
	public static void setAlpha(this GameObject go, float alpha) {
		Tools.setAlpha(go, alpha);
	}

	/// <summary>
	/// v reflected about the normal, then turned by a random angle of up to noisePct of a half
	/// turn either way (0.025 gives up to 4.5 degrees). Never turned back into the surface.
	/// </summary>
	public static Vector2 ReflectWithNoise(this Vector2 v, Vector2 normal, float noisePct) {
		Vector2 reflected = v.ReflectSafe(normal);
		float angle = UnityEngine.Random.Range(-1f, 1f) * noisePct * 180f * Constants.Deg2Rad;
		float cos = Mathf.Cos(angle);
		float sin = Mathf.Sin(angle);
		Vector2 turned = new Vector2(reflected.x * cos - reflected.y * sin, reflected.x * sin + reflected.y * cos);

		Vector2 n = normal.normalized;
		if (Vector2.Dot(reflected, n) >= 0f && Vector2.Dot(turned, n) < 0f) {
			return reflected;
		}
		return turned;
	}

	/// <summary>
	/// v reflected about the normal when it moves into the surface. A zero normal, or a v already
	/// moving away from the surface, gives v unchanged.
	/// </summary>
	public static Vector2 ReflectSafe(this Vector2 v, Vector2 normal) {
		float len = normal.magnitude;
		if (len < 1e-6f) {
			return v;
		}
		Vector2 n = normal / len;
		float dot = Vector2.Dot(v, n);
		if (dot >= 0f) {
			return v;
		}
		return v - 2f * dot * n;
	}

	/// <summary>
	/// A value that is a while on (x seconds) and b while off (y seconds), for t in [0, x+y).
	/// Each phase blends into the next over its last z seconds (at most the phase length).
	/// </summary>
	public static float BlendABC(this Vector3 onOffBlend, float a, float b, float t) {
		float on = Mathf.Max(0f, onOffBlend.x);
		float off = Mathf.Max(0f, onOffBlend.y);
		float blend = Mathf.Max(0f, onOffBlend.z);

		if (t < on) {
			float blendOn = Mathf.Min(blend, on);
			float start = on - blendOn;
			if (blendOn > 0f && t > start) {
				return Mathf.Lerp(a, b, (t - start) / blendOn);
			}
			return a;
		}

		float tOff = t - on;
		float blendOff = Mathf.Min(blend, off);
		float startOff = off - blendOff;
		if (blendOff > 0f && tOff > startOff) {
			return Mathf.Lerp(b, a, (tOff - startOff) / blendOff);
		}
		return b;
	}

	/// <summary>Adds item to the list unless it is there already (the trigger registries).</summary>
	public static void AddUnique<T>(this List<T> list, T item) {
		if (!list.Contains(item)) {
			list.Add(item);
		}
	}

	/// <summary>
	/// The ball on obj or, failing that, the first one GetComponentInParent finds (obj and its
	/// parents active in the hierarchy); null when there is none.
	/// </summary>
	public static ColorBall findBall(this GameObject obj) {
		ColorBall ball = obj.GetComponent<ColorBall>();
		if (ball == null) {
			ball = obj.GetComponentInParent<ColorBall>();
		}
		return ball;
	}

	/// <summary>
	/// The ball that other belongs to (see findBall), or null when there is none or it is not
	/// active in the hierarchy.
	/// </summary>
	public static ColorBall findActiveBall(this Collider2D other) {
		ColorBall ball = other.gameObject.findBall();
		if (ball == null || !ball.gameObject.activeInHierarchy) {
			return null;
		}
		return ball;
	}

	public static void ForEach<T>(this T[] array, Action<T> action) {
		if (array == null) {
			return;
		}
		for (int i = 0; i < array.Length; i++) {
			action(array[i]);
		}
	}
}
