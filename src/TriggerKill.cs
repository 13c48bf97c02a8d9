using UnityEngine;

/// <summary>
/// A kill edge, such as the camera's bottom boundary or its kill boundaries: a ball touching it
/// is killed.
/// </summary>
public class TriggerKill : MonoBehaviour {
	void OnTriggerEnter2D(Collider2D other) {
		ColorBall ball = other.GetComponent<ColorBall>();
		if (enabled && ball != null && GameController.activeGameController != null) {
			GameController.activeGameController.hitKill(ball, gameObject);
		}
	}
}
