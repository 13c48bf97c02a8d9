using UnityEngine;

/// <summary>
/// Steers a forced ColorBall.moveTo: it may move the target once the ball is near, and hears when
/// the move ends.
/// </summary>
public interface IBallMoveDelegate {
	/// <summary>
	/// Returns true once a safe target is settled; targetPos may be changed.
	/// </summary>
	bool updateSafeDistance(ColorBall ball, ref Vector3 targetPos);
	void moveComplete(ColorBall ball);
}
