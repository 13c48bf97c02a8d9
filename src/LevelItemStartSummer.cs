using UnityEngine;

/// <summary>
/// Start marker for the ocean mode: the gravity, slide current and camera direction the ball
/// starts with, and the point the camera's tracking ray starts from.
/// </summary>
public class LevelItemStartSummer : Tether.LevelItemStart {
	[Header("Starting gravity and current")]
	public Vector2 gravityDirection = Vector2.down;
	public float gravityScale = 1f;
	public Vector2 slideDirection = Vector2.right;
	public float slideSpeed = 0f;

	[Header("Starting camera")]
	public Vector2 cameraDirection = Vector2.up;
	[Tooltip("Start of the camera's tracking ray, in this item's space")]
	public Vector2 cameraStartOffset = Vector2.zero;

	/// <summary>
	/// The world point the camera's tracking ray starts from.
	/// </summary>
	public Vector2 getCameraStart() {
		Vector3 pos = transform.TransformPoint(new Vector3(cameraStartOffset.x, cameraStartOffset.y, 0f));
		return new Vector2(pos.x, pos.y);
	}
}
