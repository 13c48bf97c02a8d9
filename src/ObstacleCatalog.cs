using UnityEngine;

/// <summary>
/// The prefabs a level can be built from. Layout files and the layout model ask for prefabs by
/// name; the start, end, star, high-score line and switchers also have their own slots.
/// </summary>
public class ObstacleCatalog : MonoBehaviour {
	[Header("Named prefabs")]
	public CatalogEntry[] obstacles;
	public CatalogEntry[] collectibles;
	/// <summary>
	/// Gaps between endless items, named as LevelLayoutModel asks for them ("gap-small", "gap",
	/// "gap-big" by default).
	/// </summary>
	public CatalogEntry[] gaps;

	[Header("Special items")]
	public GameObject startPrefab;
	public GameObject endPrefab;
	public GameObject collectStarPrefab;
	public GameObject highScorePrefab;
	public GameObject switch4Prefab;
	public GameObject switch3Prefab;
	public GameObject switchBluePrefab;
	public GameObject switchGoldPrefab;
	public GameObject switchPurplePrefab;
	public GameObject switchPinkPrefab;

	public int countGaps() {
		return gaps != null ? gaps.Length : 0;
	}

	public int countCollectibles() {
		return collectibles != null ? collectibles.Length : 0;
	}

	public int countObstacles() {
		return obstacles != null ? obstacles.Length : 0;
	}

	/// <summary>
	/// The prefab whose entry name, or whose own name, is the given name: obstacles, collectibles
	/// and gaps first, then the special slots. Null when nothing matches.
	/// </summary>
	public GameObject findPrefab(string name) {
		if (string.IsNullOrEmpty(name)) {
			return null;
		}
		GameObject found = findIn(obstacles, name);
		if (found == null) {
			found = findIn(collectibles, name);
		}
		if (found == null) {
			found = findIn(gaps, name);
		}
		if (found == null) {
			GameObject[] specials = { startPrefab, endPrefab, collectStarPrefab, highScorePrefab, switch4Prefab, switch3Prefab,
				switchBluePrefab, switchGoldPrefab, switchPurplePrefab, switchPinkPrefab };
			foreach (GameObject prefab in specials) {
				if (prefab != null && prefab.name == name) {
					return prefab;
				}
			}
		}
		return found;
	}

	private static GameObject findIn(CatalogEntry[] entries, string name) {
		if (entries == null) {
			return null;
		}
		foreach (CatalogEntry entry in entries) {
			if (entry != null && entry.prefab != null && (entry.name == name || entry.prefab.name == name)) {
				return entry.prefab;
			}
		}
		return null;
	}

	public GameObject findPrefabStart() { return startPrefab; }
	public GameObject findPrefabEnd() { return endPrefab; }
	public GameObject findPrefabCollectStar() { return collectStarPrefab; }
	public GameObject findPrefabHighScore() { return highScorePrefab; }
	public GameObject findPrefabSwitch4() { return switch4Prefab; }
	public GameObject findPrefabSwitch3() { return switch3Prefab; }
	public GameObject findPrefabSwitchBlue() { return switchBluePrefab; }
	public GameObject findPrefabSwitchGold() { return switchGoldPrefab; }
	public GameObject findPrefabSwitchPurple() { return switchPurplePrefab; }
	public GameObject findPrefabSwitchPink() { return switchPinkPrefab; }
}
