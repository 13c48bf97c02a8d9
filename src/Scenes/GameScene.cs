using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Tether;

/// <summary>
/// The game scene: the camera with its boundaries, the level layout, the effects, the game
/// controller with its views (score, continue prompt, summary, pause menu) and the mode
/// controllers. The mode controllers sit inactive under "Modes"; the game controller clones the
/// first one that supports the active mode. The classic one comes first. Other modes add theirs
/// from their own files by implementing one of the partial methods AddStarMode ... AddBrickMode
/// (each adds its controller to the list; unimplemented ones cost nothing).
/// </summary>
public static partial class SceneBuilders {
	static partial void AddStarMode(Transform parent, List<GameModeController> modes);
	static partial void AddRetroMode(Transform parent, List<GameModeController> modes);
	static partial void AddSpringMode(Transform parent, List<GameModeController> modes);
	static partial void AddSummerMode(Transform parent, List<GameModeController> modes);
	static partial void AddWorldCupMode(Transform parent, List<GameModeController> modes);
	static partial void AddLaunchMode(Transform parent, List<GameModeController> modes);
	static partial void AddBrickMode(Transform parent, List<GameModeController> modes);

	/// <summary>Camera distance from the play plane z = 0: the view is about 6.5 units wide.</summary>
	const float GameCameraDepth = 10f;

	static void BuildGame() {
		ColorSwitchCamera gameCamera = BuildGameCamera();

		// The layout model starts before the game controller, which asks it for the level.
		GameObject obstacles = new GameObject("Obstacles");
		LevelLayoutModel layout = obstacles.AddComponent<LevelLayoutModel>();
		layout.catalogs = new ObstacleCatalog[0];
		layout.mCam = gameCamera;

		BuildEffects();

		GameObject balls = new GameObject("Balls");
		GameObject controllerObject = new GameObject("GameController");
		GameControllerColorSwitch game = controllerObject.AddComponent<GameControllerColorSwitch>();
		game.audioModel = GameAudio(controllerObject.transform);
		game.gameCamera = gameCamera;
		game.obstacleParent = obstacles;
		game.ballParent = balls.transform;
		game.debugFeatureParents = new GameObject[0];

		GameObject canvas = UiKit.Canvas("GameCanvas");
		Transform root = canvas.transform;
		game.timerView = BuildTimerView(root, game);
		game.gameContinueView = BuildContinueView(root);
		game.gameSummaryView = BuildSummaryView(root);

		game.pauseMenu = PauseMenu(root, game, game.requestUnpauseGame);

		game.allModeControllers = BuildModes(controllerObject.transform);
	}

	/// <summary>
	/// The camera, with the four screen edges as children (left, right, top, bottom) and the kill
	/// edges (left, right, top) that modes may turn on. The bottom edge kills.
	/// </summary>
	static ColorSwitchCamera BuildGameCamera() {
		Camera cam = UiKit.MainCamera(new Vector3(0, 0, -GameCameraDepth));
		ColorSwitchCamera gameCamera = cam.gameObject.AddComponent<ColorSwitchCamera>();
		gameCamera.moveDir = Vector3.up;
		gameCamera.useSmoothTarget = true;
		gameCamera.smoothTime = 0.25f;
		gameCamera.boundaries = new Transform[] {
			Edge(cam.transform, "BoundaryLeft", Vector2.left, false),
			Edge(cam.transform, "BoundaryRight", Vector2.right, false),
			Edge(cam.transform, "BoundaryTop", Vector2.up, false),
			Edge(cam.transform, "BoundaryBottom", Vector2.down, true),
		};
		gameCamera.killBoundaries = new Transform[] {
			Edge(cam.transform, "KillLeft", Vector2.left, true),
			Edge(cam.transform, "KillRight", Vector2.right, true),
			Edge(cam.transform, "KillTop", Vector2.up, true),
		};
		return gameCamera;
	}

	/// <summary>The pause menu: resume, or leave the game for home.</summary>
	static AlertDialog PauseMenu(Transform root, GameController game, UnityAction resume) {
		AlertDialog menu = UiKit.Dialog<AlertDialog>(root, "PauseMenu");
		UiKit.Button(menu.dialogTransform, "Resume", 0, 100, resume);
		UiKit.Button(menu.dialogTransform, "PauseHome", 0, -100, () => game.exitGame(true));
		return menu;
	}

	/// <summary>The mode controllers under a "Modes" child of controller, classic first.</summary>
	static GameModeController[] BuildModes(Transform controller) {
		Transform modeParent = new GameObject("Modes").transform;
		modeParent.SetParent(controller, false);
		List<GameModeController> modes = new List<GameModeController>();
		modes.Add(BuildClassicMode(modeParent));
		AddStarMode(modeParent, modes);
		AddRetroMode(modeParent, modes);
		AddSpringMode(modeParent, modes);
		AddSummerMode(modeParent, modes);
		AddWorldCupMode(modeParent, modes);
		AddLaunchMode(modeParent, modes);
		AddBrickMode(modeParent, modes);
		return modes.ToArray();
	}

