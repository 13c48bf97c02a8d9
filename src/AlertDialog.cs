using UnityEngine;
using Tether;

/// <summary>
/// A popup dialog. show activates it (optionally fading and scaling it in); hide ends with the
/// object deactivated, so activeSelf tells whether the dialog is up.
/// </summary>
public class AlertDialog : MonoBehaviour {
	public Transform dialogTransform;	// the panel that scales; the dialog's own transform when unset
	public float animSpeed = 0.3f;		// seconds for the animated show and hide
	public float scaleMin = 0.8f;		// scale the panel grows from and shrinks to

	[HideInInspector]
	public bool shown;

	public void show(bool animated = false) {
		gameObject.SetActive(true);
		shown = true;

		Transform panel = panelTransform();
		if (animated && gameObject.activeInHierarchy) {
			StartCoroutine(Anim.fadeIn(gameObject, animSpeed, 0f, Anim.Modes.EaseInOut));
			StartCoroutine(Anim.scale(panel, scaleMin, 1f, animSpeed, 0f, Anim.Modes.EaseOut));
		} else {
			// Undo what an earlier animated hide left behind.
			CanvasGroup group = GetComponent<CanvasGroup>();
			if (group != null) {
				group.alpha = 1f;
			}
			panel.localScale = Vector3.one;
		}
	}

	public virtual void hide(bool animated = false) {
		shown = false;

		if (!animated || !gameObject.activeInHierarchy) {
			gameObject.SetActive(false);
			return;
		}

		StartCoroutine(Anim.scale(panelTransform(), 1f, scaleMin, animSpeed, 0f, Anim.Modes.EaseIn));
		StartCoroutine(Anim.fadeOut(gameObject, animSpeed, 0f, Anim.Modes.EaseInOut, () => {
			// A show during the fade keeps the dialog up.
			if (!shown) {
				gameObject.SetActive(false);
			}
		}));
	}

	Transform panelTransform() {
		return (dialogTransform != null) ? dialogTransform : transform;
	}
}
