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
		ModeLevels(mode, AppModel.Mode.Launch, "launch-easy-", "launch-medium-", "launch-hard-", "launch-hard-");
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
		ModeLevels(mode, AppModel.Mode.Brick, "brick-easy-", "brick-medium-", "brick-hard-", "brick-hard-");
		modes.Add(mode);
	}

	// ---------------------------------------------------------------- Launch

	/// <summary>Start and end, the two sections (also for endless) and the fireball spawner.</summary>
	static GameObject LaunchCatalogPrefab() {
		return GamePrefab("LaunchCatalog", () => {
			ObstacleCatalog catalog = CatalogPrefab("LaunchCatalog");
			catalog.obstacles = new CatalogEntry[] {
				Entry("LaunchRing", LaunchRingPrefab()),
				Entry("LaunchBars", LaunchBarsPrefab()),
			};
			catalog.collectibles = new CatalogEntry[] { Entry("FireballSpawner", FireballSpawnerPrefab()) };
			catalog.startPrefab = StartPrefab();
			catalog.endPrefab = EndPrefab();
			return catalog.gameObject;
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
		section.obstacleParent = Child(section.transform, "Obstacles", Vector3.zero);
		section.targetNode = Child(section.transform, "Target", new Vector3(0, size, 0)).transform;
		section.targetNodePrefab = LaunchNodePrefab();
		return section;
	}

	/// <summary>A spinning ring of eight pieces around one star, the target 8 units up.</summary>
	static GameObject LaunchRingPrefab() {
		return GamePrefab("LaunchRing", () => {
			LevelItemLaunch section = LaunchSection("LaunchRing", 8f);
			Ring(section.obstacleParent.transform, new Vector3(0, 4, 0));
			section.collectStar = StarChild(section.transform, "Star", new Vector3(0, 4, 0));
			return section.gameObject;
		});
	}

	/// <summary>A sliding bar with a row of three stars blinking out one after another.</summary>
	static GameObject LaunchBarsPrefab() {
		return GamePrefab("LaunchBars", () => {
			LevelItemLaunch section = LaunchSection("LaunchBars", 6f);
			Bar(section.obstacleParent.transform, 3f);
			section.collectStars = new Collectible[] {
				StarChild(section.transform, "Star1", new Vector3(0, 1.5f, 0)),
				StarChild(section.transform, "Star2", new Vector3(0, 4.5f, 0)),
				StarChild(section.transform, "Star3", new Vector3(0, 5.5f, 0)),
			};
			return section.gameObject;
		});
	}

	/// <summary>The visible node placed on a section's target.</summary>
	static GameObject LaunchNodePrefab() {
		return GamePrefab("LaunchNode", () => SpritePrefab("LaunchNode"));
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
			AddTriggerCircle(go, 0.3f);
			go.AddComponent<CollectibleTrigger>();
			go.AddComponent<DisableFuse>().fuseTime = 4f;
			return go;
		});
	}

	// ---------------------------------------------------------------- Brick

	/// <summary>The start, the brick and the boundary wall; no end (breaking every brick wins).</summary>
	static GameObject BrickCatalogPrefab() {
		return GamePrefab("BrickCatalog", () => {
			ObstacleCatalog catalog = CatalogPrefab("BrickCatalog");
			catalog.obstacles = new CatalogEntry[] {
				Entry("Brick", BrickPrefab()),
				Entry("BrickWall", BrickWallPrefab()),
			};
			catalog.startPrefab = StartPrefab();
			return catalog.gameObject;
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
			ColorBall ball = NewBall("BrickBall");
			ball.gameObject.AddComponent<ObstacleDamageModel>().damage = 1;
			return ball.gameObject;
		});
	}

	/// <summary>A powerup left by a broken brick: a trigger circle and its sprite as the item.</summary>
	static GameObject BrickPowerupPrefab() {
		return GamePrefab("BrickPowerup", () => {
			CollectiblePowerup powerup = CollectibleOn<CollectiblePowerup>(EngineLoop.NewPrefab("BrickPowerup"), "BrickPowerup", Collectible.Type.BrickPowerupGrow, 0f);
			AddTriggerCircle(powerup.gameObject, 0.15f);
			return powerup.gameObject;
		});
	}
}
