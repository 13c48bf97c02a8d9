/*
 * Runs the home screen: it sets up audio, debug features and first-visit prompts, routes button
 * taps to scenes and dialogs behind a time-based input block, and handles the back key each frame.
 * Start decides whether the tutorial or the endless-mode prompt appears. delayedStart updates
 * day-streak stats and then loads ads. Every frame, UpdateEscape checks the dialogs and the audio
 * panel: while any is open it hides the registered sprites and holds off the quit check, and when
 * they all close it shows the sprites again and lets Escape quit.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using Tether;

public class HomeController : MonoBehaviour, IAudioPanelDelegate {
	/// <summary>
	/// Set in Awake to the most recently awakened home screen.
	/// </summary>
	public static HomeController instance = null;

	/// <summary>
	/// Static, so it survives scene reloads; only the first visit in a process shows the tutorial
	/// or endless prompts.
	/// </summary>
	public static int homeVisits = 0;

	public HomeAudioModel audioModel;

	public AudioPanel audioPanel;

	public AlertDialog settingsDialog;
	public AlertDialog debugDialog;
	public AlertDialog creditsDialog;
	public AlertDialog achieveDialog;
	public AlertDialog leaderDialog;
	public AlertDialog iapDialog;

	/// <summary>
	/// Sprites that other objects add through registerSprite; their alpha is set to 0 while any
	/// overlay is open.
	/// </summary>
	List<SpriteRenderer> registeredSprites;
	bool registeredThingsShown;

	public float fadeDelayFG = 0.4f;
	public float fadeTime = 0.4f;
	public float fadeTimeBG = 0.3f;
	public float fadeDelay = 0.4f;

	public GameObject[] debugFeatureParents;
	public GameObject[] productionFeatureParents;

	public bool showVersionText = false;
	public Text versionText;

	[Header("Endless prompt dialog")]
	public bool forceEndlessHighlight = false;
	public int minEndlessScoreToPrompt = 5;
	public int minLevelsToPromptEndless = 5;
	public AlertDialog endlessHighlightDialog;
	public GameObject endlessHighlightButtonDialog;

	[Header("Tutorial Popup")]
	public bool forceTutorial = false;
	public float tutorialDelay = 1;
	public AlertDialog tutorialDialog;
	public GameObject newModeHighlight;

	/// <summary>
	/// Frames left during which Escape is ignored; reset to 5 on every frame that an overlay is
	/// open.
	/// </summary>
	private int inhibitQuit = 0;

	/// <summary>
	/// Deadline in Time.timeSinceLevelLoad seconds, which restart at each scene load; 0 means input
	/// is not blocked.
	/// </summary>
	private float inputBlockedUntil = 0;

	private void Awake() {
		instance = this;

        registeredSprites = new List<SpriteRenderer>();
    }

	private void Start() {
		OrientationController.ForcePortrait();

		disableDebugFeatures();
		TransitionView.HideBlocker();

		audioPanel.init(this);

		Analytics.track("HomeLogin", "Music", AudioModel.musicEnabled, "Sound", AudioModel.audioEnabled, Analytics.AnalyticsLevel.Minimal);

		bool isNewbie = SettingsModel.newbie();
		StartCoroutine(delayedStart(isNewbie));

		// The tutorial takes precedence: the endless prompt is only considered when viewTutorial
		// schedules nothing.
		if(homeVisits < 1) {
			if(!viewTutorial(tutorialDelay)) {
				showEndlessHighlightStage1(tutorialDelay);
			} else {
				hideEndlessHighlightStages();
			}
		} else {
			hideTutorial();
			hideEndlessHighlightStages();
			ClearModeHighlight();
		}

		homeVisits++;
    }

	public void clearInputBlock() {
        inputBlockedUntil = 0;
    }

    public void blockInput(float time) {
        // The deadline is relative to the current scene time, so blockInput(1.5) called at 10s
        // blocks taps until 11.5s.
        inputBlockedUntil = Time.timeSinceLevelLoad + time;
    }

    private bool isInputActive() {
        return Time.timeSinceLevelLoad >= inputBlockedUntil;
    }

	private bool DialogUp(AlertDialog dlg) {
		if(dlg == null || dlg.gameObject == null)
			return false;

		return dlg.gameObject.activeSelf;
	}

	private bool AudioPanelUp() {
		if(audioPanel == null || audioPanel.gameObject == null)
			return false;

		return audioPanel.gameObject.activeSelf;
	}

	void UpdateEscape() {
		if(DialogUp(settingsDialog) ||
				DialogUp(debugDialog) ||
				DialogUp(creditsDialog) ||
				DialogUp(achieveDialog) ||
				DialogUp(leaderDialog) ||
				DialogUp(tutorialDialog) ||
				DialogUp(iapDialog) ||
				AudioPanelUp()
			) {
			// Because this refreshes every frame, the Escape press that closes the last overlay
			// cannot also quit. The counter drops to 4 on that frame, then 3, 2, 1 and 0 on the
			// next frames, and only the frame after that reads Escape.
			inhibitQuit = 5;
			// The flag makes the hide and show loops run once per change instead of every frame.
			if(registeredThingsShown) {
				hideTheThings();
			}
		} else if(!registeredThingsShown) {
			showTheThings();
		}

		if(inhibitQuit > 0) {
			inhibitQuit--;

			return;
		}

		// process when back button pressed
        if (Input.GetKeyDown(KeyCode.Escape)) {
            Debug.Log("APP QUIT HERE");
            Application.Quit();
        }
	}

	// Update is called once per frame
	void Update() {
        UpdateEscape();
	}

	void disableDebugFeatures() {
		bool featuresEnabled = SettingsModel.Instance.enableDebugFeatures(debugFeatureParents, productionFeatureParents);

		if(featuresEnabled && showVersionText && versionText != null) {
			versionText.text = AppModel.BuildVersion.ToString();
		}
	}

	private void updateDaysPlayed() {
		System.DateTime now = System.DateTime.Now;
		// Whole days since the DateTime epoch, taken from the local calendar date, so the value
		// changes at local midnight.
		int today = (int)(now.Date.Ticks / System.TimeSpan.TicksPerDay);

		int lastDay = AchieveStats.Instance.getInt("LastGameDay", 0);
		// Nothing changes on a second visit the same day, or if the clock moves backwards.
		if(lastDay < today) {
			AchieveStats.Instance.setValue("LastGameDay", today);
			// With lastDay 100, today 101 adds one to the streak, while today 103 resets it to 0.
			if(today == lastDay + 1) {
				AchieveStats.Instance.increment("ConsecGameDays", 1);
			} else {
				AchieveStats.Instance.setValue("ConsecGameDays", 0);
			}
		}
	}

	private bool viewTutorial(float delay) {
		if(tutorialDialog != null) {
			int curVersion = GameModeModel.Settings.GetNewBuildNumber();

			// The tutorial is scheduled unless the checkpoint check passes for the current build
			// number, or forceTutorial is set. It returns true right away, before the delayed show
			// runs.
			if(forceTutorial || !SettingsModel.checkCheckpointVersion("IntroSeen-Update-Available", curVersion)) {
				StartCoroutine(Anim.delay(delay, () => {
					tutorialDialog.gameObject.Activate();

					tutorialDialog.show(true);
					ShowModeHighlight();
				}));

				return true;
			} else {
				// The dialog is turned off when it will not be shown, so it does not stay visible
				// in the scene.
				tutorialDialog.gameObject.Deactivate();
			}
		}

		return false;
	}

	private void hideTutorial() {
		if(tutorialDialog != null) {
			tutorialDialog.gameObject.Deactivate();
		}
	}

	/// <summary>
	/// Runs as a coroutine so the day stats and ad loading happen 0.5s and 2.5s after the scene
	/// starts, not during Start.
	/// </summary>
	IEnumerator delayedStart(bool newbie) {
		yield return new WaitForSeconds(0.5f);

		updateDaysPlayed();

		yield return new WaitForSeconds(2);

		AdModel.Instance.adsNewUser = newbie;

		// New players get no ads loaded here, and the reward video is only requested when
		// loadNewBanner returns true.
		if(!newbie && AdModel.Instance.loadNewBanner()) {
			AdModel.Instance.loadRewardVideo();
		}
	}

	public void playGame() {
		// Every navigation handler below begins with this guard; a blocked tap only logs the time
		// left.
		if(!isInputActive()) {
			Debug.LogFormat("Input Blocked for next: {0}", (inputBlockedUntil - Time.timeSinceLevelLoad));
			return;
		}

		MasterAudioModel.playButtonTap();

		Analytics.track("HomePlay", Analytics.AnalyticsLevel.Minimal);

        AppModel.ActiveMode = AppModel.Mode.ClassicEndless;
		AppModel.ActiveDifficulty = GameModeModel.LevelDifficulty.Easy;
		AppModel.ActiveLevel = 0;
		AppModel.ActiveDisplayLevel = 0;

		TransitionView.LoadScene(AppModel.GameScene, true);
	}

	public void viewAchievements() {
		if (!isInputActive()) {
			Debug.LogFormat("Input Blocked for next: {0}", (inputBlockedUntil - Time.timeSinceLevelLoad));
			return;
		}

		MasterAudioModel.playButtonTap();

		Analytics.track("HomeAchievements", Analytics.AnalyticsLevel.Minimal);

        achieveDialog.show();
	}

	public void hideAchievements() {
		MasterAudioModel.playButtonTap();
		achieveDialog.hide();
	}

	public void viewLeaders() {
		if (!isInputActive()) {
			Debug.LogFormat("Input Blocked for next: {0}", (inputBlockedUntil - Time.timeSinceLevelLoad));
			return;
		}

		MasterAudioModel.playButtonTap();

		Analytics.track("HomeLeaders", Analytics.AnalyticsLevel.Minimal);

        leaderDialog.show();
	}

	public void hideLeaders() {
		MasterAudioModel.playButtonTap();
		leaderDialog.hide();
	}

	public void viewModes() {
		if (!isInputActive()) {
			Debug.LogFormat("Input Blocked for next: {0}", (inputBlockedUntil - Time.timeSinceLevelLoad));
			return;
		}

		MasterAudioModel.playButtonTap();

		Analytics.track("HomeViewModes", Analytics.AnalyticsLevel.Minimal);

		TransitionView.LoadScene(AppModel.ModeSelectScene, true);
	}

	/// <summary>
	/// Unlike the other navigation handlers, this one skips the input-block check.
	/// </summary>
	public void viewNewMode() {
		MasterAudioModel.playButtonTap();

		GameModeSelectController.requestJumpTo(GameModeModel.Settings.GetNewMode(), 0);

		Analytics.track("HomeViewNewMode", Analytics.AnalyticsLevel.Minimal);

		TransitionView.LoadScene(AppModel.ModeSelectScene, true);
	}

	public void viewEndlessModes() {
		if (!isInputActive()) {
			Debug.LogFormat("Input Blocked for next: {0}", (inputBlockedUntil - Time.timeSinceLevelLoad));
			return;
		}

		MasterAudioModel.playButtonTap();

		Analytics.track("HomeEndless", Analytics.AnalyticsLevel.Minimal);

		TransitionView.LoadScene(AppModel.EndlessModeSelectScene, true);
	}

	public void playTestMode() {
		if (!isInputActive()) {
			Debug.LogFormat("Input Blocked for next: {0}", (inputBlockedUntil - Time.timeSinceLevelLoad));
			return;
		}

		MasterAudioModel.playButtonTap();

		TransitionView.LoadScene(AppModel.PhysicsTestScene, true);
	}

	public void viewStore() {
		if (!isInputActive()) {
			Debug.LogFormat("Input Blocked for next: {0}", (inputBlockedUntil - Time.timeSinceLevelLoad));
			return;
		}

		MasterAudioModel.playButtonTap();

		Analytics.track("HomeViewStore", Analytics.AnalyticsLevel.Minimal);

        TransitionView.LoadScene(AppModel.StoreScene, true);
	}

	public void viewIAP() {
		if (!isInputActive()) {
			Debug.LogFormat("Input Blocked for next: {0}", (inputBlockedUntil - Time.timeSinceLevelLoad));
			return;
		}

		MasterAudioModel.playButtonTap();

		Analytics.track("HomeViewIAP", Analytics.AnalyticsLevel.Minimal);

        iapDialog.show();
	}

	#region IAudioPanelDelegate
	public void audioPanelShown() {
		MasterAudioModel.playButtonTap();

		Analytics.track("HomeSettings", Analytics.AnalyticsLevel.Minimal);

		// Opening the audio panel closes the settings dialog, so the two are not shown together.
		if(settingsDialog != null && settingsDialog.gameObject.activeInHierarchy) {
			settingsDialog.hide();
		}
	}

	public void audioPanelHidden() { }
	#endregion

	public void showCredits() {
		if (!isInputActive()) {
			Debug.LogFormat("Input Blocked for next: {0}", (inputBlockedUntil - Time.timeSinceLevelLoad));
			return;
		}

		if (creditsDialog != null) {
			Analytics.track("HomeCredits", Analytics.AnalyticsLevel.Minimal);
			MasterAudioModel.playButtonTap();
			creditsDialog.show();
		}
	}

	public void hideCredits() {
		if (creditsDialog != null) {
			MasterAudioModel.playButtonTap();
			creditsDialog.hide();
		}
	}

	public void rateApp() {
		if (!isInputActive()) {
			Debug.LogFormat("Input Blocked for next: {0}", (inputBlockedUntil - Time.timeSinceLevelLoad));
			return;
		}

		MasterAudioModel.playButtonTap();

		Analytics.track("HomeViewRatings", Analytics.AnalyticsLevel.Minimal);

		string storeLink = AppModel.AppTrackingLink();
		Application.OpenURL(storeLink);
	}

	public void viewFacebook() {
		if (!isInputActive()) {
			Debug.LogFormat("Input Blocked for next: {0}", (inputBlockedUntil - Time.timeSinceLevelLoad));
			return;
		}

		MasterAudioModel.playButtonTap();

		Analytics.track("HomeViewFacebook", Analytics.AnalyticsLevel.Minimal);

		string facebookLink = AppModel.FacebookPageURL();
		Application.OpenURL(facebookLink);
	}

	private void hideEndlessHighlightStages() {
		endlessHighlightDialog.hide(false);
		endlessHighlightButtonDialog.Deactivate();
	}

	private void showEndlessHighlightStage1(float delay) {
		bool endlessHighlight = false;

		string checkpointKey = "Intro-Endless-Prompt-Seen";

		if(forceEndlessHighlight) {
			endlessHighlight = true;

			StartCoroutine(Anim.delay(delay, () => {
				endlessHighlightDialog.gameObject.Activate();
				endlessHighlightDialog.show();
			}));
		}
		else if(!SettingsModel.checkCheckpoint(checkpointKey)) {
			// A player who already has more than minEndlessScoreToPrompt non-classic scores never
			// sees the prompt; the checkpoint is still marked so the check is not repeated.
			int endlessProgress = ProgressModel.Instance.countScoresNotClassic();
			if(endlessProgress > minEndlessScoreToPrompt) {
				SettingsModel.markCheckpoint(checkpointKey);
			}
			else {
				int highestClassicScore = Mathf.RoundToInt(ProgressModel.Instance.getTopScore(AppModel.Mode.ClassicEndless));
				int completedLevels = ProgressModel.Instance.countDoneAll();

				// Finished levels and the top classic score are added together. With the default
				// threshold of 5, 2 levels plus a score of 3 shows the prompt. When the sum is too
				// low, nothing is marked and the check runs again on a later launch.
				if(completedLevels + highestClassicScore >= minLevelsToPromptEndless) {
					endlessHighlight = true;
					SettingsModel.markCheckpoint(checkpointKey);

					StartCoroutine(Anim.delay(delay, () => {
						endlessHighlightDialog.gameObject.Activate();
						endlessHighlightDialog.show();
					}));
				}
			}
		}

		// Both prompt stages are turned off whenever stage 1 will not be shown.
		if(!endlessHighlight) {
			endlessHighlightDialog.gameObject.Deactivate();
			endlessHighlightButtonDialog.Deactivate();
		}
	}

	/// <summary>
	/// Stage 1 closing reveals the stage 2 button prompt, which closeEndlessHighlightStage2 later
	/// fades out and turns off.
	/// </summary>
	public void closeEndlessHighlightStage1() {
		endlessHighlightDialog.hide();

		endlessHighlightButtonDialog.Activate();
	}

	public void closeEndlessHighlightStage2() {
		StartCoroutine(Anim.fadeOut(endlessHighlightButtonDialog, 0.4f, 0f, Anim.Modes.EaseInOut, () => {
			endlessHighlightButtonDialog.Deactivate();
		}));
	}

	void hideTheThings() {
		registeredThingsShown = false;
		for(int i = 0; i < registeredSprites.Count; i++) {
			// Only alpha changes, so each sprite's own tint is kept for when showTheThings
			// restores alpha to 1.
			registeredSprites[i].color = Colors.alpha(registeredSprites[i].color, 0);
		}
	}

	void showTheThings() {
		registeredThingsShown = true;
		for(int i = 0; i < registeredSprites.Count; i++) {
			registeredSprites[i].color = Colors.alpha(registeredSprites[i].color, 1);
		}
	}

	public void registerSprite(SpriteRenderer sprite) {
		// Registering the same sprite twice is ignored.
		if(!registeredSprites.Contains(sprite)) {
			registeredSprites.Add(sprite);
		}
	}

	public void ClearModeHighlight() {
		newModeHighlight.Deactivate();
	}

	public void ShowModeHighlight() {
		newModeHighlight.Activate();
	}

	public void TestAds() {
		AdModel.Instance.showVideo("Home Test", (bool success) => {
			Debug.LogFormat("Super success test {0}", success);
			AdModel.Instance.loadVideo();
		});
	}
}
