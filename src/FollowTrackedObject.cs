using UnityEngine;

/// <summary>
/// Keeps an effect on a moving body, such as the tap effect on the ball, and deactivates it after
/// lifeTime seconds (0 keeps it).
/// </summary>
public class FollowTrackedObject : MonoBehaviour {
	public float lifeTime = 1f;

	private Rigidbody2D body;
	private float age;

	/// <summary>
	/// The effect rides on the body; the body's own velocity (passed for reference) is left alone.
	/// </summary>
	public void setParent(Rigidbody2D newBody, Vector2 velocity) {
		body = newBody;
		age = 0;
		follow();
	}

	void LateUpdate() {
		follow();
		age += Time.deltaTime;
		if (lifeTime > 0 && age >= lifeTime) {
			body = null;
			gameObject.Deactivate();
		}
	}

	private void follow() {
		if (body != null && body.gameObject.activeInHierarchy) {
			Vector3 pos = body.transform.position;
			pos.z = transform.position.z;
			transform.position = pos;
		}
	}
}
