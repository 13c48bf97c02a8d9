using UnityEngine;

/// <summary>
/// Deactivates its object fuseTime seconds after it was enabled, handing pooled effects back to
/// their pool, unless the fuse is stopped.
/// </summary>
public class DisableFuse : MonoBehaviour {
	public float fuseTime = 2f;

	private float timeLeft;
	private bool burning;

	void OnEnable() {
		timeLeft = fuseTime;
		burning = true;
	}

	void Update() {
		if (!burning) {
			return;
		}
		timeLeft -= Time.deltaTime;
		if (timeLeft <= 0) {
			burning = false;
			gameObject.Deactivate();
		}
	}

	public void stopFuse() {
		burning = false;
	}
}
