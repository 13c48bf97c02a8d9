using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A teleporter: a ball entering it is moved to the destination and keeps rolling, then the
/// teleport delegate hears of it. The ball ignores teleporters for a couple of physics steps after
/// a jump, so an exit placed on another teleporter does not send it straight back.
/// </summary>
public class TriggerTeleport : MonoBehaviour {
	/// <summary>
	/// Every enabled teleporter; OnEnable adds it and OnDisable removes it.
	/// </summary>
	public static List<TriggerTeleport> ActiveTriggers = new List<TriggerTeleport>();

	private static ITeleportGameDelegate sharedDelegate = null;

	[Tooltip("Where the ball comes out")]
	public Transform destination;
	[Tooltip("Turn the ball to leave along the destination's up direction (the speed is kept)")]
	public bool exitAlongDestinationUp = false;
	[Tooltip("Bend the exit direction by the ball's teleport noise angle")]
	public bool addExitNoise = false;

	private ITeleportGameDelegate teleportDelegate;

	public static void setAllDelegates(ITeleportGameDelegate newDel) {
		sharedDelegate = newDel;
		for (int i = 0; i < ActiveTriggers.Count; ++i) {
			ActiveTriggers[i].teleportDelegate = newDel;
		}
	}

	void OnEnable() {
		ActiveTriggers.AddUnique(this);
		if (teleportDelegate == null) {
			teleportDelegate = sharedDelegate;
		}
	}

	void OnDisable() {
		ActiveTriggers.Remove(this);
	}

	void OnTriggerEnter2D(Collider2D other) {
		if (!enabled || destination == null) {
			return;
		}
		ColorBall ball = other.findActiveBall();
		if (ball == null || !ball.canEnterTeleporter()) {
			return;
		}

		// The ball keeps its own depth.
		Vector3 exitPos = destination.position;
		exitPos.z = ball.mTransform.position.z;
		if (exitAlongDestinationUp) {
			ball.teleportAndContinue(exitPos, destination.up);
		} else if (addExitNoise) {
			ball.teleportAndContinue(exitPos);
		} else {
			ball.teleportAndContinue(exitPos, null);
		}

		if (teleportDelegate != null) {
			teleportDelegate.ballEnteredTeleport(ball, gameObject);
		}
	}
}
