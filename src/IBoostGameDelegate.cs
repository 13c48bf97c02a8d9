using UnityEngine;

/// <summary>
/// Hears a ball rolling over a boost pad (TriggerBoostPower); boost is the pad's object.
/// </summary>
public interface IBoostGameDelegate {
	void ballEnteredBoost(ColorBall ball, GameObject boost);
}
