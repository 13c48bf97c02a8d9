using UnityEngine;
using UnityEngine.UI;
using Tether;

/// <summary>
/// One endless mode: its name and best score. The row's button calls playMode. The same row also
/// sits at the top of a mode's level list, where no endless select controller exists.
/// </summary>
public class GameModeEndlessSelectView : MonoBehaviour {
	public AppModel.Mode modeID;

	public Text modeName;
	public Text bestScore;

	public float animTime = 0.3f;

	// The row is moved in and out of lists, so it refreshes itself whenever it shows up.
	void OnEnable() {
		show(false);
	}

	public void show(bool animated) {
		if (modeName != null) {
			modeName.text = AppModel.ModeName(modeID);
		}
		if (bestScore != null) {
			bestScore.text = Formatter.commaSep(Mathf.RoundToInt(ProgressModel.Instance.getTopScore(modeID)));
		}

		if (animated) {
			StartCoroutine(Anim.fadeIn(gameObject, animTime));
		}
	}

	// Button callback
	public void playMode() {
		if (GameModeEndlessSelectController.instance != null) {
			GameModeEndlessSelectController.instance.requestMode(modeID);
		} else {
			GameModeEndlessSelectController.playMode(modeID);
		}
	}
}
