using UnityEngine;

/// <summary>
/// Scene-wide shadow offsets for obstacle shadows; Instance is null until one is in the scene.
/// </summary>
public class ObstacleShadowModel : MonoBehaviour {
	public static ObstacleShadowModel Instance;

	public Vector3 shadowOffsetSmall = new Vector3(0.05f, -0.07f, 0.1f);
	public Vector3 shadowOffsetLarge = new Vector3(0.1f, -0.14f, 0.1f);

	void Awake() {
		Instance = this;
	}

	void OnDestroy() {
		if (Instance == this) {
			Instance = null;
		}
	}
}
