using UnityEngine;

/// <summary>
/// Makes a sliding ball leave this collider in a set direction (a kicker) instead of reflecting
/// off it. The direction is given in the object's own space, so turning the object turns the kick.
/// </summary>
public class ObstacleForcedBounce : MonoBehaviour {
	public Vector2 bounceDirection = Vector2.up;
	[Tooltip("Keep the ball's sideways travel: the kick's x takes the sign of the incoming x")]
	public bool keepIncomingSide = false;

	/// <summary>
	/// The unit world direction the ball leaves in. With keepIncomingSide, a kick of (1, 1) meeting
	/// a ball moving left gives (-0.71, 0.71).
	/// </summary>
	public Vector3 getBounceDir(Vector2 incomingDir) {
		Vector3 dir = transform.TransformDirection(new Vector3(bounceDirection.x, bounceDirection.y, 0f));
		dir.z = 0f;
		if (keepIncomingSide && Mathf.Abs(incomingDir.x) > Mathf.Epsilon && Mathf.Sign(dir.x) != Mathf.Sign(incomingDir.x)) {
			dir.x = -dir.x;
		}
		if (dir.sqrMagnitude < 0.000001f) {
			// A zero kick reflects the ball straight back.
			return new Vector3(-incomingDir.x, -incomingDir.y, 0f).normalized;
		}
		return dir.normalized;
	}
}
