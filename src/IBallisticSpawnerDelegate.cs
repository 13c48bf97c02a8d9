using UnityEngine;

/// <summary>
/// Hears of each item a BallisticSpawner fires.
/// </summary>
public interface IBallisticSpawnerDelegate {
	void itemSpawned(BallisticSpawner spawner, GameObject item);
}
