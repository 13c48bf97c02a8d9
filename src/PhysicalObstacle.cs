using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A loose body on the pitch that the ball can push (the physics exchanges their speeds). Pushed
/// into a goal (TriggerScoreGoal) it scores once; resetAll puts every obstacle back where it started.
/// </summary>
public class PhysicalObstacle : MonoBehaviour {
	/// <summary>
	/// Every enabled obstacle; OnEnable adds it and OnDisable removes it.
	/// </summary>
	public static List<PhysicalObstacle> ActiveObstacles = new List<PhysicalObstacle>();

	public Rigidbody2D body;

	private Vector3 startLocalPos;
	private Quaternion startLocalRot;
	private bool scored = false;

	/// <summary>
	/// Puts every obstacle back at its start, at rest and able to score again.
	/// </summary>
	public static void resetAll() {
		for (int i = 0; i < ActiveObstacles.Count; ++i) {
			ActiveObstacles[i].resetToStart();
		}
	}

	void Awake() {
		if (body == null) {
			body = GetComponent<Rigidbody2D>();
		}
		// The pose is kept relative to the parent, so a level item moved by the layout takes its
		// obstacles along.
		startLocalPos = transform.localPosition;
		startLocalRot = transform.localRotation;
	}

	void OnEnable() {
		ActiveObstacles.AddUnique(this);
	}

	void OnDisable() {
		ActiveObstacles.Remove(this);
	}

	private void resetToStart() {
		scored = false;
		transform.localPosition = startLocalPos;
		transform.localRotation = startLocalRot;
		if (body != null) {
			body.velocity = Vector2.zero;
			body.angularVelocity = 0f;
			body.position = transform.position;
			body.rotation = transform.eulerAngles.z;
		}
	}

	/// <summary>
	/// Called by a goal: true the first time since the last reset, false after that.
	/// </summary>
	public bool markScored() {
		if (scored) {
			return false;
		}
		scored = true;
		return true;
	}
}
