using UnityEngine;

/// <summary>
/// Marks a collider as part of a level item; a sliding ball bounces off it unless the item
/// forces the ball's colour.
/// </summary>
public class LevelItemCollider : MonoBehaviour {
	public Tether.LevelItem parent;

	void Awake() {
		if (parent == null) {
			parent = GetComponentInParent<Tether.LevelItem>();
		}
	}
}
