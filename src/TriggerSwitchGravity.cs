using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A gravity switch: a ball entering it is reported to the gravity delegate, which turns gravity
/// and the slide for the ball. Directions are in the trigger's own space; the delegate turns them
/// with the trigger's rotation. Each entry is counted in timesUsed after the delegate has been
/// told, and resetUses clears the count for a new run.
/// </summary>
public class TriggerSwitchGravity : MonoBehaviour {
	/// <summary>
	/// Every enabled switch; OnEnable adds it and OnDisable removes it.
	/// </summary>
	public static List<TriggerSwitchGravity> ActiveTriggers = new List<TriggerSwitchGravity>();

	public Vector2 gravityDirection = Vector2.down;
	public float gravityScale = 1f;
	public Vector2 slideDirection = Vector2.right;
	public float slideSpeed = 0f;

	[HideInInspector]
	public int timesUsed = 0;

	/// <summary>
	/// The gravity section that owns this switch, set by LevelItemGravity.
	/// </summary>
	[System.NonSerialized]
	public Tether.LevelItem itemParent = null;

	private IGravityGameDelegate gravityDelegate;

	public void setDelegate(IGravityGameDelegate newDel) {
		gravityDelegate = newDel;
	}

	public void resetUses() {
		timesUsed = 0;
	}

	void OnEnable() {
		ActiveTriggers.AddUnique(this);
	}

	void OnDisable() {
		ActiveTriggers.Remove(this);
	}

	void OnTriggerEnter2D(Collider2D other) {
		// LevelItemGravity switches a section's triggers off through enabled, and trigger messages
		// also reach a disabled behaviour, so enabled is checked here.
		if (!enabled) {
			return;
		}
		ColorBall ball = other.findActiveBall();
		if (ball == null) {
			return;
		}
		// A switch enabled after the last reset (an endless section) has no delegate yet: it
		// reports to the most recently set-up ocean controller.
		if (gravityDelegate == null) {
			gravityDelegate = GameModeControllerSummer.instance;
		}
		if (gravityDelegate != null) {
			gravityDelegate.ballEnteredGravity(ball, this);
		}
		timesUsed++;
	}
}
