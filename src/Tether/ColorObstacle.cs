using UnityEngine;

namespace Tether {
	/// <summary>
	/// A coloured piece of an obstacle. A ball of the same colour passes it; a ball of another
	/// colour touching it (its collider is a trigger) hits the obstacle. None is harmless, Kill
	/// always hits.
	/// </summary>
	public class ColorObstacle : MonoBehaviour, IColorControl, IFadeControl {
		public ColorModel.Preset colorType = ColorModel.Preset.Blue;
		public SpriteRenderer sprite;

		private float alpha = 1f;

		void Awake() {
			if (sprite == null) {
				sprite = GetComponent<SpriteRenderer>();
			}
		}

		void OnEnable() {
			updateColor();
		}

		public void updateColor() {
			if (sprite != null) {
				sprite.color = Colors.alpha(ColorModel.getColor(colorType), alpha);
			}
		}

		public void setAlpha(float a) {
			alpha = a;
			if (sprite != null) {
				sprite.color = Colors.alpha(sprite.color, a);
			}
		}

		// Stay as well as Enter, so a piece that changes colour under the ball still hits it.
		void OnTriggerEnter2D(Collider2D other) {
			checkContact(other);
		}

		void OnTriggerStay2D(Collider2D other) {
			checkContact(other);
		}

		void checkContact(Collider2D other) {
			ColorBall ball = other.GetComponent<ColorBall>();
			if (!enabled || ball == null || colorType == ColorModel.Preset.None || colorType == ball.colorType) {
				return;
			}
			if (GameController.activeGameController != null) {
				GameController.activeGameController.hitObstacle(ball, GetComponentInParent<LevelItem>());
			}
		}
	}
}
