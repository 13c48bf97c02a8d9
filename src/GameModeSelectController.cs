using UnityEngine;
using UnityEngine.UI;
using Tether;
using Anim=Tether.Anim;

/// <summary>
/// Mode picker; it either starts endless modes directly or hands off to the level-select panel.
/// </summary>
public class GameModeSelectController : MonoBehaviour {
	public static GameModeSelectController instance = null;
	// -----------------------------------------------------------
	public GameModeLevelSelectController levelSelect;
	public GameObject gameModePrefab;
	public AlertDialog deleteDialog; // show when asked to reset

	public Transform gameModeParent; // scroll this when they swipe
	public Text totalCounter; // re-set after reset

	public Transform[] endSpacers ; // force to bottom after scrolling
	public GameObject[] debugFeatureParents; // hide if not debugging
	// -----------------------------------------------------------
	public static AppModel.Mode jumpToMode;
	public static int jumpToLevel;
	public static bool jumpToActive;
	private GameModeSelectView[] activeViews;

	public float modeRowHeight = 200f; // l/r pad added to this


	void Awake() {
		instance = this;
	}

	// Use this for initialization
	void Start() {
		if (AudioController.instance != null) {
			AudioController.instance.normalMusic();
		}
		Tether.TransitionView.HideBlocker();
		prepareView();

		// A pending jump opens the requested mode straight away and skips ad preloading for this
		// start.
		if (jumpToActive) {
			performJumpTo();
		} else if (AdModel.Instance.loadRewardVideo()) {
			AdModel.Instance.loadNewBanner();
		}
	}

	// Pressing Escape/back button will take them to the main menu
	void Update() {
		if (Input.GetKeyDown(KeyCode.Escape)) {
			exit();
		}
	}

	// Once all scripts have executed once, do initial tweaks
	void prepareView() {
		int totalComplete = 0;
		int totalPossible = 0;
		// Blank until the totals are summed below.
		totalCounter.text = string.Empty; // Wait for 'show 1' to finish

		activeViews = gameModeParent.GetComponentsInChildren<GameModeSelectView>();
		foreach (var thisView in activeViews) {
			thisView.show(false, 0f); // Don't play the anticipation sound (not the action)

			// Make all children the same
			var itemT = thisView.transform;
			// Reparenting and unit scale keep every mode view sized alike inside the list.
			itemT.SetParent(gameModeParent, false);
			itemT.localScale = Vector3.one;

			// Overall totals sum each mode view, e.g. 30 of 100 plus 5 of 50 shows "35 / 150".
			totalPossible += thisView.countTotal();
			totalComplete += thisView.countDone();
		}

		// Set stats
		totalCounter.text = string.Format("{0} / {1}", Formatter.commaSep(totalComplete), Formatter.commaSep(totalPossible));
	
		// Place all non-game children to the absolute bottom
		foreach (var spacer in endSpacers) {
			// Spacers are moved after the mode views so they stay at the bottom.
			spacer.SetAsLastSibling();
		}
			
		// Position
		const float modeButtonGap = 1.5f;
		float offset = modeButtonGap * modeRowHeight;
		gameModeParent.localPosition = new Vector3(0f, offset, 0f);

		// Activate debug features
		SettingsModel.Instance.enableDebugFeatures(debugFeatureParents);
	}

	static public void requestJumpTo(AppModel.Mode modeID, int level) {
		jumpToMode = modeID;
		jumpToLevel = level;
		jumpToActive = true;
		// Also stored on the level select so it can see which level was asked for.
		GameModeLevelSelectController.jumpToLevel = level;
	}

	void performJumpTo() {
		// Try to find the right mode, if not found, fail-silent
		for (int i = 0; i < activeViews.Length; i++) {
			GameModeSelectView curView = activeViews[i];
			if (curView.modeID == jumpToMode) {
				// Stops at the first matching view; if none matches, nothing opens and the request
				// is still cleared.
				curView.playModeNoSound();
				break;
			}
		}

		// Only jump once
		jumpToActive = false;
	}

	void markModeSelectSeen() {
		// Marks the newly added mode as seen, which makes HighlightNewMode hide itself.
		SettingsModel.markCheckpoint(GameModeModel.Settings.GetNewMode(), "Select");
	}


	// Button Callback sent by GameModeSelectView
	public void requestMode(AppModel.Mode modeID) {
		MasterAudioModel.playButtonTap();
		AppModel.ActiveMode = modeID;
		AppModel.ActiveDifficulty = GameModeModel.LevelDifficulty.Easy; 
		AppModel.ActiveLevel = 0;
		markModeSelectSeen();
		Tether.TransitionView.LoadScene(AppModel.GameScene);
	}

	// Button Callback sent by LevelGroupRow, tries to go to next screen
	public void playMode(AppModel.Mode modeID, string title, Color color, GameObject endlessRow, bool playButtonTap = true) {
		if (playButtonTap) {
			MasterAudioModel.playButtonTap();
		}
		markModeSelectSeen();

		if (GameModeModel.isEndless(modeID)) {
			AppModel.ActiveMode = modeID;
			AppModel.ActiveDifficulty = GameModeModel.LevelDifficulty.Easy; 
			AppModel.ActiveLevel = 0;
			Analytics.track("EndlessSelect", "Mode", modeID.ToString (), Analytics.AnalyticsLevel.Minimal);
			Tether.TransitionView.LoadScene(AppModel.GameScene);
		} else {
			// This panel is hidden while level select shows; level select's hide() activates it
			// again.
			gameObject.Deactivate();

			levelSelect.gameObject.Activate();
			levelSelect.show(modeID, title, color, endlessRow, playButtonTap);
		}
	}

	// Button Callback: Goes back to title screen, without playing selected mode
	public void exit() {
		MasterAudioModel.playButtonTap();
		markModeSelectSeen();
		Tether.TransitionView.LoadScene(AppModel.HomeScene);
	}

	// Button Callback: Shows Dialog
	public void requestResetProgress() {
		deleteDialog.gameObject.Activate();
		deleteDialog.show();
	}

	// Dialog Callback: Deletes all progress then closes dialog
	public void confirmResetProgress() {
		Tether.ProgressModel.Instance.deleteAllData();
		deleteDialog.hide();
		updateViews();
	}

	public void confirmResetAchievements() {
		Tether.AchieveStats.Instance.deleteAllData();
		deleteDialog.hide();
		updateViews();
	}

	public void confirmResetAll() {
		Tether.ProgressModel.Instance.deleteAllData();
		Tether.AchieveStats.Instance.deleteAllData();
		deleteDialog.hide();
		updateViews();
	}

	// Refresh views after a reset
	void updateViews() {
		int totalComplete = 0;
		int totalPossible = 0;
		var levelViews = gameModeParent.GetComponentsInChildren<GameModeSelectView>();
		foreach (var thisView in levelViews) {
			thisView.show(false);

			totalPossible += thisView.countTotal();
			totalComplete += thisView.countDone();
		}

		// Set new stats
		totalCounter.text = string.Format("{0} / {1}", Formatter.commaSep(totalComplete), Formatter.commaSep(totalPossible));
	}
}
