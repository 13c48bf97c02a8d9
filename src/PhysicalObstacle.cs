using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A loose body on the pitch that the ball can push. A ball that runs into it hands on part of its
/// speed along the line between the two centres, as in a collision of two masses. Pushed into a
/// goal (TriggerScoreGoal) it scores once; resetAll puts every obstacle back where it started.
/// </summary>
public class PhysicalObstacle : MonoBehaviour {
	/// <summary>
	/// Every enabled obstacle; OnEnable adds it and OnDisable removes it.
	/// </summary>
	public static List<PhysicalObstacle> ActiveObstacles = new List<PhysicalObstacle>();

	public Rigidbody2D body;
	[Tooltip("0 = the two bodies move on together, 1 = a fully elastic knock")]
	public float bounciness = 0.5f;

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

	void OnCollisionEnter2D(Collision2D coll) {
		if (coll.gameObject != null) {
			pushBy(coll.gameObject.findBall());
		}
	}

	void OnTriggerEnter2D(Collider2D other) {
		pushBy(other.gameObject.findBall());
	}

	/// <summary>
	/// Exchanges speed along the contact normal: with masses m1 (ball) and m2 (obstacle) and
	/// bounciness e, the obstacle gains (1 + e) * m1 / (m1 + m2) of the ball's closing speed and
	/// the ball keeps (m1 - e * m2) / (m1 + m2) of it. Equal masses and e = 0.5 give 0.75 and 0.25.
	/// </summary>
	private void pushBy(ColorBall ball) {
		if (ball == null || body == null || ball.mRB == null) {
			return;
		}
		Vector2 ballVel = ball.mRB.velocity;
		Vector2 normal = (Vector2)(transform.position - ball.mTransform.position);
		if (normal.sqrMagnitude < 0.0001f) {
			normal = ballVel;
		}
		if (normal.sqrMagnitude < 0.0001f) {
			return;
		}
		normal.Normalize();

		// Only the part of each velocity along the normal takes part, and only when closing.
		float closing = Vector2.Dot(ballVel, normal) - Vector2.Dot(body.velocity, normal);
		if (closing <= 0f) {
			return;
		}
		float m1 = Mathf.Max(ball.mRB.mass, 0.0001f);
		float m2 = Mathf.Max(body.mass, 0.0001f);
		float e = Mathf.Clamp01(bounciness);
		body.velocity += normal * closing * (1f + e) * m1 / (m1 + m2);
		ball.mRB.velocity = ballVel - normal * closing * (1f + e) * m2 / (m1 + m2);
	}
}
