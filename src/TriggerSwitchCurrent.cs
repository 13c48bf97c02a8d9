using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A current: while a ball is inside, the current delegate carries it along slideDirection (in
/// the trigger's own space) at slideSpeed; leaving it is reported too, and with disableOnExit the
/// delegate lets go of the ball there.
/// </summary>
public class TriggerSwitchCurrent : MonoBehaviour {
	/// <summary>
	/// Every enabled current; OnEnable adds it and OnDisable removes it.
	/// </summary>
	public static List<TriggerSwitchCurrent> ActiveTriggers = new List<TriggerSwitchCurrent>();

	public Vector2 slideDirection = Vector2.right;
	public float slideSpeed = 2f;
	[Tooltip("Leaving the current brings back the default current")]
	public bool disableOnExit = true;

	private ICurrentFlowGameDelegate flowDelegate;

	public void setDelegate(ICurrentFlowGameDelegate newDel) {
		flowDelegate = newDel;
	}

	void OnEnable() {
		ActiveTriggers.AddUnique(this);
	}

	void OnDisable() {
		ActiveTriggers.Remove(this);
	}

	void OnTriggerEnter2D(Collider2D other) {
		ColorBall ball = findBall(other);
		if (ball != null && flowDelegate != null) {
			flowDelegate.ballEnteredCurrentFlow(ball, this);
		}
	}

	void OnTriggerExit2D(Collider2D other) {
		ColorBall ball = findBall(other);
		if (ball != null && flowDelegate != null) {
			flowDelegate.ballExitedCurrentFlow(ball, this);
		}
	}

	private ColorBall findBall(Collider2D other) {
		if (!enabled) {
			return null;
		}
		ColorBall ball = other.findActiveBall();
		// A current enabled after the last reset (an endless section) has no delegate yet: it
		// reports to the most recently set-up ocean controller.
		if (ball != null && flowDelegate == null) {
			flowDelegate = GameModeControllerSummer.instance;
		}
		return ball;
	}
}
