using UnityEngine;
using Tether;

/// <summary>
/// Endless mode picker; Awake stores the live scene instance in the static field, replacing any
/// earlier one.
/// </summary>
public class GameModeEndlessSelectController : MonoBehaviour {
	public static GameModeEndlessSelectController instance = null;

	public AlertDialog deleteDialog; // show when asked to reset
	public Transform gameModeParent; // scroll this when they swipe
	public Transform[] endSpacers ; // force to bottom after scrolling
	public GameObject[] debugFeatureParents; // hide if not debugging
	// -----------------------------------------------------------
	public float modeRowHeight = 200f; // l/r pad added to this


	// -----------------------------------------------------------
	private void Awake() {
		instance = this;
	}

	private void Start() {
		Tether.TransitionView.HideBlocker();
		prepareView();
	}

	// Pressing Escape/back button will take them to the main menu
	private void Update() {
		if (Input.GetKeyDown(KeyCode.Escape)) {
			exit();
		}
	}

	// Once all scripts have executed once, do initial tweaks
	private void prepareView() {
		const float modeButtonGap = 1.5f;
		// Places the mode list one and a half rows down; with modeRowHeight 200 the parent starts
		// at y = 300.
		float offset = modeButtonGap * modeRowHeight;
		gameModeParent.localPosition = new Vector3(0f, offset, 0f);

		// Activate debug features
		SettingsModel.Instance.enableDebugFeatures(debugFeatureParents);
	}

	// Button Callback sent by GameModeEndlessSelectView
	public void requestMode(AppModel.Mode modeID) {
		MasterAudioModel.playButtonTap();
		AppModel.ActiveMode = modeID;
		AppModel.ActiveDifficulty = GameModeModel.LevelDifficulty.Easy; 
		AppModel.ActiveLevel = 0;
		AppModel.ActiveDisplayLevel = 0;
		Tether.TransitionView.LoadScene(AppModel.GameScene);
	}

	// Statically play a mode, no need for a select instance
	static public void playMode(AppModel.Mode modeID) {
		MasterAudioModel.playButtonTap();
		AppModel.ActiveMode = modeID;
		AppModel.ActiveDifficulty = GameModeModel.LevelDifficulty.Easy; 
		AppModel.ActiveLevel = 0;
		AppModel.ActiveDisplayLevel = 0;
		Tether.TransitionView.LoadScene(AppModel.GameScene);
	}

	// Button Callback: Goes back to title screen, without playing selected mode
	public void exit() {
		MasterAudioModel.playButtonTap();
		Tether.TransitionView.LoadScene(AppModel.HomeScene);
	}

	// Button Callback: Shows Dialog
	public void requestResetProgress() {
		deleteDialog.gameObject.Activate();
		deleteDialog.show();
	}

	// Dialog Callback: Deletes all progress then closes dialog
	public void confirmResetProgress() {
		// Only progress is wiped here; achievement stats stay until confirmResetAchievements or
		// confirmResetAll.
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
	private void updateViews() {
		var levelViews = gameModeParent.GetComponentsInChildren<GameModeEndlessSelectView>();
		foreach (var thisView in levelViews) {
			thisView.show(false);
		}
	}
}
