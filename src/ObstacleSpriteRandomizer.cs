using UnityEngine;

/// <summary>
/// Gives its SpriteRenderer one of sprites at random each time it is enabled; the shadow sprite
/// at the same index goes with it.
/// </summary>
public class ObstacleSpriteRandomizer : MonoBehaviour {
	public Sprite[] sprites;
	public Sprite[] shadowSprites;

	private int index = -1;

	void OnEnable() {
		index = -1;
		if (sprites == null || sprites.Length == 0) {
			return;
		}
		index = RandomModel.Range(0, sprites.Length);
		SpriteRenderer sr = GetComponent<SpriteRenderer>();
		if (sr != null) {
			sr.sprite = sprites[index];
		}
	}

	/// <summary>
	/// Null when there is no shadow sprite for the current pick.
	/// </summary>
	public Sprite getShadowSprite() {
		if (shadowSprites == null || index < 0 || index >= shadowSprites.Length) {
			return null;
		}
		return shadowSprites[index];
	}
}
