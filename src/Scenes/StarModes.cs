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
		StarModeLevels(mode, "star", AppModel.Mode.Star);
		modes.Add(mode);
	}

	static partial void AddRetroMode(Transform parent, List<GameModeController> modes) {
		GameModeControllerRetro mode = NewModeController<GameModeControllerRetro>(parent, "RetroMode", AppModel.Mode.Retro, AppModel.Mode.RetroEndless);
		mode.obstacleCatalogPrefabs = new GameObject[] { ClassicCatalogPrefab() };
		mode.audioModel = mode.gameObject.AddComponent<ModeAudioModelRetro>();
		mode.audioModel.tapBall = Sound(mode.transform, "TapBall");
		StarModeLevels(mode, "retro", AppModel.Mode.Retro);
		modes.Add(mode);
	}

	static partial void AddSpringMode(Transform parent, List<GameModeController> modes) {
		GameModeControllerSpring mode = NewModeController<GameModeControllerSpring>(parent, "SpringMode", AppModel.Mode.Spring, AppModel.Mode.SpringEndless);
		mode.obstacleCatalogPrefabs = new GameObject[] { ClassicCatalogPrefab() };
		mode.audioModel = mode.gameObject.AddComponent<ModeAudioModelSpring>();
		mode.audioModel.tapBall = Sound(mode.transform, "TapBall");
		StarModeLevels(mode, "spring", AppModel.Mode.Spring);
		modes.Add(mode);
	}

	/// <summary>
	/// The level layouts Levels/&lt;prefix&gt;-&lt;difficulty&gt;-N, every slot the mode's rules
	/// count filled; a mode without rules in this flavour gets its first easy level only.
	/// </summary>
	static void StarModeLevels(GameModeController mode, string prefix, AppModel.Mode levelMode) {
		ModeLevelCatalog levels = mode.gameObject.AddComponent<ModeLevelCatalog>();
		GameModeSettings.ModeRules rules = GameModeModel.Settings.getRules(levelMode);
		levels.easyLevels = LevelFiles(prefix + "-easy-", rules != null ? rules.easyLevels : 1);
		levels.mediumLevels = LevelFiles(prefix + "-medium-", rules != null ? rules.mediumLevels : 0);
		levels.hardLevels = LevelFiles(prefix + "-hard-", rules != null ? rules.hardLevels : 0);
		levels.secretLevels = LevelFiles(prefix + "-secret-", rules != null ? rules.secretLevels : 0);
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
			GameObject go = EngineLoop.NewPrefab("StarCatalog");
			ObstacleCatalog catalog = go.AddComponent<ObstacleCatalog>();
			catalog.obstacles = new CatalogEntry[0];
			catalog.collectibles = new CatalogEntry[] { Entry("BigStar", BigStarPrefab()), Entry("StarLine", StarLinePrefab()) };
			catalog.gaps = new CatalogEntry[0];
			return go;
		});
	}

	/// <summary>A star collectible on the object go: trigger circle, the visible item as a child.</summary>
	static Collectible StarCollectible(GameObject go, string name) {
		Collectible star = go.AddComponent<Collectible>();
		star.spawnName = name;
		star.size = 0f;
		star.type = Collectible.Type.Star;
		star.activeParticles = new ParticleSystem[0];
		star.item = SpriteChild(go.transform, "Item", Vector3.zero);
		star.sprite = star.item.GetComponent<SpriteRenderer>();
		star.endlessCanReverse = false;
		CircleCollider2D col = go.AddComponent<CircleCollider2D>();
		col.radius = 0.35f;
		col.isTrigger = true;
		return star;
	}

	/// <summary>The big star of a star level: collecting it flags the level; once flagged it shows collected.</summary>
	static GameObject BigStarPrefab() {
		return GamePrefab("BigStar", () => {
			Collectible star = StarCollectible(EngineLoop.NewPrefab("BigStar"), "BigStar");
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
				GameObject star = new GameObject("Star");
				star.transform.SetParent(line.transform, false);
				star.transform.localPosition = new Vector3(0, (i - 1) * 1.2f, 0);
				StarCollectible(star, "Star");
			}
			return line.gameObject;
		});
	}

	/// <summary>The starry background the mode puts under the main camera.</summary>
	static GameObject StarBackgroundPrefab() {
		return GamePrefab("StarBackground", () => {
			GameObject go = EngineLoop.NewPrefab("StarBackground");
			go.AddComponent<SpriteRenderer>().sprite = new Sprite();
			GameObject field = new GameObject("Starfield");
			field.transform.SetParent(go.transform, false);
			field.AddComponent<ParticleSystem>();
			return go;
		});
	}

	/// <summary>
	/// The level title as the shared one (LevelTitlePrefab: backdrop, ten letters, three digits)
	/// plus, under "Canvas", the star icons the mode switches (stars-active, stars-collected).
	/// </summary>
	static GameObject StarTitlePrefab() {
		return GamePrefab("StarTitle", () => {
			GameObject go = EngineLoop.NewPrefab("StarTitle");
			ModeTitleView title = go.AddComponent<ModeTitleView>();
			title.sprites = new SpriteRenderer[] { SpriteChild(go.transform, "Backdrop", Vector3.zero).GetComponent<SpriteRenderer>() };
			Transform canvas = UiKit.Node(go.transform, "Canvas", 0, 0, 6, 2).transform;
			title.letters = new Text[10];
			for (int i = 0; i < title.letters.Length; i++) {
				title.letters[i] = UiKit.Label(canvas, "TitleLetter", "", -2.25f + 0.5f * i, 0.4f, 0.5f, 0.6f);
			}
			title.digits = new Text[3];
			for (int i = 0; i < title.digits.Length; i++) {
				title.digits[i] = UiKit.Label(canvas, "TitleDigit", "", -0.5f + 0.5f * i, -0.4f, 0.5f, 0.6f);
			}
			UiKit.Node(canvas, "stars-active", 1.5f, -0.4f, 0.5f, 0.5f).AddComponent<Image>().raycastTarget = false;
			UiKit.Node(canvas, "stars-collected", 1.5f, -0.4f, 0.5f, 0.5f).AddComponent<Image>().raycastTarget = false;
			return go;
		});
	}
}
