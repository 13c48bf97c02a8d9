using Tether;
using UnityEngine;

/// <summary>
/// Hears when a timed powerup carried by a ball runs out.
/// </summary>
public interface IPowerupGameDelegate {
	void powerupTimedOut(ColorBall ball, Collectible.Type type, GameObject obj);
}
