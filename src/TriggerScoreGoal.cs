using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A goal mouth: a ball entering it, or a PhysicalObstacle pushed into it, is reported to the goal
/// delegate. An obstacle scores once until PhysicalObstacle.resetAll.
/// </summary>
public class TriggerScoreGoal : MonoBehaviour {
	/// <summary>
	/// Every enabled goal; OnEnable adds it and OnDisable removes it.
	/// </summary>
	public static List<TriggerScoreGoal> ActiveTriggers = new List<TriggerScoreGoal>();

	private static IGoalGameDelegate sharedDelegate = null;

	[Tooltip("Scoring here counts for the player")]
	public bool goalPlayer = true;
	[Tooltip("Scoring here counts for the opponent")]
	public bool goalAI = false;

	private IGoalGameDelegate goalDelegate;

	public static void setAllDelegates(IGoalGameDelegate newDel) {
		sharedDelegate = newDel;
		for (int i = 0; i < ActiveTriggers.Count; ++i) {
			ActiveTriggers[i].goalDelegate = newDel;
		}
	}

	void OnEnable() {
		ActiveTriggers.AddUnique(this);
		if (goalDelegate == null) {
			goalDelegate = sharedDelegate;
		}
	}

	void OnDisable() {
		ActiveTriggers.Remove(this);
	}

	void OnTriggerEnter2D(Collider2D other) {
		if (!enabled || goalDelegate == null) {
			return;
		}
		ColorBall ball = other.gameObject.findBall();
		if (ball != null) {
			if (ball.gameObject.activeInHierarchy) {
				goalDelegate.ballEnteredGoal(ball, gameObject, goalPlayer, goalAI);
			}
			return;
		}

		PhysicalObstacle ob = other.GetComponentInParent<PhysicalObstacle>();
		if (ob != null && ob.markScored()) {
			goalDelegate.obstacleEnteredGoal(ob, gameObject);
		}
	}
}
