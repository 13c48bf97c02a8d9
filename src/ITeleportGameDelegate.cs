using UnityEngine;

/// <summary>
/// Hears a ball being moved by a teleporter (TriggerTeleport); obj is the teleporter entered.
/// </summary>
public interface ITeleportGameDelegate {
	void ballEnteredTeleport(ColorBall ball, GameObject obj);
}
