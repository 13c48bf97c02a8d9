using System.Collections.Generic;
using UnityEngine;
using Tether;

/// <summary>
/// The Launch and Brick mode controllers of the game scene. Launch chains sections upward: each
/// has coloured obstacles, a star (or a row of stars) that blinks out once the ball enters it, and
/// a target node at its top; a fireball spawner item fires pooled fireballs in from the screen
/// sides. Brick lays bricks and boundary walls where the level file puts them; the first tap
/// launches a sliding ball that damages the bricks it touches, and a broken brick may leave a
/// powerup.
/// </summary>
public static partial class SceneBuilders {
	static partial void AddLaunchMode(Transform parent, List<GameModeController> modes) {
		GameModeControllerLaunch mode = NewModeController<GameModeControllerLaunch>(parent, "LaunchMode", AppModel.Mode.Launch, AppModel.Mode.LaunchEndless);
		mode.obstacleCatalogPrefabs = new GameObject[] { LaunchCatalogPrefab() };
		mode.levelTitlePrefab = LevelTitlePrefab();
		LaunchBrickLevels(mode, "launch", AppModel.Mode.Launch);
		modes.Add(mode);
	}

	static partial void AddBrickMode(Transform parent, List<GameModeController> modes) {
		GameModeControllerBrick mode = NewModeController<GameModeControllerBrick>(parent, "BrickMode", AppModel.Mode.Brick);
		mode.ballPrefab = BrickBallPrefab();
		mode.obstacleCatalogPrefabs = new GameObject[] { BrickCatalogPrefab() };
		mode.levelTitlePrefab = LevelTitlePrefab();
		mode.showTitleEnd = false;
		mode.powerupPrefab = BrickPowerupPrefab().GetComponent<CollectiblePowerup>();
		mode.powerupSprites = new Sprite[Collectible.Type.BrickPowerupReset - Collectible.Type.BrickPowerupGrow + 1];
		for (int i = 0; i < mode.powerupSprites.Length; i++) {
			mode.powerupSprites[i] = new Sprite();
			mode.powerupSprites[i].name = ((Collectible.Type)((int)Collectible.Type.BrickPowerupGrow + i)).ToString();
		}
		LaunchBrickLevels(mode, "brick", AppModel.Mode.Brick);
		modes.Add(mode);
	}

	/// <summary>The layouts Levels/&lt;prefix&gt;-&lt;difficulty&gt;-N, every slot of the mode's rules filled.</summary>
	static void LaunchBrickLevels(GameModeController mode, string prefix, AppModel.Mode levelMode) {
		ModeLevelCatalog levels = mode.gameObject.AddComponent<ModeLevelCatalog>();
		GameModeSettings.ModeRules rules = GameModeModel.Settings.getRules(levelMode);
		levels.easyLevels = LevelFiles(prefix + "-easy-", rules.easyLevels);
		levels.mediumLevels = LevelFiles(prefix + "-medium-", rules.mediumLevels);
		levels.hardLevels = LevelFiles(prefix + "-hard-", rules.hardLevels);
		levels.secretLevels = LevelFiles(prefix + "-hard-", rules.secretLevels);
	}

	// ---------------------------------------------------------------- Launch

	/// <summary>Start and end, the two sections (also for endless) and the fireball spawner.</summary>
	static GameObject LaunchCatalogPrefab() {
		return GamePrefab("LaunchCatalog", () => {
			GameObject go = EngineLoop.NewPrefab("LaunchCatalog");
			ObstacleCatalog catalog = go.AddComponent<ObstacleCatalog>();
			catalog.obstacles = new CatalogEntry[] {
				Entry("LaunchRing", LaunchRingPrefab()),
				Entry("LaunchBars", LaunchBarsPrefab()),
			};
			catalog.collectibles = new CatalogEntry[] { Entry("FireballSpawner", FireballSpawnerPrefab()) };
			catalog.gaps = new CatalogEntry[0];
			catalog.startPrefab = StartPrefab();
			catalog.endPrefab = EndPrefab();
			return go;
		});
	}

	/// <summary>
	/// A section root of the given size: its origin is its bottom, "Obstacles" holds the coloured
	/// pieces, "Target" at its top holds the visible launch node.
	/// </summary>
	static LevelItemLaunch LaunchSection(string name, float size) {
		LevelItemLaunch section = ItemPrefab<LevelItemLaunch>(name, size);
		section.endlessForceSwitch = ColorModel.Preset.None;
		section.endlessCanReverse = false;
		GameObject obstacles = new GameObject("Obstacles");
		obstacles.transform.SetParent(section.transform, false);
		section.obstacleParent = obstacles;
		GameObject target = new GameObject("Target");
		target.transform.SetParent(section.transform, false);
		target.transform.localPosition = new Vector3(0, size, 0);
		section.targetNode = target.transform;
		section.targetNodePrefab = LaunchNodePrefab();
		return section;
	}

