using UnityEngine;

/// <summary>
/// Ball tester of the editor test scene: it watches the ball the test controller hands it and
/// counts the taps on it, printing each one if asked.
/// </summary>
public class BallTestController : MonoBehaviour {
	[Tooltip("Print each tap to the log")]
	public bool logTaps = false;

	private ColorBall ball;
	private int tapCount;

	/// <summary>
	/// Starts watching a new ball and restarts the tap count.
	/// </summary>
	public void setBall(ColorBall newBall) {
		ball = newBall;
		tapCount = 0;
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
		if (logTaps) {
			Debug.LogFormat("Ball test: tap {0} at {1} velocity {2} state {3}", tapCount, tappedBall.getPosition(), tappedBall.getVelocity(), tappedBall.getState());
		}
	}
}
