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
		ColorSwitchCamera gameCamera = BuildGameCamera();
		BuildEffects();

		GameObject balls = new GameObject("Balls");
		GameObject controllerObject = new GameObject("TestController");
		TestControllerColorSwitch test = controllerObject.AddComponent<TestControllerColorSwitch>();
		test.audioModel = GameAudio(controllerObject.transform);
		test.gameCamera = gameCamera;
		test.ballParent = balls.transform;
		test.ballTester = controllerObject.AddComponent<BallTestController>();
		test.ballTester.logTaps = true;
		test.allModeControllers = BuildModes(controllerObject.transform);

		// The editor's level: every catalog the modes use, and the level file in the editor.
		GameObject level = new GameObject("Level");
		LevelEditorOrganizer organizer = level.AddComponent<LevelEditorOrganizer>();
		organizer.layoutStyle = LevelLayoutStyle.StackVertical;
		organizer.allModes = test.allModeControllers;
		List<ObstacleCatalog> catalogs = new List<ObstacleCatalog>();
		foreach (GameModeController mode in test.allModeControllers) {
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
		test.pauseMenu = PauseMenu(root, test, test.requestUnpauseGame);
	}
}
