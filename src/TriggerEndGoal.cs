using UnityEngine;

/// <summary>
/// The finish trigger on a level's end item: a ball entering it completes the level, and the
/// summary shows after summaryDelayTime seconds.
/// </summary>
public class TriggerEndGoal : MonoBehaviour {
	public float summaryDelayTime = 1.3f;

	void OnTriggerEnter2D(Collider2D other) {
		ColorBall ball = other.GetComponent<ColorBall>();
		if (enabled && ball != null && ball.gameObject.activeSelf && GameController.activeGameController != null) {
			GameController.activeGameController.levelComplete(summaryDelayTime, this);
		}
	}
}
