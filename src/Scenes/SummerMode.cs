using System.Collections.Generic;
using UnityEngine;
using Tether;

/// <summary>
/// The Summer (Ocean) mode controller of the game scene. The ball floats: a tap left or right of it
/// jumps against gravity to that side, leaving a water jump effect. Sections are chained by the
/// gravity layout; a section turned in the level file turns the track. Sections carry their own
/// stars, switchers and triggers: a gravity switch turns gravity (and the slide) and, with it, the
/// camera's tracking direction; a current carries the ball while it is inside.
/// </summary>
public static partial class SceneBuilders {
	static partial void AddSummerMode(Transform parent, List<GameModeController> modes) {
		GameModeControllerSummer mode = NewModeController<GameModeControllerSummer>(parent, "SummerMode", AppModel.Mode.Summer, AppModel.Mode.SummerEndless);
		mode.ballPrefab = SummerBallPrefab();
		mode.obstacleCatalogPrefabs = new GameObject[] { SummerCatalogPrefab() };
		mode.levelTitlePrefab = LevelTitlePrefab();
		mode.fxPrefabs = new GameObject[] { OceanBackgroundPrefab() };
		mode.audioModel = mode.gameObject.AddComponent<ModeAudioModelSummer>();
		mode.audioModel.tapBall = Sound(mode.transform, "TapBall");
		mode.jumpFXDefault = WaterJumpPrefab();
		mode.modeTutorialPrefab = OceanTutorialPrefab();
		GameObject canvas = GameObject.Find("GameCanvas");
		if (canvas != null) {
			mode.UIParent = canvas.transform;
		}
		ModeLevels(mode, AppModel.Mode.Summer, "summer-easy-", "summer-medium-", "summer-hard-", "summer-hard-");
		modes.Add(mode);
	}

	/// <summary>The ball of the mode: as the shared one, but a tap makes it float.</summary>
	static GameObject SummerBallPrefab() {
		return GamePrefab("SummerBall", () => {
			ColorBall ball = NewBall("SummerBall");
			ball.tapState = ColorBall.BallState.Floating;
			return ball.gameObject;
		});
	}

	/// <summary>
	/// The sections (ring, bars and current also for endless; the turn only in levels), the start
	/// that sets the first gravity and camera direction, the end, and the best-score line (which
	/// the mode turns off).
	/// </summary>
	static GameObject SummerCatalogPrefab() {
		return GamePrefab("SummerCatalog", () => {
			ObstacleCatalog catalog = CatalogPrefab("SummerCatalog");
			catalog.obstacles = new CatalogEntry[] {
				Entry("OceanRing", OceanRingPrefab()),
				Entry("OceanBars", OceanBarsPrefab()),
				Entry("OceanCurrent", OceanCurrentPrefab()),
				Entry("GravityTurn", GravityTurnPrefab()),
			};
			catalog.startPrefab = SummerStartPrefab();
			catalog.endPrefab = EndPrefab();
			catalog.highScorePrefab = HighScorePrefab();
			return catalog.gameObject;
		});
	}

	/// <summary>The start: down gravity, no current, the camera tracking up from the ball.</summary>
	static GameObject SummerStartPrefab() {
		return GamePrefab("SummerStart", () => {
			LevelItemStartSummer item = StartItem<LevelItemStartSummer>();
			item.gravityDirection = Vector2.down;
			item.gravityScale = 1f;
			item.slideDirection = Vector2.right;
			item.slideSpeed = 0f;
			item.cameraDirection = Vector2.up;
			item.cameraStartOffset = new Vector2(0, -1);
			return item.gameObject;
		});
	}

	/// <summary>A section root: its origin is its bottom and it reaches size units along its own up.</summary>
	static LevelItemGravity OceanSection(string name, float size) {
		LevelItemGravity section = ItemPrefab<LevelItemGravity>(name, size);
		section.isSafe = true;
		section.endlessForceSwitch = ColorModel.Preset.None;
		return section;
	}

	/// <summary>
	/// A four-colour switcher in a section; its trigger is a child on the obstacles layer, where a
	/// continue looks for switchers to clear.
	/// </summary>
	static Collectible OceanSwitcher(Transform section, Vector3 localPos) {
		GameObject go = Child(section, "Switcher", localPos);
		Collectible switcher = CollectibleOn<Collectible>(go, "Switch4", Collectible.Type.ColorSwitch, 0f);
		switcher.colorTypes = fourColors;
		GameObject hit = Child(go.transform, "Hit", Vector3.zero);
		hit.layer = LayerModel.ObstaclesLayer;
		AddTriggerCircle(hit, 0.35f);
		hit.AddComponent<CollectibleTrigger>();
		return switcher;
	}

