using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// Reads level layout files. A layout is a JSON object whose "obstacles" member is a list of
/// entries. Each entry names a catalog prefab ("name") and may set any ObstacleEntry field;
/// vectors are [x, y, z], forceColor is a preset name such as "Blue", customParams an object of
/// plain values. Entries are spawned in order.
/// Example: {"obstacles": [{"name": "Start"}, {"name": "CircleObstacle", "speed": 0.5}, {"name": "End"}]}
/// </summary>
public class LevelLayoutLoader {
	private static LevelLayoutLoader _instance;
	public static LevelLayoutLoader Instance {
		get {
			if (_instance == null) {
				_instance = new LevelLayoutLoader();
			}
			return _instance;
		}
	}

	/// <summary>
	/// One item of a layout; fields left null keep the prefab's values.
	/// </summary>
	public class ObstacleEntry {
		public string name;
		public float? size;
		public float? speed;
		/// <summary>
		/// Tier: 0 Easy, 1 Medium, 2 Hard.
		/// </summary>
		public int? difficulty;
		public float? customDiff;
		public Vector3? pos;
		public Vector3? rot;
		public Vector3? scale;
		public ColorModel.Preset? forceColor;
		public bool? transparencyInclude;
		public int? transparencyMode;
		public float? transparencyStep;
		public Vector3? transparencyBlend;
		public bool? forcePowerup;
		public Vector4? powerupArray;
		/// <summary>
		/// Values are bool, long, double or string as written in the file.
		/// </summary>
		public Dictionary<string, object> customParams;
	}

	/// <summary>
	/// The entries of a layout, in file order; empty (with an error logged) when the file is
	/// missing or not a layout. Entries without a name are skipped.
	/// </summary>
	public List<ObstacleEntry> loadObstacles(TextAsset layout) {
		List<ObstacleEntry> entries = new List<ObstacleEntry>();
		if (layout == null || string.IsNullOrEmpty(layout.text)) {
			Debug.LogError("Level layout is missing or empty");
			return entries;
		}

		JArray list;
		try {
			list = (JToken.Parse(layout.text) as JObject)?["obstacles"] as JArray;
		} catch (JsonException e) {
			Debug.LogErrorFormat("Level layout {0} is not valid JSON: {1}", layout.name, e.Message);
			return entries;
		}
		if (list == null) {
			Debug.LogErrorFormat("Level layout {0} has no obstacle list", layout.name);
			return entries;
		}

		foreach (JToken token in list) {
			JObject item = token as JObject;
			string name = item != null ? (string)item["name"] : null;
			if (string.IsNullOrEmpty(name)) {
				Debug.LogWarningFormat("Level layout {0}: skipping an entry without a name", layout.name);
				continue;
			}
			try {
				entries.Add(readEntry(item, name));
			} catch (Exception e) when (e is ArgumentException || e is FormatException) {
				Debug.LogErrorFormat("Level layout {0}: skipping entry {1}: {2}", layout.name, name, e.Message);
			}
		}
		return entries;
	}

	/// <summary>
	/// Throws ArgumentException or FormatException when a field has the wrong kind of value.
	/// </summary>
	private static ObstacleEntry readEntry(JObject item, string name) {
		ObstacleEntry entry = new ObstacleEntry();
		entry.name = name;
		entry.size = (float?)item["size"];
		entry.speed = (float?)item["speed"];
		entry.difficulty = (int?)item["difficulty"];
		entry.customDiff = (float?)item["customDiff"];
		entry.pos = readVector3(item["pos"]);
		entry.rot = readVector3(item["rot"]);
		entry.scale = readVector3(item["scale"]);
		entry.forceColor = readPreset(item["forceColor"]);
		entry.transparencyInclude = (bool?)item["transparencyInclude"];
		entry.transparencyMode = (int?)item["transparencyMode"];
		entry.transparencyStep = (float?)item["transparencyStep"];
		entry.transparencyBlend = readVector3(item["transparencyBlend"]);
		entry.forcePowerup = (bool?)item["forcePowerup"];
		entry.powerupArray = readVector(item["powerupArray"]);
		JObject custom = item["customParams"] as JObject;
		if (custom != null) {
			entry.customParams = new Dictionary<string, object>();
			foreach (JProperty prop in custom.Properties()) {
				entry.customParams[prop.Name] = prop.Value is JValue ? ((JValue)prop.Value).Value : prop.Value.ToString();
			}
		}
		return entry;
	}

	private static Vector3? readVector3(JToken token) {
		Vector4? v = readVector(token);
		if (!v.HasValue) {
			return null;
		}
		return new Vector3(v.Value.x, v.Value.y, v.Value.z);
	}

	/// <summary>
	/// [x, y, z, w]; missing parts are 0.
	/// </summary>
	private static Vector4? readVector(JToken token) {
		JArray arr = token as JArray;
		if (arr == null) {
			return null;
		}
		float[] parts = new float[4];
		for (int i = 0; i < arr.Count && i < 4; i++) {
			parts[i] = (float)arr[i];
		}
		return new Vector4(parts[0], parts[1], parts[2], parts[3]);
	}

	private static ColorModel.Preset? readPreset(JToken token) {
		if (token == null || token.Type == JTokenType.Null) {
			return null;
		}
		ColorModel.Preset preset;
		if (Enum.TryParse((string)token, true, out preset)) {
			return preset;
		}
		Debug.LogWarningFormat("Unknown colour {0} in level layout", token);
		return null;
	}
}
