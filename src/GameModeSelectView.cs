using UnityEngine;
using UnityEngine.UI;
using Tether;

/// <summary>
/// One row of the mode picker: the mode's name and its progress (levels done and percent, or the
/// best score for an endless mode). The row's button calls playMode.
/// </summary>
public class GameModeSelectView : MonoBehaviour {
	public AppModel.Mode modeID;
	public Color color = Color.white; // banner colour handed to the level list
	public GameObject endlessRow; // this mode's endless row, shown inside the level list (may be empty)

	public Text modeName;
	public Text levelCount; // "12 / 100"
	public Text levelPct; // "12%", or the best score of an endless mode; its parent holds the stats

	public float animTime = 0.3f;

	public void show(bool animated, float delay = 0f) {
		if (modeName != null) {
			modeName.text = getTitle();
		}

		if (GameModeModel.isEndless(modeID)) {
			int best = Mathf.RoundToInt(ProgressModel.Instance.getTopScore(modeID));
			if (levelCount != null) {
				levelCount.text = string.Empty;
			}
			if (levelPct != null) {
				levelPct.text = Formatter.commaSep(best);
			}
		} else {
			int total = countTotal();
			int done = countDone();
			if (levelCount != null) {
				levelCount.text = string.Format("{0} / {1}", Formatter.commaSep(done), Formatter.commaSep(total));
			}
			if (levelPct != null) {
				levelPct.text = string.Format("{0}%", getPercent(done, total));
			}
		}

		if (animated) {
			StartCoroutine(Anim.fadeIn(gameObject, animTime, delay));
		}
	}

	// Levels in the mode (secret ones once unlocked); endless modes have none.
	public int countTotal() {
		if (GameModeModel.isEndless(modeID)) {
			return 0;
		}
		return GameModeModel.Instance.countLevels(modeID, GameModeModel.Instance.AreSecretsUnlocked(modeID));
	}

	public int countDone() {
		if (GameModeModel.isEndless(modeID)) {
			return 0;
		}
		return Mathf.Min(ProgressModel.Instance.countDone(modeID), countTotal());
	}

	// Button callback
	public void playMode() {
		GameModeSelectController.instance.playMode(modeID, getTitle(), color, endlessRow, true);
	}

	// Used when the mode is opened for the player (jump to a mode)
	public void playModeNoSound() {
		GameModeSelectController.instance.playMode(modeID, getTitle(), color, endlessRow, false);
	}

	string getTitle() {
		return AppModel.ModeName(modeID);
	}

	static int getPercent(int done, int total) {
		if (total <= 0) {
			return 0;
		}
		// Rounded down, so 100% means every level is done.
		return Mathf.Clamp((done * 100) / total, 0, 100);
	}
}
