using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Tether;

/// <summary>
/// The Star, Retro and Spring mode controllers of the game scene. Star plays the classic obstacles
/// with its own items: a starry background under the camera, titles with the star icons, the big
/// star of every fourth level (shown faded once collected), the secret level's star count and, in
/// endless, lines of stars dropped by its schedule. Retro and Spring (Sandbox only) play the
/// classic obstacles with their own tap sound.
/// </summary>
public static partial class SceneBuilders {
	static partial void AddStarMode(Transform parent, List<GameModeController> modes) {
		GameModeControllerStar mode = NewModeController<GameModeControllerStar>(parent, "StarMode", AppModel.Mode.Star, AppModel.Mode.StarEndless);
		mode.obstacleCatalogPrefabs = new GameObject[] { ClassicCatalogPrefab(), StarCatalogPrefab() };
		mode.levelTitlePrefab = StarTitlePrefab();
		mode.audioModel = mode.gameObject.AddComponent<ModeAudioModelStar>();
		mode.audioModel.tapBall = Sound(mode.transform, "TapBall");
		mode.starBackground = StarBackgroundPrefab();
		mode.prefabsToWarmup = new GameObject[] { StarCollectedPrefab() };
		mode.replaceSecretLevelStars = StarCollectedPrefab();
		// A line of stars right after the start of each run, then two more every ten stars.
		mode.endlessStarSchedule = new EndlessStarScheduleEntry[] { StarDrop(0, 1), StarDrop(10, 2) };
		ModeLevels(mode, AppModel.Mode.Star, "star-easy-", "star-medium-", "star-hard-", "star-secret-");
		modes.Add(mode);
	}

	static partial void AddRetroMode(Transform parent, List<GameModeController> modes) {
		GameModeControllerRetro mode = NewModeController<GameModeControllerRetro>(parent, "RetroMode", AppModel.Mode.Retro, AppModel.Mode.RetroEndless);
		mode.obstacleCatalogPrefabs = new GameObject[] { ClassicCatalogPrefab() };
		mode.audioModel = mode.gameObject.AddComponent<ModeAudioModelRetro>();
		mode.audioModel.tapBall = Sound(mode.transform, "TapBall");
		ModeLevels(mode, AppModel.Mode.Retro, "retro-easy-", "retro-medium-", "retro-hard-", "retro-secret-");
		modes.Add(mode);
	}

	static partial void AddSpringMode(Transform parent, List<GameModeController> modes) {
		GameModeControllerSpring mode = NewModeController<GameModeControllerSpring>(parent, "SpringMode", AppModel.Mode.Spring, AppModel.Mode.SpringEndless);
		mode.obstacleCatalogPrefabs = new GameObject[] { ClassicCatalogPrefab() };
		mode.audioModel = mode.gameObject.AddComponent<ModeAudioModelSpring>();
		mode.audioModel.tapBall = Sound(mode.transform, "TapBall");
		ModeLevels(mode, AppModel.Mode.Spring, "spring-easy-", "spring-medium-", "spring-hard-", "spring-secret-");
		modes.Add(mode);
	}

	/// <summary>An endless schedule entry: its star line may drop repeats times each time the spawned stars pass a multiple of modulus (0: once a run).</summary>
	static EndlessStarScheduleEntry StarDrop(int modulus, int repeats) {
		EndlessStarScheduleEntry entry = (EndlessStarScheduleEntry)Activator.CreateInstance(typeof(EndlessStarScheduleEntry), true);
		entry.starModulus = modulus;
		entry.repeats = repeats;
		entry.prefab = StarLinePrefab();
		return entry;
	}

	/// <summary>The Star mode's own items, beside the classic catalog: the big star and the star line.</summary>
	static GameObject StarCatalogPrefab() {
		return GamePrefab("StarCatalog", () => {
			ObstacleCatalog catalog = CatalogPrefab("StarCatalog");
			catalog.collectibles = new CatalogEntry[] { Entry("BigStar", BigStarPrefab()), Entry("StarLine", StarLinePrefab()) };
			return catalog.gameObject;
		});
	}

	/// <summary>The big star of a star level: collecting it flags the level; once flagged it shows collected.</summary>
	static GameObject BigStarPrefab() {
		return GamePrefab("BigStar", () => {
			Collectible star = CollectiblePrefab("BigStar", Collectible.Type.Star, 0f);
			star.levelFlag = ProgressModel.LevelStatus.Star;
			star.replaceIfCollected = StarCollectedPrefab();
			return star.gameObject;
		});
	}

	/// <summary>
	/// The collected look of a star, shown faded in its place: a sprite only, nothing to collect
	/// and no item of its own to spawn.
	/// </summary>
	static GameObject StarCollectedPrefab() {
		return GamePrefab("StarCollected", () => {
			Collectible ghost = ItemPrefab<Collectible>("StarCollected", 0f);
			ghost.type = Collectible.Type.Star;
			ghost.collectCount = 0;
			ghost.activeParticles = new ParticleSystem[0];
			ghost.endlessCanReverse = false;
			ghost.sprite = ghost.gameObject.AddComponent<SpriteRenderer>();
			ghost.sprite.sprite = new Sprite();
			return ghost.gameObject;
		});
	}

	/// <summary>Three stars one above the other on the ball's path, dropped by the endless schedule.</summary>
	static GameObject StarLinePrefab() {
		return GamePrefab("StarLine", () => {
			LevelItem line = ItemPrefab<LevelItem>("StarLine", 4f);
			line.endlessCanReverse = false;
			line.endlessAvailable = false;
			line.endlessForceStar = false;
			for (int i = 0; i < 3; i++) {
				StarChild(line.transform, "Star", new Vector3(0, (i - 1) * 1.2f, 0));
			}
			return line.gameObject;
		});
	}

	/// <summary>The starry background the mode puts under the main camera.</summary>
	static GameObject StarBackgroundPrefab() {
		return GamePrefab("StarBackground", () => EngineLoop.NewPrefab("StarBackground"));
	}

	/// <summary>
	/// The level title as the shared one (LevelTitlePrefab: backdrop, ten letters, three digits)
	/// plus, under "Canvas", the star icons the mode switches (stars-active, stars-collected).
	/// </summary>
	static GameObject StarTitlePrefab() {
		return GamePrefab("StarTitle", () => {
			ModeTitleView title = TitlePrefab("StarTitle");
			Transform canvas = title.transform.Find("Canvas");
			UiKit.Node(canvas, "stars-active", 1.5f, -0.4f, 0.5f, 0.5f).AddComponent<Image>().raycastTarget = false;
			UiKit.Node(canvas, "stars-collected", 1.5f, -0.4f, 0.5f, 0.5f).AddComponent<Image>().raycastTarget = false;
			return title.gameObject;
		});
	}
}