	/// <summary>A trigger box child of a section, centred at localPos.</summary>
	static GameObject TriggerBox(Transform section, string name, Vector3 localPos, Vector2 size) {
		GameObject go = Child(section, name, localPos);
		AddTriggerBox(go, size);
		return go;
	}

	/// <summary>A spinning ring of eight pieces with a star inside; a switcher above it.</summary>
	static GameObject OceanRingPrefab() {
		return GamePrefab("OceanRing", () => {
			LevelItemGravity section = OceanSection("OceanRing", 8f);
			Ring(section.transform, new Vector3(0, 4, 0));
			StarChild(section.transform, "Star", new Vector3(0, 4, 0));
			OceanSwitcher(section.transform, new Vector3(0, 7.2f, 0));
			return section.gameObject;
		});
	}

	/// <summary>A bar sliding from side to side, a star above it.</summary>
	static GameObject OceanBarsPrefab() {
		return GamePrefab("OceanBars", () => {
			LevelItemGravity section = OceanSection("OceanBars", 6f);
			Bar(section.transform, 3f);
			StarChild(section.transform, "Star", new Vector3(0, 4.5f, 0));
			return section.gameObject;
		});
	}

	/// <summary>A band of current across the section pushing to its right, a star in it.</summary>
	static GameObject OceanCurrentPrefab() {
		return GamePrefab("OceanCurrent", () => {
			LevelItemGravity section = OceanSection("OceanCurrent", 6f);
			section.endlessCanReverse = false;
			TriggerSwitchCurrent current = TriggerBox(section.transform, "Current", new Vector3(0, 3, 0), new Vector2(8f, 2f)).AddComponent<TriggerSwitchCurrent>();
			current.slideDirection = Vector2.right;
			current.slideSpeed = 1.5f;
			current.disableOnExit = true;
			StarChild(section.transform, "Star", new Vector3(0, 3, 0));
			return section.gameObject;
		});
	}

	/// <summary>
	/// A corner: a gravity switch and a camera tracking zone around its start point turn gravity to
	/// the section's down and the camera to its up, so the section's turn in the level file turns
	/// the play. A star further on. Levels only (endless never turns sections).
	/// </summary>
	static GameObject GravityTurnPrefab() {
		return GamePrefab("GravityTurn", () => {
			LevelItemGravity section = OceanSection("GravityTurn", 4f);
			section.endlessAvailable = false;
			section.endlessCanReverse = false;
			TriggerSwitchGravity gravity = TriggerBox(section.transform, "GravitySwitch", Vector3.zero, new Vector2(4f, 4f)).AddComponent<TriggerSwitchGravity>();
			gravity.gravityDirection = Vector2.down;
			gravity.gravityScale = 1f;
			gravity.slideDirection = Vector2.right;
			gravity.slideSpeed = 0f;
			TriggerCameraTracking tracking = TriggerBox(section.transform, "CameraTurn", Vector3.zero, new Vector2(4f, 4f)).AddComponent<TriggerCameraTracking>();
			tracking.direction = Vector2.up;
			StarChild(section.transform, "Star", new Vector3(0, 3, 0));
			return section.gameObject;
		});
	}

	/// <summary>The splash of a jump: rides on the ball for half a second, then back to the pool.</summary>
	static GameObject WaterJumpPrefab() {
		return GamePrefab("WaterJump", () => {
			GameObject go = EngineLoop.NewPrefab("WaterJump");
			go.AddComponent<FollowTrackedObject>().lifeTime = 0.5f;
			return go;
		});
	}

	/// <summary>The water backdrop; the mode turns it toward gravity.</summary>
	static GameObject OceanBackgroundPrefab() {
		return GamePrefab("OceanBackground", () => EngineLoop.NewPrefab("OceanBackground"));
	}

	/// <summary>The first-time hint over the game, gone after 4 s.</summary>
	static GameObject OceanTutorialPrefab() {
		return GamePrefab("OceanTutorial", () => {
			GameObject go = EngineLoop.NewPrefab("OceanTutorial", typeof(RectTransform));
			go.AddComponent<DisableFuse>().fuseTime = 4f;
			return go;
		});
	}
}