	/// <summary>
	/// An inactive mode controller object named name under parent, for the given modes, with the
	/// shared ball prefab; the caller sets the rest.
	/// </summary>
	public static T NewModeController<T>(Transform parent, string name, params AppModel.Mode[] supported) where T : GameModeController {
		GameObject go = new GameObject(name);
		go.SetActive(false);
		go.transform.SetParent(parent, false);
		T mode = go.AddComponent<T>();
		mode.supportedModes = supported;
		mode.inputStyle = GameModeController.InputControlStyle.Tap;
		mode.ballPrefab = BallPrefab();
		mode.starSchedule = new StarScheduleEntry[0];
		return mode;
	}

	/// <summary>
	/// Classic: tap to jump through the stacked obstacles, endless and the challenge levels.
	/// </summary>
	static GameModeController BuildClassicMode(Transform parent) {
		GameModeController mode = NewModeController<GameModeController>(parent, "ClassicMode",
			AppModel.Mode.ClassicEndless, AppModel.Mode.ClassicChallenge);
		mode.obstacleCatalogPrefabs = new GameObject[] { ClassicCatalogPrefab() };
		mode.levelTitlePrefab = LevelTitlePrefab();
		ModeLevels(mode, AppModel.Mode.ClassicChallenge, "classic-easy-", "classic-medium-", "classic-hard-", "classic-hard-");
		return mode;
	}

	/// <summary>
	/// The mode's level layouts from the files Levels/&lt;easy&gt;N ... Levels/&lt;secret&gt;N, every
	/// slot levelMode's rules count filled; a mode without rules in this flavour gets its first
	/// easy level only.
	/// </summary>
	static void ModeLevels(GameModeController mode, AppModel.Mode levelMode, string easy, string medium, string hard, string secret) {
		ModeLevelCatalog levels = mode.gameObject.AddComponent<ModeLevelCatalog>();
		GameModeSettings.ModeRules rules = GameModeModel.Settings.getRules(levelMode);
		levels.easyLevels = LevelFiles(easy, rules != null ? rules.easyLevels : 1);
		levels.mediumLevels = LevelFiles(medium, rules != null ? rules.mediumLevels : 0);
		levels.hardLevels = LevelFiles(hard, rules != null ? rules.hardLevels : 0);
		levels.secretLevels = LevelFiles(secret, rules != null ? rules.secretLevels : 0);
	}

	/// <summary>
	/// count level layouts, cycling through the files Levels/&lt;prefix&gt;1, 2, ... that exist.
	/// </summary>
	public static TextAsset[] LevelFiles(string prefix, int count) {
		List<TextAsset> files = new List<TextAsset>();
		for (TextAsset file; (file = Resources.Load<TextAsset>("Levels/" + prefix + (files.Count + 1))) != null; ) {
			files.Add(file);
		}
		TextAsset[] levels = new TextAsset[files.Count > 0 ? count : 0];
		for (int i = 0; i < levels.Length; i++) {
			levels[i] = files[i % files.Count];
		}
		return levels;
	}

	/// <summary>
	/// A screen edge under the camera (the camera places it on the edge): a wall just outside the
	/// view on the side given by outward; a kill edge is a trigger that kills the ball.
	/// </summary>
	static Transform Edge(Transform cam, string name, Vector2 outward, bool kill) {
		GameObject go = new GameObject(name);
		go.layer = LayerModel.BoundaryLayer;
		go.transform.SetParent(cam, false);
		BoxCollider2D box = go.AddComponent<BoxCollider2D>();
		box.size = outward.x != 0 ? new Vector2(1, 40) : new Vector2(40, 1);
		box.offset = outward * 0.5f;
		box.isTrigger = kill;
		if (kill) {
			go.AddComponent<TriggerKill>();
		}
		return go.transform;
	}

	static ColorSwitchAudioModel GameAudio(Transform parent) {
		ColorSwitchAudioModel audio = parent.gameObject.AddComponent<ColorSwitchAudioModel>();
		audio.buttonTap = Sound(parent, "ButtonTap");
		audio.collectStar = Sound(parent, "CollectStar");
		audio.collectSwitch = Sound(parent, "CollectSwitch");
		audio.continueEffectStart = Sound(parent, "ContinueEffectStart");
		audio.continueReady = Sound(parent, "ContinueReady");
		audio.gameDoneComplete = Sound(parent, "GameDoneComplete");
		audio.hitObstacle = Sound(parent, "HitObstacle");
		return audio;
	}

	static AudioSource Sound(Transform parent, string name) {
		GameObject go = new GameObject(name);
		go.transform.SetParent(parent, false);
		AudioSource source = go.AddComponent<AudioSource>();
		source.clip = new AudioClip();
		source.playOnAwake = false;
		return source;
	}

	/// <summary>The effects: pooled balls, the explosion/implosion, the star burst.</summary>
	static void BuildEffects() {
		GameObject go = new GameObject("FX");
		FX fx = go.AddComponent<FX>();
		fx.ballPrefab = FxBallPrefab();
		fx.continueEffectPrefab = ContinueEffectPrefab();
		fx.warmupBalls = 48;
		GameObject explode = new GameObject("Explode");
		explode.transform.SetParent(go.transform, false);
		fx.explodeEffect = explode.AddComponent<BallExplodeEffect>();
		GameObject stars = new GameObject("StarBurst");
		stars.transform.SetParent(go.transform, false);
		fx.starEffect = stars.AddComponent<FireworkEffect>();
	}

