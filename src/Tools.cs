using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Small helpers for visuals and for reading values out of string-keyed data.
/// </summary>
public static class Tools {
	/// <summary>
	/// Sets how visible the object is: UI through a CanvasGroup on the object (added when
	/// missing), sprites in it and its children through their colour alpha.
	/// </summary>
	public static void setAlpha(GameObject go, float alpha) {
		if (go == null) {
			return;
		}
		CanvasGroup group = go.GetComponent<CanvasGroup>();
		if (group == null && go.GetComponentInChildren<Graphic>(true) != null) {
			group = go.AddComponent<CanvasGroup>();
		}
		if (group != null) {
			group.alpha = alpha;
		}
		foreach (SpriteRenderer sr in go.GetComponentsInChildren<SpriteRenderer>(true)) {
			Color c = sr.color;
			c.a = alpha;
			sr.color = c;
		}
	}

	/// <summary>
	/// The alpha setAlpha last gave the object (1 when it was never faded).
	/// </summary>
	public static float getAlpha(GameObject go) {
		if (go == null) {
			return 0f;
		}
		CanvasGroup group = go.GetComponent<CanvasGroup>();
		if (group != null) {
			return group.alpha;
		}
		SpriteRenderer sr = go.GetComponentInChildren<SpriteRenderer>(true);
		if (sr != null) {
			return sr.color.a;
		}
		return 1f;
	}

	/// <summary>
	/// Hides what the object shows by deactivating its children. The object itself stays active,
	/// so it can still run the coroutines of a later show.
	/// </summary>
	public static void Hide(GameObject go) {
		if (go == null) {
			return;
		}
		Transform t = go.transform;
		for (int i = 0; i < t.childCount; i++) {
			t.GetChild(i).gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Sets the sprite of the target's SpriteRenderer (or UI Image).
	/// </summary>
	public static void setSprite(Component target, Sprite s) {
		if (target == null) {
			return;
		}
		SpriteRenderer sr = target.GetComponent<SpriteRenderer>();
		if (sr != null) {
			sr.sprite = s;
			return;
		}
		Image img = target.GetComponent<Image>();
		if (img != null) {
			img.sprite = s;
		}
	}

	/// <summary>
	/// The JSON file at path read as a T: null when there is no such file, or when it cannot be
	/// read (the exception is logged).
	/// </summary>
	public static T readJsonFile<T>(string path) where T : class {
		if (!File.Exists(path)) {
			return null;
		}
		try {
			return JsonConvert.DeserializeObject<T>(File.ReadAllText(path));
		} catch (Exception ex) {
			Debug.LogException(ex);
			return null;
		}
	}

	/// <summary>
	/// data[key], or def when the data or the key is missing.
	/// </summary>
	public static int getInt(string key, IDictionary<string, int> data, int def) {
		int value;
		if (data != null && key != null && data.TryGetValue(key, out value)) {
			return value;
		}
		return def;
	}

	/// <summary>
	/// data[key] read as a bool (true/false, or a number where non-zero is true); def when missing
	/// or unreadable.
	/// </summary>
	public static bool getBool<T>(string key, IDictionary<string, T> data, bool def) {
		object raw = lookup(key, data);
		if (raw == null) {
			return def;
		}
		if (raw is bool) {
			return (bool)raw;
		}
		string text = Convert.ToString(raw, CultureInfo.InvariantCulture).Trim();
		bool flag;
		if (bool.TryParse(text, out flag)) {
			return flag;
		}
		double number;
		if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number)) {
			return number != 0;
		}
		return def;
	}

	/// <summary>
	/// data[key] read as a float; def when missing or unreadable.
	/// </summary>
	public static float getFloat<T>(string key, IDictionary<string, T> data, float def) {
		object raw = lookup(key, data);
		if (raw == null) {
			return def;
		}
		double number;
		string text = Convert.ToString(raw, CultureInfo.InvariantCulture).Trim();
		if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number)) {
			return (float)number;
		}
		return def;
	}

	static object lookup<T>(string key, IDictionary<string, T> data) {
		T value;
		if (data != null && key != null && data.TryGetValue(key, out value)) {
			return value;
		}
		return null;
	}
}
