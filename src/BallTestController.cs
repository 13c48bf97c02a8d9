using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Ball tester of the editor test scene: it watches the ball the test controller hands it, keeps
/// the points where the player tapped and the highest point reached, and can print them.
/// </summary>
public class BallTestController : MonoBehaviour {
	[Tooltip("Taps kept for display; older ones are dropped")]
	public int maxTapPoints = 32;
	[Tooltip("Print each tap to the log")]
	public bool logTaps = false;

	private ColorBall ball;
	private List<Vector3> tapPoints = new List<Vector3>();
	private int tapCount;
	private float highestPoint;

	/// <summary>
	/// Starts watching a new ball and clears what was kept for the last one.
	/// </summary>
	public void setBall(ColorBall newBall) {
		ball = newBall;
		tapPoints.Clear();
		tapCount = 0;
		highestPoint = (ball != null) ? ball.getPosition().y : 0f;
	}

	/// <summary>
	/// Records a tap the mode accepted for the ball.
	/// </summary>
	public void tapBall(ColorBall tappedBall) {
		if (tappedBall == null) {
			return;
		}
		if (tappedBall != ball) {
			setBall(tappedBall);
		}
		tapCount++;
		Vector3 pos = tappedBall.getPosition();
		tapPoints.Add(pos);
		while (tapPoints.Count > Mathf.Max(1, maxTapPoints)) {
			tapPoints.RemoveAt(0);
		}
		if (logTaps) {
			Debug.LogFormat("Ball test: tap {0} at {1} velocity {2} state {3}", tapCount, pos, tappedBall.getVelocity(), tappedBall.getState());
		}
	}

	void Update() {
		if (ball != null && ball.gameObject.activeInHierarchy) {
			highestPoint = Mathf.Max(highestPoint, ball.getPosition().y);
		}
	}

	void OnDrawGizmos() {
		Gizmos.color = Color.yellow;
		for (int i = 0; i < tapPoints.Count; ++i) {
			Gizmos.DrawWireSphere(tapPoints[i], 0.2f);
		}
		if (ball != null) {
			Gizmos.color = Color.cyan;
			Vector3 pos = ball.getPosition();
			Gizmos.DrawLine(new Vector3(pos.x - 1f, highestPoint, pos.z), new Vector3(pos.x + 1f, highestPoint, pos.z));
		}
	}
}