	/// <summary>The score, its "+N" effects and the pause button.</summary>
	static GameTimerView BuildTimerView(Transform root, GameControllerColorSwitch game) {
		GameObject go = UiKit.Node(root, "TimerView");
		GameTimerView timer = go.AddComponent<GameTimerView>();
		timer.audioModel = go.AddComponent<TimerAudioModel>();
		timer.scoreParent = UiKit.Node(go.transform, "ScoreParent", 0, 820, 400, 160);
		timer.scoreTextParent = UiKit.Node(timer.scoreParent.transform, "ScoreText", 0, 0, 400, 160);
		timer.scoreSpriteParent = UiKit.Node(timer.scoreParent.transform, "ScoreSprites", 0, 0, 400, 160);
		timer.score = UiKit.Label(timer.scoreTextParent.transform, "Score", "0", 0, 0, 400, 160);
		// No digit sprites: the score always shows as text.
		timer.scoreSprites = new Image[0];
		timer.scoreAddPrefab = ScoreAddPrefab();
		timer.scoreAddSpritePrefab = ScoreAddSpritePrefab();
		timer.fxParent = UiKit.Node(go.transform, "ScoreFx").transform;
		timer.spriteParent = new GameObject("ScoreSpriteFx").transform;
		timer.pauseBtn = UiKit.Button(go.transform, "Pause", 440, 860, game.requestPauseGame, 160, 160).gameObject;
		return timer;
	}

	static GameContinueViewColorSwitch BuildContinueView(Transform root) {
		GameObject go = UiKit.Panel(root, "ContinueView").gameObject;
		GameContinueViewColorSwitch view = go.AddComponent<GameContinueViewColorSwitch>();
		view.countdownTime = 5;
		view.radialFill = UiKit.Node(go.transform, "ContinueRing", 0, 100, 300, 300).AddComponent<Image>();
		view.radialFill.raycastTarget = false;
		view.countdownText = UiKit.Label(go.transform, "ContinueCountdown", "", 0, 100, 300, 200);
		UiKit.Button(go.transform, "Continue", 0, -200, view.continueGame);
		UiKit.Button(go.transform, "NoThanks", 0, -400, view.cancel);
		go.SetActive(false);
		return view;
	}

	static GameSummaryViewColorSwitch BuildSummaryView(Transform root) {
		GameObject go = UiKit.Panel(root, "GameSummary").gameObject;
		go.AddComponent<CanvasGroup>();
		GameSummaryViewColorSwitch summary = go.AddComponent<GameSummaryViewColorSwitch>();
		summary.audioModel = go.AddComponent<SummaryAudioModel>();
		summary.background = go;
		summary.colorWin = new Color(0.2f, 0.8f, 0.3f);
		summary.colorLose = new Color(0.9f, 0.2f, 0.3f);

		summary.modeParent = UiKit.Node(go.transform, "SummaryLevel", 0, 500, 1080, 600);
		Transform level = summary.modeParent.transform;
		summary.modeNameBanner = UiKit.Node(level, "ModeBanner", 0, 0, 1000, 400).AddComponent<Image>();
		summary.modeNameBanner.raycastTarget = false;
		summary.modeLabel = UiKit.Label(level, "ModeLabel", "", 0, 150);
		summary.levelLabel = UiKit.Label(level, "LevelLabel", "", 0, 0);
		summary.didWinLabel = UiKit.Label(level, "ResultLabel", "", 0, -150);
		summary.retryBtn = UiKit.Button(level, "Retry", -240, -800, summary.restartGame).gameObject;
		summary.nextBtn = UiKit.Button(level, "Next", -240, -800, summary.newGame).gameObject;

		summary.endlessParent = UiKit.Node(go.transform, "SummaryEndless", 0, 500, 1080, 600);
		Transform endless = summary.endlessParent.transform;
		summary.scoreLabel = UiKit.Label(endless, "ScoreLabel", "", 0, 100);
		summary.highScoreLabel = UiKit.Label(endless, "BestLabel", "", 0, -150);
		UiKit.Button(endless, "Restart", -240, -800, summary.restartGame);

		summary.starLabel = UiKit.Label(go.transform, "StarsLabel", "", 0, 0);
		UiKit.Button(go.transform, "Exit", 240, -300, () => summary.exitGame(true));
		summary.rewardBtn = UiKit.Button(go.transform, "Video", 0, -550, summary.watchRewardVideo).gameObject;
		UiKit.Button(go.transform, "ViewStore", 0, -750, () => GameControllerColorSwitch.instance.viewStore());
		GameObject star = UiKit.Node(go.transform, "StarSprite", 0, 0, 40, 40);
		star.AddComponent<Image>().raycastTarget = false;
		star.SetActive(false);
		summary.starSpriteBase = star;
		go.SetActive(false);
		return summary;
	}
}
