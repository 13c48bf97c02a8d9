using UnityEngine;

/// <summary>
/// Chooses endless items by a mode's own rules. The base chooses nothing, so the layout model
/// picks random obstacles.
/// </summary>
public class LevelCompositionDelegate {
	public virtual void init(bool flag) {
	}

	/// <summary>
	/// The prefab to spawn next in endless play, or null to let the layout model pick one.
	/// </summary>
	public virtual GameObject getEndlessCompositionItem(int spawnedStars, int modeHighScore) {
		return null;
	}

	public virtual void resetToStart() {
	}
}
