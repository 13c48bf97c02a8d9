using UnityEngine;

/// <summary>
/// The player's paddle in the paddle modes; collectibles can be collected with it.
/// </summary>
public class ColorPaddle : MonoBehaviour {
	/// <summary>
	/// Puts the paddle at pos at once, stopping any motion of its body.
	/// </summary>
	public void teleport(Vector3 pos) {
		transform.position = pos;
		Rigidbody2D body = GetComponent<Rigidbody2D>();
		if (body != null) {
			body.position = pos;
			body.velocity = Vector2.zero;
		}
	}
}
