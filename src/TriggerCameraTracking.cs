using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A camera zone: a ball entering it is reported to the tracking delegate, which turns the
/// camera's tracking direction to getDirection; leaving it is reported too.
/// </summary>
public class TriggerCameraTracking : MonoBehaviour {
	/// <summary>
	/// Every enabled zone; OnEnable adds it and OnDisable removes it.
	/// </summary>
	public static List<TriggerCameraTracking> ActiveTriggers = new List<TriggerCameraTracking>();

	[Tooltip("Tracking direction in the trigger's own space")]
	public Vector2 direction = Vector2.up;

	private ICameraTrackingGameDelegate trackingDelegate;

	public void setDelegate(ICameraTrackingGameDelegate newDel) {
		trackingDelegate = newDel;
	}

	/// <summary>
	/// The tracking direction in world space, turned by the trigger's rotation and of unit length.
	/// For example, direction up on a trigger turned -90 degrees gives right.
	/// </summary>
	public Vector2 getDirection() {
		Vector3 dir = transform.TransformDirection(new Vector3(direction.x, direction.y, 0f));
		Vector2 dir2 = new Vector2(dir.x, dir.y);
		if (dir2.sqrMagnitude < 0.000001f) {
			return Vector2.up;
		}
		return dir2.normalized;
	}

	void OnEnable() {
		ActiveTriggers.AddUnique(this);
	}

	void OnDisable() {
		ActiveTriggers.Remove(this);
	}

	void OnTriggerEnter2D(Collider2D other) {
		ColorBall ball = findBall(other);
		if (ball != null && trackingDelegate != null) {
			trackingDelegate.ballEnteredCameraTracking(ball, this);
		}
	}

	void OnTriggerExit2D(Collider2D other) {
		ColorBall ball = findBall(other);
		if (ball != null && trackingDelegate != null) {
			trackingDelegate.ballExitedCameraTracking(ball, this);
		}
	}

	private ColorBall findBall(Collider2D other) {
		if (!enabled) {
			return null;
		}
		ColorBall ball = other.findActiveBall();
		// A zone enabled after the last reset (an endless section) has no delegate yet: it
		// reports to the most recently set-up ocean controller.
		if (ball != null && trackingDelegate == null) {
			trackingDelegate = GameModeControllerSummer.instance;
		}
		return ball;
	}
}
