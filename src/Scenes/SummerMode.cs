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

		ModeLevelCatalog levels = mode.gameObject.AddComponent<ModeLevelCatalog>();
		GameModeSettings.ModeRules rules = GameModeModel.Settings.getRules(AppModel.Mode.Summer);
		levels.easyLevels = LevelFiles("summer-easy-", rules.easyLevels);
		levels.mediumLevels = LevelFiles("summer-medium-", rules.mediumLevels);
		levels.hardLevels = LevelFiles("summer-hard-", rules.hardLevels);
		levels.secretLevels = LevelFiles("summer-hard-", rules.secretLevels);
		modes.Add(mode);
	}

	/// <summary>The ball of the mode: as the shared one, but a tap makes it float.</summary>
	static GameObject SummerBallPrefab() {
		return GamePrefab("SummerBall", () => {
			GameObject go = EngineLoop.NewPrefab("SummerBall");
			go.layer = LayerModel.BallsLayer;
			SpriteRenderer sprite = go.AddComponent<SpriteRenderer>();
			sprite.sprite = new Sprite();
			Rigidbody2D body = go.AddComponent<Rigidbody2D>();
			CircleCollider2D col = go.AddComponent<CircleCollider2D>();
			col.radius = 0.25f;
			ColorBall ball = go.AddComponent<ColorBall>();
			ball.sprite = sprite;
			ball.mRB = body;
			ball.mCol = col;
			ball.mTransform = go.transform;
			ball.tapState = ColorBall.BallState.Floating;
			return go;
		});
	}

	/// <summary>
	/// The sections (ring, bars and current also for endless; the turn only in levels), the start
	/// that sets the first gravity and camera direction, the end, and the best-score line (which
	/// the mode turns off).
	/// </summary>
	static GameObject SummerCatalogPrefab() {
		return GamePrefab("SummerCatalog", () => {
			GameObject go = EngineLoop.NewPrefab("SummerCatalog");
			ObstacleCatalog catalog = go.AddComponent<ObstacleCatalog>();
			catalog.obstacles = new CatalogEntry[] {
				Entry("OceanRing", OceanRingPrefab()),
				Entry("OceanBars", OceanBarsPrefab()),
				Entry("OceanCurrent", OceanCurrentPrefab()),
				Entry("GravityTurn", GravityTurnPrefab()),
			};
			catalog.collectibles = new CatalogEntry[0];
			catalog.gaps = new CatalogEntry[0];
			catalog.startPrefab = SummerStartPrefab();
			catalog.endPrefab = EndPrefab();
			catalog.highScorePrefab = HighScorePrefab();
			return go;
		});
	}

	/// <summary>The start: down gravity, no current, the camera tracking up from the ball.</summary>
	static GameObject SummerStartPrefab() {
		return GamePrefab("SummerStart", () => {
			LevelItemStartSummer item = ItemPrefab<LevelItemStartSummer>("Start", 4f);
			item.isSafe = true;
			item.endlessCanReverse = false;
			item.endlessAvailable = false;
			item.ballOffset = new Vector3(0, -1, 0);
			item.titleOffset = new Vector3(0, 1, 0);
			item.titleParent = SpriteChild(item.transform, "Title", item.titleOffset);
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

	/// <summary>A star in a section: trigger circle on the star, the visible item as a child.</summary>
	static Collectible OceanStar(Transform section, Vector3 localPos) {
		GameObject go = new GameObject("Star");
		go.transform.SetParent(section, false);
		go.transform.localPosition = localPos;
		Collectible star = go.AddComponent<Collectible>();
		star.spawnName = "Star";
		star.size = 0f;
		star.type = Collectible.Type.Star;
		star.endlessCanReverse = false;
		star.activeParticles = new ParticleSystem[0];
		star.item = SpriteChild(go.transform, "Item", Vector3.zero);
		star.sprite = star.item.GetComponent<SpriteRenderer>();
		CircleCollider2D col = go.AddComponent<CircleCollider2D>();
		col.radius = 0.35f;
		col.isTrigger = true;
		return star;
	}

	/// <summary>
	/// A four-colour switcher in a section; its trigger is a child on the obstacles layer, where a
	/// continue looks for switchers to clear.
	/// </summary>
	static Collectible OceanSwitcher(Transform section, Vector3 localPos) {
		GameObject go = new GameObject("Switcher");
		go.transform.SetParent(section, false);
		go.transform.localPosition = localPos;
		Collectible switcher = go.AddComponent<Collectible>();
		switcher.spawnName = "Switch4";
		switcher.size = 0f;
		switcher.type = Collectible.Type.ColorSwitch;
		switcher.colorTypes = fourColors;
		switcher.endlessCanReverse = false;
		switcher.activeParticles = new ParticleSystem[0];
		switcher.item = SpriteChild(go.transform, "Item", Vector3.zero);
		switcher.sprite = switcher.item.GetComponent<SpriteRenderer>();
		GameObject hit = new GameObject("Hit");
		hit.layer = LayerModel.ObstaclesLayer;
		hit.transform.SetParent(go.transform, false);
		CircleCollider2D col = hit.AddComponent<CircleCollider2D>();
		col.radius = 0.35f;
		col.isTrigger = true;
		hit.AddComponent<CollectibleTrigger>();
		return switcher;
	}

	/// <summary>A trigger box child of a section, centred at localPos.</summary>
	static GameObject TriggerBox(Transform section, string name, Vector3 localPos, Vector2 size) {
		GameObject go = new GameObject(name);
		go.transform.SetParent(section, false);
		go.transform.localPosition = localPos;
		BoxCollider2D box = go.AddComponent<BoxCollider2D>();
		box.size = size;
		box.isTrigger = true;
		return go;
	}

	/// <summary>A spinning ring of eight pieces with a star inside; a switcher above it.</summary>
	static GameObject OceanRingPrefab() {
		return GamePrefab("OceanRing", () => {
			LevelItemGravity section = OceanSection("OceanRing", 8f);
			GameObject ring = new GameObject("Ring");
			ring.transform.SetParent(section.transform, false);
			ring.transform.localPosition = new Vector3(0, 4, 0);
			for (int i = 0; i < 8; i++) {
				float angle = 22.5f + 45f * i;
				float rad = angle * Mathf.Deg2Rad;
				Piece(ring.transform, "Arc" + i, fourColors[i / 2], new Vector3(Mathf.Cos(rad), Mathf.Sin(rad), 0) * 2f,
					new Vector2(1.6f, 0.3f), angle + 90f);
			}
			ObstacleAnim<ObstacleAnimSpin>(ring, new Vector2(4f, 3.5f), new Vector2(3.2f, 2.8f), new Vector2(2.5f, 2f));
			OceanStar(section.transform, new Vector3(0, 4, 0));
			OceanSwitcher(section.transform, new Vector3(0, 7.2f, 0));
			return section.gameObject;
		});
	}

	/// <summary>A bar sliding from side to side, a star above it.</summary>
	static GameObject OceanBarsPrefab() {
		return GamePrefab("OceanBars", () => {
			LevelItemGravity section = OceanSection("OceanBars", 6f);
			GameObject bar = new GameObject("Bar");
			bar.transform.SetParent(section.transform, false);
			bar.transform.localPosition = new Vector3(0, 3, 0);
			for (int i = 0; i < 8; i++) {
				Piece(bar.transform, "Segment" + i, fourColors[i % 4], new Vector3(-5.6f + 1.6f * i, 0, 0), new Vector2(1.6f, 0.3f), 0);
			}
			ObstacleAnimMove move = ObstacleAnim<ObstacleAnimMove>(bar, new Vector2(5f, 4.5f), new Vector2(4f, 3.5f), new Vector2(3f, 2.5f));
			move.animMin = new Vector3(-3.2f, 3, 0);
			move.animMax = new Vector3(3.2f, 3, 0);
			move.animReflected = true;
			OceanStar(section.transform, new Vector3(0, 4.5f, 0));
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
			OceanStar(section.transform, new Vector3(0, 3, 0));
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
			OceanStar(section.transform, new Vector3(0, 3, 0));
			return section.gameObject;
		});
	}

	/// <summary>The splash of a jump: rides on the ball for half a second, then back to the pool.</summary>
	static GameObject WaterJumpPrefab() {
		return GamePrefab("WaterJump", () => {
			GameObject go = EngineLoop.NewPrefab("WaterJump");
			go.AddComponent<SpriteRenderer>().sprite = new Sprite();
			go.AddComponent<ParticleSystem>();
			go.AddComponent<FollowTrackedObject>().lifeTime = 0.5f;
			return go;
		});
	}

	/// <summary>The water backdrop; the mode turns it toward gravity.</summary>
	static GameObject OceanBackgroundPrefab() {
		return GamePrefab("OceanBackground", () => {
			GameObject go = EngineLoop.NewPrefab("OceanBackground");
			go.AddComponent<SpriteRenderer>().sprite = new Sprite();
			return go;
		});
	}

	/// <summary>The first-time hint, over the game and letting taps through, gone after 4 s.</summary>
	static GameObject OceanTutorialPrefab() {
		return GamePrefab("OceanTutorial", () => {
			GameObject go = EngineLoop.NewPrefab("OceanTutorial", typeof(RectTransform));
			((RectTransform)go.transform).sizeDelta = new Vector2(1080, 600);
			go.transform.localPosition = new Vector3(0, -300, 0);
			UiKit.Label(go.transform, "OceanTutorialText", "TAP LEFT OR RIGHT OF THE BALL TO SWIM THAT WAY", 0, 0);
			go.AddComponent<DisableFuse>().fuseTime = 4f;
			return go;
		});
	}
}