	/// <summary>A star inside a section: trigger circle on the star, the visible item as a child.</summary>
	static Collectible LaunchStar(Transform section, string name, Vector3 localPos) {
		GameObject go = new GameObject(name);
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

	/// <summary>A spinning ring of eight pieces around one star, the target 8 units up.</summary>
	static GameObject LaunchRingPrefab() {
		return GamePrefab("LaunchRing", () => {
			LevelItemLaunch section = LaunchSection("LaunchRing", 8f);
			GameObject ring = new GameObject("Ring");
			ring.transform.SetParent(section.obstacleParent.transform, false);
			ring.transform.localPosition = new Vector3(0, 4, 0);
			for (int i = 0; i < 8; i++) {
				float angle = 22.5f + 45f * i;
				float rad = angle * Mathf.Deg2Rad;
				Piece(ring.transform, "Arc" + i, fourColors[i / 2], new Vector3(Mathf.Cos(rad), Mathf.Sin(rad), 0) * 2f,
					new Vector2(1.6f, 0.3f), angle + 90f);
			}
			ObstacleAnim<ObstacleAnimSpin>(ring, new Vector2(4f, 3.5f), new Vector2(3.2f, 2.8f), new Vector2(2.5f, 2f));
			section.collectStar = LaunchStar(section.transform, "Star", new Vector3(0, 4, 0));
			return section.gameObject;
		});
	}

	/// <summary>A sliding bar with a row of three stars blinking out one after another.</summary>
	static GameObject LaunchBarsPrefab() {
		return GamePrefab("LaunchBars", () => {
			LevelItemLaunch section = LaunchSection("LaunchBars", 6f);
			GameObject bar = new GameObject("Bar");
			bar.transform.SetParent(section.obstacleParent.transform, false);
			bar.transform.localPosition = new Vector3(0, 3, 0);
			for (int i = 0; i < 8; i++) {
				Piece(bar.transform, "Segment" + i, fourColors[i % 4], new Vector3(-5.6f + 1.6f * i, 0, 0), new Vector2(1.6f, 0.3f), 0);
			}
			ObstacleAnimMove move = ObstacleAnim<ObstacleAnimMove>(bar, new Vector2(5f, 4.5f), new Vector2(4f, 3.5f), new Vector2(3f, 2.5f));
			move.animMin = new Vector3(-3.2f, 3, 0);
			move.animMax = new Vector3(3.2f, 3, 0);
			move.animReflected = true;
			section.collectStars = new Collectible[] {
				LaunchStar(section.transform, "Star1", new Vector3(0, 1.5f, 0)),
				LaunchStar(section.transform, "Star2", new Vector3(0, 4.5f, 0)),
				LaunchStar(section.transform, "Star3", new Vector3(0, 5.5f, 0)),
			};
			return section.gameObject;
		});
	}

	/// <summary>The visible node placed on a section's target.</summary>
	static GameObject LaunchNodePrefab() {
		return GamePrefab("LaunchNode", () => {
			GameObject go = EngineLoop.NewPrefab("LaunchNode");
			go.AddComponent<SpriteRenderer>().sprite = new Sprite();
			return go;
		});
	}

	/// <summary>A size-0 item that fires pooled fireballs in from the screen sides.</summary>
	static GameObject FireballSpawnerPrefab() {
		return GamePrefab("FireballSpawner", () => {
			BallisticSpawner spawner = ItemPrefab<BallisticSpawner>("FireballSpawner", 0f);
			spawner.type = Collectible.Type.PhoenixFireball;
			spawner.endlessCanReverse = false;
			spawner.activeParticles = new ParticleSystem[0];
			spawner.prefab = FireballPrefab();
			spawner.fireTimeStart = 2.5f;
			spawner.delayAfterCollect = 5f;
			return spawner.gameObject;
		});
	}

	/// <summary>
	/// A fireball: a straight-flying body with a trigger that reports to its spawner; listed as a
	/// level item, and back in the pool 4 s after it was fired.
	/// </summary>
	static GameObject FireballPrefab() {
		return GamePrefab("Fireball", () => {
			LevelItem fireball = ItemPrefab<LevelItem>("Fireball", 0f);
			fireball.endlessCanReverse = false;
			GameObject go = fireball.gameObject;
			go.AddComponent<SpriteRenderer>().sprite = new Sprite();
			Rigidbody2D body = go.AddComponent<Rigidbody2D>();
			body.gravityScale = 0f;
			CircleCollider2D col = go.AddComponent<CircleCollider2D>();
			col.radius = 0.3f;
			col.isTrigger = true;
			go.AddComponent<CollectibleTrigger>();
			go.AddComponent<DisableFuse>().fuseTime = 4f;
			return go;
		});
	}

	// ---------------------------------------------------------------- Brick

	/// <summary>The start, the brick and the boundary wall; no end (breaking every brick wins).</summary>
	static GameObject BrickCatalogPrefab() {
		return GamePrefab("BrickCatalog", () => {
			GameObject go = EngineLoop.NewPrefab("BrickCatalog");
			ObstacleCatalog catalog = go.AddComponent<ObstacleCatalog>();
			catalog.obstacles = new CatalogEntry[] {
				Entry("Brick", BrickPrefab()),
				Entry("BrickWall", BrickWallPrefab()),
			};
			catalog.collectibles = new CatalogEntry[0];
			catalog.gaps = new CatalogEntry[0];
			catalog.startPrefab = StartPrefab();
			return go;
		});
	}

	/// <summary>
	/// A brick root with its sprite child carrying the solid box and LevelItemCollider on the
	/// obstacles layer (hiding the sprite lets the ball through).
	/// </summary>
	static LevelItemBrick BrickRoot(string name, Vector2 boxSize) {
		LevelItemBrick brick = ItemPrefab<LevelItemBrick>(name, 0f);
		brick.endlessCanReverse = false;
		GameObject sprite = SpriteChild(brick.transform, "Sprite", Vector3.zero);
		sprite.layer = LayerModel.ObstaclesLayer;
		sprite.AddComponent<BoxCollider2D>().size = boxSize;
		sprite.AddComponent<LevelItemCollider>().parent = brick;
		brick.sprite = sprite.GetComponent<SpriteRenderer>();
		brick.breakSprites = new Sprite[0];
		return brick;
	}

	/// <summary>A brick that takes three hits, showing a cracked sprite after each of the first two.</summary>
	static GameObject BrickPrefab() {
		return GamePrefab("Brick", () => {
			LevelItemBrick brick = BrickRoot("Brick", new Vector2(1f, 0.4f));
			brick.hitsMax = 3;
			brick.breakSprites = new Sprite[3];
			for (int i = 0; i < brick.breakSprites.Length; i++) {
				brick.breakSprites[i] = new Sprite();
				brick.breakSprites[i].name = "brick-hits-" + i;
			}
			brick.sprite.sprite = brick.breakSprites[0];
			return brick.gameObject;
		});
	}

	/// <summary>A boundary wall, 1x1 before the level file scales it; never breaks.</summary>
	static GameObject BrickWallPrefab() {
		return GamePrefab("BrickWall", () => {
			LevelItemBrick wall = BrickRoot("BrickWall", Vector2.one);
			wall.isBoundary = true;
			return wall.gameObject;
		});
	}

	/// <summary>The brick mode's ball: the player's ball with an ObstacleDamageModel of one hit.</summary>
	static GameObject BrickBallPrefab() {
		return GamePrefab("BrickBall", () => {
			GameObject go = EngineLoop.NewPrefab("BrickBall");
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
			go.AddComponent<ObstacleDamageModel>().damage = 1;
			return go;
		});
	}

	/// <summary>A powerup left by a broken brick: a trigger circle and its sprite as the item.</summary>
	static GameObject BrickPowerupPrefab() {
		return GamePrefab("BrickPowerup", () => {
			CollectiblePowerup powerup = ItemPrefab<CollectiblePowerup>("BrickPowerup", 0f);
			powerup.type = Collectible.Type.BrickPowerupGrow;
			powerup.endlessCanReverse = false;
			powerup.activeParticles = new ParticleSystem[0];
			powerup.item = SpriteChild(powerup.transform, "Item", Vector3.zero);
			powerup.sprite = powerup.item.GetComponent<SpriteRenderer>();
			CircleCollider2D col = powerup.gameObject.AddComponent<CircleCollider2D>();
			col.radius = 0.15f;
			col.isTrigger = true;
			return powerup.gameObject;
		});
	}
}
