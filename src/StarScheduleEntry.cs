using UnityEngine;

/// <summary>
/// A star prefab that may drop from the given level on, with a chance in percent (0-100).
/// </summary>
[System.Serializable]
public class StarScheduleEntry {
	public int levelThreshold;
	public float dropChancePct;
	public GameObject prefab;
}
