/*
 * Maps each scene name to a builder method with SceneManager, so loading a scene runs its builder
 * to create that scene's objects. The splash builder creates the shared objects (transition view,
 * audio, purchase controller, ball catalog, push and time updaters) and ends by loading home
 * through TransitionView. The home builder fills a canvas with named buttons wired to
 * HomeController methods, then builds the dialogs and the audio panel and stores them, along with
 * the highlight objects, in the controller's fields. BuildIAPOffers adds one buy button per
 * IAPItem to the purchase dialog and hooks the NoAds button so that each opening clears the last
 * result and refreshes prices.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Tether;

/// <summary>
/// The engine's scene files as C#: one builder per scene name of AppModel. Each builder creates
/// the scene's objects, adds the real components, sets the inspector values the scripts read and
/// wires each button to the controller method it names.
/// </summary>
public static partial class SceneBuilders {
	/// <summary>
	/// Must run before the first LoadScene, as Commands.Start does; nothing is built until a name
	/// is loaded.
	/// </summary>
	public static void RegisterAll() {
		SceneManager.RegisterScene(AppModel.SplashScene, BuildSplash);
		SceneManager.RegisterScene(AppModel.HomeScene, BuildHome);
		SceneManager.RegisterScene(AppModel.PhysicsTestScene, BuildPhysicsTest);
		SceneManager.RegisterScene(AppModel.ModeSelectScene, BuildModeSelect);
		SceneManager.RegisterScene(AppModel.EndlessModeSelectScene, BuildEndlessSelect);
		SceneManager.RegisterScene(AppModel.GameScene, BuildGame);
		SceneManager.RegisterScene(AppModel.StoreScene, BuildStore);
	}

	/// <summary>
	/// The app-wide objects, kept across scenes, then on to the home scene.
	/// </summary>
	static void BuildSplash() {
		// Created with a RectTransform, as UI objects have.
		GameObject transition = new GameObject("TransitionView", typeof(RectTransform));
		transition.AddComponent<Canvas>();
		transition.AddComponent<TransitionView>();

		GameObject audio = new GameObject("AudioController");
		AudioController audioController = audio.AddComponent<AudioController>();
		audioController.music = audio.AddComponent<AudioSource>();
		audioController.normalTrack = new AudioClip();
		// The tap sound source sits on its own child object under AudioController.
		audioController.buttonTap = new GameObject("ButtonTap").AddComponent<AudioSource>();
		audioController.buttonTap.transform.SetParent(audio.transform);

		new GameObject("IAPController").AddComponent<IAPController>();
		SettingsModel.setFirstRun();
		Attribution.init();
		BuildBallCatalog(new GameObject("CustomBallModel").AddComponent<CustomBallModel>());

		GameObject push = new GameObject("PushNotifController");
		push.AddComponent<PushNotifController>();
		// This object and the time updater below are marked to survive scene loads, so the home
		// load at the end keeps them.
		Object.DontDestroyOnLoad(push);

		GameObject timeUpdater = new GameObject("TimeModelUpdater");
		timeUpdater.AddComponent<TimeModelUpdater>();
		Object.DontDestroyOnLoad(timeUpdater);

		// Home is loaded last, once every shared object exists.
		TransitionView.LoadScene(AppModel.HomeScene);
	}

	static void BuildHome() {
		UiKit.MainCamera(new Vector3(0, 0, -10));
		GameObject canvas = UiKit.Canvas("Canvas");
		Transform root = canvas.transform;
		HomeController home = new GameObject("HomeController").AddComponent<HomeController>();
		home.audioModel = home.gameObject.AddComponent<HomeAudioModel>();

		UiKit.Button(root, "Play", 0, 300, home.playGame, 500, 300);
		UiKit.Button(root, "Modes", -260, 0, home.viewModes);
		UiKit.Button(root, "Endless", 260, 0, home.viewEndlessModes);
		UiKit.Button(root, "Store", -260, -180, home.viewStore);
		UiKit.Button(root, "Achievements", 260, -180, home.viewAchievements);
		UiKit.Button(root, "Leaders", -260, -360, home.viewLeaders);
		// The button is kept so BuildIAPOffers can add its own listeners to this opener.
		Button noAds = UiKit.Button(root, "NoAds", 260, -360, home.viewIAP);
		UiKit.Button(root, "Rate", -360, -540, home.rateApp, 300);
		UiKit.Button(root, "Facebook", 0, -540, home.viewFacebook, 300);
		UiKit.Button(root, "Credits", 360, -540, home.showCredits, 300);

		home.newModeHighlight = UiKit.Button(root, "NewMode", 0, 140, home.viewNewMode, 300, 100).gameObject;
		// The label text is fixed when the scene is built.
		UiKit.Label(home.newModeHighlight.transform, "NewModeLabel", "NEW: " + AppModel.ModeName(GameModeModel.Settings.GetNewMode()));

		// Settings: the gear opens the settings dialog, whose Audio button opens the audio panel.
		home.settingsDialog = UiKit.Dialog<AlertDialog>(root, "SettingsDialog");
		Transform settings = home.settingsDialog.dialogTransform;
		// Dialogs without a close method on HomeController get a lambda that plays the tap sound
		// and hides them.
		UiKit.Button(settings, "CloseSettings", 0, -400, () => { MasterAudioModel.playButtonTap(); home.settingsDialog.hide(); });

		home.audioPanel = UiKit.Panel(root, "AudioPanel", 0, -700, 1000, 400).gameObject.AddComponent<AudioPanel>();
		Transform panel = home.audioPanel.transform;
		// Each label is nested in its button, starts empty and is handed to the panel.
		home.audioPanel.soundLabel = UiKit.Label(UiKit.Button(panel, "Sound", -250, 0, home.audioPanel.toggleSound).transform, "SoundLabel", "", 0, 0, 400);
		home.audioPanel.musicLabel = UiKit.Label(UiKit.Button(panel, "Music", 250, 0, home.audioPanel.toggleMusic).transform, "MusicLabel", "", 0, 0, 400);
		UiKit.Button(panel, "CloseAudio", 0, 150, home.audioPanel.hide, 200, 80);
		// The method group home.audioPanel.show is evaluated here, so the panel must already be
		// assigned or this line fails.
		UiKit.Button(settings, "Audio", 0, 100, home.audioPanel.show);
		UiKit.Button(root, "Settings", 420, 850, () => { MasterAudioModel.playButtonTap(); home.settingsDialog.show(); }, 160, 160);

		home.creditsDialog = UiKit.Dialog<AlertDialog>(root, "CreditsDialog");
		Transform credits = home.creditsDialog.dialogTransform;
		MusicDownloadController music = credits.gameObject.AddComponent<MusicDownloadController>();
		UiKit.Button(credits, "ITunes", -220, 0, music.downloadITunes);
		UiKit.Button(credits, "Spotify", 220, 0, music.downloadSpotify);
		UiKit.Button(credits, "CloseCredits", 0, -400, home.hideCredits);

		home.achieveDialog = UiKit.Dialog<AlertDialog>(root, "AchievementsDialog");
		UiKit.Button(home.achieveDialog.dialogTransform, "CloseAchievements", 0, -400, home.hideAchievements);

		home.leaderDialog = UiKit.Dialog<AlertDialog>(root, "LeadersDialog");
		UiKit.Button(home.leaderDialog.dialogTransform, "CloseLeaders", 0, -400, home.hideLeaders);

		home.iapDialog = UiKit.Dialog<AlertDialog>(root, "IAPDialog");
		UiKit.Button(home.iapDialog.dialogTransform, "CloseIAP", 0, -400, () => { MasterAudioModel.playButtonTap(); home.iapDialog.hide(); });
		BuildIAPOffers(home.iapDialog, noAds);

		home.tutorialDialog = UiKit.Dialog<AlertDialog>(root, "TutorialDialog");
		UiKit.Button(home.tutorialDialog.dialogTransform, "CloseTutorial", 0, -400, () => { MasterAudioModel.playButtonTap(); home.tutorialDialog.hide(); });

		home.endlessHighlightDialog = UiKit.Dialog<AlertDialog>(root, "EndlessPromptDialog");
		UiKit.Button(home.endlessHighlightDialog.dialogTransform, "CloseEndlessPrompt", 0, -400, home.closeEndlessHighlightStage1);
		home.endlessHighlightButtonDialog = UiKit.Button(root, "EndlessPromptArrow", 260, 120, home.closeEndlessHighlightStage2, 200, 100).gameObject;
		// The arrow starts hidden.
		home.endlessHighlightButtonDialog.SetActive(false);

		// Debug features: shown only in the Sandbox flavour (SettingsModel.enableDebugFeatures).
		GameObject debug = UiKit.Node(root, "DebugFeatures");
		UiKit.Button(debug.transform, "Test", -360, 850, home.playTestMode, 300);
		// The Test button and the version text both sit under DebugFeatures, so hiding that node
		// hides both. The production list is empty rather than null.
		home.debugFeatureParents = new GameObject[] { debug };
		home.productionFeatureParents = new GameObject[0];
		home.showVersionText = true;
		home.versionText = UiKit.Label(debug.transform, "VersionText", "", 0, -880);
	}

	/// <summary>
	/// The IAP dialog's offers: a buy button with its price for each product IAPController sells,
	/// and Restore. A completed purchase or restore closes the dialog; otherwise the result shows.
	/// </summary>
	static void BuildIAPOffers(AlertDialog dialog, Button opener) {
		Transform panel = dialog.dialogTransform;
		Text result = UiKit.Label(panel, "IAPResult", "", 0, -310);
		// Clears the last purchase message each time the NoAds button opens the dialog.
		opener.onClick.AddListener(() => result.text = "");
		float y = 280;
		// Buttons go down from y 280 in steps of 120, and Restore takes the next slot: with three
		// items at 280, 160 and 40, Restore sits at -80.
		foreach (IAPItem item in System.Enum.GetValues(typeof(IAPItem))) {
			// item is a fresh variable in each foreach iteration, so each button's lambda buys its
			// own product.
			Button buy = UiKit.Button(panel, "Buy" + item, 0, y, () => {
				MasterAudioModel.playButtonTap();
				// Reset on every tap. Once the already-owned callback sets it, a failure callback
				// for the same purchase keeps the OWNED ALREADY message instead of replacing it.
				bool duplicate = false;
				IAPController.instance.BuyProduct(item, () => dialog.hide(),
					() => { if (!duplicate) result.text = IAPController.instance.GetFailureInfo(); },
					() => { duplicate = true; result.text = item + " IS OWNED ALREADY"; });
			}, 600, 110);
			Text price = UiKit.Label(buy.transform, "Price" + item, "", 0, 0, 400);
			// The price is read at each opening, not when the scene is built.
			opener.onClick.AddListener(() => price.text = IAPController.instance.GetLocalizedPriceString(item));
			y -= 120;
		}
		UiKit.Button(panel, "Restore", 0, y, () => {
			MasterAudioModel.playButtonTap();
			// Success hides the dialog; failure shows the controller's failure text.
			IAPController.instance.RestorePurchases(() => dialog.hide(), () => result.text = IAPController.instance.GetFailureInfo());
		});
	}
}
