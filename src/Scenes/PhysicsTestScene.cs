using System.Collections.Generic;
using UnityEngine;
using Tether;

/// <summary>
/// The physics test scene of the level editor (the home screen's Test button, Sandbox only): the
/// game camera and effects, the editor's level object (LevelEditorOrganizer + LevelEditorController)
/// whose children are the level items, and TestControllerColorSwitch with the same mode
/// controllers as the game scene, a ball tester and a pause menu. The editor loads its level file
/// into the organizer, which sets the active mode to the editor's target mode; the test controller
/// then starts that mode, whose layout delegate lays the children out. A hit or the end goal
/// restarts the run.
/// </summary>
public static partial class SceneBuilders {
	/// <summary>The level the editor opens in the test scene.</summary>
	public const string PhysicsTestLevel = "Editor/physics-test";

	static void BuildPhysicsTest() {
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

		BuildEffects();

		GameObject balls = new GameObject("Balls");
		GameObject controllerObject = new GameObject("TestController");
		TestControllerColorSwitch test = controllerObject.AddComponent<TestControllerColorSwitch>();
		test.audioModel = GameAudio(controllerObject.transform);
		test.gameCamera = gameCamera;
		test.ballParent = balls.transform;
		test.ballTester = controllerObject.AddComponent<BallTestController>();
		test.ballTester.logTaps = true;

		Transform modeParent = new GameObject("Modes").transform;
		modeParent.SetParent(controllerObject.transform, false);
		List<GameModeController> modes = new List<GameModeController>();
		modes.Add(BuildClassicMode(modeParent));
		AddStarMode(modeParent, modes);
		AddRetroMode(modeParent, modes);
		AddSpringMode(modeParent, modes);
		AddSummerMode(modeParent, modes);
		AddWorldCupMode(modeParent, modes);
		AddLaunchMode(modeParent, modes);
		AddBrickMode(modeParent, modes);
		test.allModeControllers = modes.ToArray();

		// The editor's level: every catalog the modes use, and the level file in the editor.
		GameObject level = new GameObject("Level");
		LevelEditorOrganizer organizer = level.AddComponent<LevelEditorOrganizer>();
		organizer.layoutStyle = LevelLayoutStyle.StackVertical;
		organizer.allModes = test.allModeControllers;
		List<ObstacleCatalog> catalogs = new List<ObstacleCatalog>();
		foreach (GameModeController mode in modes) {
			foreach (GameObject prefab in mode.obstacleCatalogPrefabs ?? new GameObject[0]) {
				ObstacleCatalog catalog = prefab != null ? prefab.GetComponent<ObstacleCatalog>() : null;
				if (catalog != null && !catalogs.Contains(catalog)) {
					catalogs.Add(catalog);
				}
			}
		}
		organizer.catalogs = catalogs.ToArray();
		LevelEditorController editor = level.AddComponent<LevelEditorController>();
		editor.targetMode = AppModel.Mode.ClassicChallenge;
		editor.currentLevelFile = PhysicsTestLevel;
		editor.loadLevelLayout();
		test.obstacleParent = level;

		GameObject canvas = UiKit.Canvas("TestCanvas");
		Transform root = canvas.transform;
		UiKit.Button(root, "Pause", 440, 860, test.requestPauseGame, 160, 160);
		test.pauseMenu = UiKit.Dialog<AlertDialog>(root, "PauseMenu");
		Transform pause = test.pauseMenu.dialogTransform;
		UiKit.Label(pause, "PauseTitle", "PAUSED", 0, 400);
		UiKit.Button(pause, "Resume", 0, 100, test.requestUnpauseGame);
		UiKit.Button(pause, "PauseHome", 0, -100, () => test.exitGame(true));
	}
}
