using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A boost pad: a ball entering it is reported to the boost delegate, which speeds the ball up. A
/// single-use pad stays spent until resetAll.
/// </summary>
public class TriggerBoostPower : MonoBehaviour {
	/// <summary>
	/// Every enabled pad; OnEnable adds it and OnDisable removes it.
	/// </summary>
	public static List<TriggerBoostPower> ActiveTriggers = new List<TriggerBoostPower>();

	/// <summary>
	/// The delegate given to setAllDelegates, also handed to pads enabled later (spawned items).
	/// </summary>
	private static IBoostGameDelegate sharedDelegate = null;

	[Tooltip("A single-use pad boosts once, then waits for resetAll")]
	public bool singleUse = false;
	[Tooltip("Optional visual shown while the pad can still boost")]
	public GameObject activeVisual;

	private IBoostGameDelegate boostDelegate;
	private bool used = false;

	public static void setAllDelegates(IBoostGameDelegate newDel) {
		sharedDelegate = newDel;
		for (int i = 0; i < ActiveTriggers.Count; ++i) {
			ActiveTriggers[i].setDelegate(newDel);
		}
	}

	/// <summary>
	/// Makes every pad ready again, for a new run.
	/// </summary>
	public static void resetAll() {
		for (int i = 0; i < ActiveTriggers.Count; ++i) {
			ActiveTriggers[i].resetUse();
		}
	}

	public void setDelegate(IBoostGameDelegate newDel) {
		boostDelegate = newDel;
	}

	private void resetUse() {
		used = false;
		if (activeVisual != null) {
			activeVisual.SetActive(true);
		}
	}

	void OnEnable() {
		ActiveTriggers.AddUnique(this);
		if (boostDelegate == null) {
			boostDelegate = sharedDelegate;
		}
	}

	void OnDisable() {
		ActiveTriggers.Remove(this);
	}

	void OnTriggerEnter2D(Collider2D other) {
		// Trigger messages also reach a disabled behaviour, so enabled is checked here.
		if (!enabled || used || boostDelegate == null) {
			return;
		}
		ColorBall ball = other.findActiveBall();
		if (ball == null) {
			return;
		}
		if (singleUse) {
			used = true;
			if (activeVisual != null) {
				activeVisual.SetActive(false);
			}
		}
		boostDelegate.ballEnteredBoost(ball, gameObject);
	}
}
