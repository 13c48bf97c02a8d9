using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Tether;

/// <summary>
/// The game scene's prefabs in their plainest form: the ball, the classic level items (start, end,
/// star, switchers, gaps, high-score line, obstacles made of coloured pieces) and the effects.
/// Each is built once and kept until the engine drops its prefabs.
/// </summary>
public static partial class SceneBuilders {
	static readonly Dictionary<string, GameObject> gamePrefabs = new Dictionary<string, GameObject>();

	/// <summary>The cached prefab of that name, built by build when missing or destroyed.</summary>
	public static GameObject GamePrefab(string name, Func<GameObject> build) {
		GameObject prefab;
		if (!gamePrefabs.TryGetValue(name, out prefab) || prefab == null) {
			prefab = build();
			gamePrefabs[name] = prefab;
		}
		return prefab;
	}

	static readonly ColorModel.Preset[] fourColors = { ColorModel.Preset.Blue, ColorModel.Preset.Gold, ColorModel.Preset.Pink, ColorModel.Preset.Purple };

	/// <summary>The player's ball: ColorBall, Rigidbody2D, CircleCollider2D and a sprite.</summary>
	public static GameObject BallPrefab() {
		return GamePrefab("Ball", () => NewBall("Ball").gameObject);
	}

	/// <summary>A ball prefab named name as the player's; modes add their own touches.</summary>
	static ColorBall NewBall(string name) {
		GameObject go = EngineLoop.NewPrefab(name);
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
		return ball;
	}

	/// <summary>
	/// The classic catalog: the three obstacles for endless and levels, star and switchers, the
	/// gaps, the high-score line, start and end.
	/// </summary>
	public static GameObject ClassicCatalogPrefab() {
		return GamePrefab("ClassicCatalog", () => {
			ObstacleCatalog catalog = CatalogPrefab("ClassicCatalog");
			catalog.obstacles = new CatalogEntry[] {
				Entry("CircleObstacle", CirclePrefab()),
				Entry("BarObstacle", BarPrefab()),
				Entry("CrossObstacle", CrossPrefab()),
			};
			catalog.collectibles = new CatalogEntry[] {
				Entry("Star", StarPrefab()),
				Entry("Switch4", SwitcherPrefab("Switch4", fourColors)),
				Entry("Switch3", SwitcherPrefab("Switch3", new ColorModel.Preset[] { ColorModel.Preset.Random3 })),
			};
			catalog.gaps = new CatalogEntry[] {
				Entry("gap-small", GapPrefab("gap-small", 1f)),
				Entry("gap", GapPrefab("gap", 2f)),
				Entry("gap-big", GapPrefab("gap-big", 3f)),
			};
			catalog.startPrefab = StartPrefab();
			catalog.endPrefab = EndPrefab();
			catalog.collectStarPrefab = StarPrefab();
			catalog.highScorePrefab = HighScorePrefab();
			catalog.switch4Prefab = SwitcherPrefab("Switch4", fourColors);
			catalog.switch3Prefab = SwitcherPrefab("Switch3", new ColorModel.Preset[] { ColorModel.Preset.Random3 });
			return catalog.gameObject;
		});
	}

	/// <summary>An empty catalog prefab: no obstacles, collectibles or gaps until the caller sets them.</summary>
	static ObstacleCatalog CatalogPrefab(string name) {
		ObstacleCatalog catalog = EngineLoop.NewPrefab(name).AddComponent<ObstacleCatalog>();
		catalog.obstacles = new CatalogEntry[0];
		catalog.collectibles = new CatalogEntry[0];
		catalog.gaps = new CatalogEntry[0];
		return catalog;
	}

	static CatalogEntry Entry(string name, GameObject prefab) {
		CatalogEntry entry = new CatalogEntry();
		entry.name = name;
		entry.prefab = prefab;
		return entry;
	}

	/// <summary>A level item prefab root of the given type and size.</summary>
	public static T ItemPrefab<T>(string name, float size) where T : LevelItem {
		GameObject go = EngineLoop.NewPrefab(name);
		T item = go.AddComponent<T>();
		item.spawnName = name;
		item.size = size;
		return item;
	}

	/// <summary>An empty child object at localPos.</summary>
	public static GameObject Child(Transform parent, string name, Vector3 localPos) {
		GameObject go = new GameObject(name);
		go.transform.SetParent(parent, false);
		go.transform.localPosition = localPos;
		return go;
	}

	/// <summary>A plain child object with a blank sprite.</summary>
	public static GameObject SpriteChild(Transform parent, string name, Vector3 localPos) {
		GameObject go = Child(parent, name, localPos);
		go.AddComponent<SpriteRenderer>().sprite = new Sprite();
		return go;
	}

	/// <summary>A prefab named name with a blank sprite.</summary>
	static GameObject SpritePrefab(string name) {
		GameObject go = EngineLoop.NewPrefab(name);
		go.AddComponent<SpriteRenderer>().sprite = new Sprite();
		return go;
	}

	/// <summary>A trigger box of the given size on go.</summary>
	static BoxCollider2D AddTriggerBox(GameObject go, Vector2 size) {
		BoxCollider2D box = go.AddComponent<BoxCollider2D>();
		box.size = size;
		box.isTrigger = true;
		return box;
	}

	/// <summary>A trigger circle of the given radius on go.</summary>
	static CircleCollider2D AddTriggerCircle(GameObject go, float radius) {
		CircleCollider2D col = go.AddComponent<CircleCollider2D>();
		col.radius = radius;
		col.isTrigger = true;
		return col;
	}

	/// <summary>
	/// A coloured piece of an obstacle: sprite, trigger box and ColorObstacle on the obstacles
	/// layer, turned by angle degrees.
	/// </summary>
	public static ColorObstacle Piece(Transform parent, string name, ColorModel.Preset color, Vector3 localPos, Vector2 size, float angle) {
		GameObject go = SpriteChild(parent, name, localPos);
		go.layer = LayerModel.ObstaclesLayer;
		go.transform.localEulerAngles = new Vector3(0, 0, angle);
		AddTriggerBox(go, size);
		ColorObstacle piece = go.AddComponent<ColorObstacle>();
		piece.colorType = color;
		piece.sprite = go.GetComponent<SpriteRenderer>();
		return piece;
	}

	/// <summary>An endless obstacle: forced switcher before it (or a gap), a star in it.</summary>
	static LevelItem ObstacleRoot(string name, float size, float firstLevel, ColorModel.Preset forceSwitch) {
		LevelItem item = ItemPrefab<LevelItem>(name, size);
		item.endlessStartEnd = new Vector2(firstLevel, -1);
		item.endlessForceSwitch = forceSwitch;
		item.endlessForceStar = true;
		return item;
	}

	static T ObstacleAnim<T>(GameObject go, Vector2 easy, Vector2 medium, Vector2 hard) where T : ObstacleAnimBase {
		T anim = go.AddComponent<T>();
		anim.cycleTimeEasy = easy;
		anim.cycleTimeMed = medium;
		anim.cycleTimeHard = hard;
		return anim;
	}

	/// <summary>A ring of eight pieces, a quarter of each colour, spinning about its centre.</summary>
	static GameObject CirclePrefab() {
		return GamePrefab("CircleObstacle", () => {
			LevelItem item = ObstacleRoot("CircleObstacle", 6f, 0, ColorModel.Preset.Random);
			Ring(item.transform, Vector3.zero);
			return item.gameObject;
		});
	}

	/// <summary>The spinning ring of eight pieces (radius 2) centred at localPos under parent.</summary>
	static GameObject Ring(Transform parent, Vector3 localPos) {
		GameObject ring = Child(parent, "Ring", localPos);
		for (int i = 0; i < 8; i++) {
			float angle = 22.5f + 45f * i;
			float rad = angle * Mathf.Deg2Rad;
			Piece(ring.transform, "Arc" + i, fourColors[i / 2], new Vector3(Mathf.Cos(rad), Mathf.Sin(rad), 0) * 2f,
				new Vector2(1.6f, 0.3f), angle + 90f);
		}
		ObstacleAnim<ObstacleAnimSpin>(ring, new Vector2(4f, 3.5f), new Vector2(3.2f, 2.8f), new Vector2(2.5f, 2f));
		return ring;
	}

	/// <summary>A line of eight pieces across the view, sliding from side to side.</summary>
	static GameObject BarPrefab() {
		return GamePrefab("BarObstacle", () => {
			LevelItem item = ObstacleRoot("BarObstacle", 4f, 0, ColorModel.Preset.None);
			Bar(item.transform, 0.5f);
			return item.gameObject;
		});
	}

	/// <summary>The sliding line of eight pieces at height y under parent.</summary>
	static GameObject Bar(Transform parent, float y) {
		GameObject bar = Child(parent, "Bar", new Vector3(0, y, 0));
		for (int i = 0; i < 8; i++) {
			Piece(bar.transform, "Segment" + i, fourColors[i % 4], new Vector3(-5.6f + 1.6f * i, 0, 0), new Vector2(1.6f, 0.3f), 0);
		}
		ObstacleAnimMove move = ObstacleAnim<ObstacleAnimMove>(bar, new Vector2(5f, 4.5f), new Vector2(4f, 3.5f), new Vector2(3f, 2.5f));
		move.animMin = new Vector3(-3.2f, y, 0);
		move.animMax = new Vector3(3.2f, y, 0);
		move.animReflected = true;
		return bar;
	}

	/// <summary>A cross of four arms, one of each colour, turning beside the ball's path.</summary>
	static GameObject CrossPrefab() {
		return GamePrefab("CrossObstacle", () => {
			LevelItem item = ObstacleRoot("CrossObstacle", 5f, 2, ColorModel.Preset.Random);
			GameObject cross = Child(item.transform, "Cross", new Vector3(-1.6f, 0, 0));
			for (int i = 0; i < 4; i++) {
				float rad = 90f * i * Mathf.Deg2Rad;
				Piece(cross.transform, "Arm" + i, fourColors[i], new Vector3(Mathf.Cos(rad), Mathf.Sin(rad), 0) * 0.95f,
					new Vector2(1.9f, 0.3f), 90f * i);
			}
			ObstacleAnim<ObstacleAnimSpin>(cross, new Vector2(3.5f, 3f), new Vector2(3f, 2.5f), new Vector2(2.2f, 1.8f));
			return item.gameObject;
		});
	}

	/// <summary>A collectible prefab: trigger circle on the root, the visible item as a child.</summary>
	static Collectible CollectiblePrefab(string name, Collectible.Type type, float size) {
		Collectible item = CollectibleOn<Collectible>(EngineLoop.NewPrefab(name), name, type, size);
		AddTriggerCircle(item.gameObject, 0.35f);
		return item;
	}

	/// <summary>A collectible of type T on go with the visible item as a child; the caller adds its trigger.</summary>
	static T CollectibleOn<T>(GameObject go, string name, Collectible.Type type, float size) where T : Collectible {
		T item = go.AddComponent<T>();
		item.spawnName = name;
		item.size = size;
		item.type = type;
		item.activeParticles = new ParticleSystem[0];
		item.item = SpriteChild(go.transform, "Item", Vector3.zero);
		item.sprite = item.item.GetComponent<SpriteRenderer>();
		item.endlessCanReverse = false;
		return item;
	}

	/// <summary>A star child named name at localPos: trigger circle on the star, the visible item as a child.</summary>
	static Collectible StarChild(Transform parent, string name, Vector3 localPos) {
		GameObject go = Child(parent, name, localPos);
		Collectible star = CollectibleOn<Collectible>(go, "Star", Collectible.Type.Star, 0f);
		AddTriggerCircle(go, 0.35f);
		return star;
	}

	/// <summary>A star: size 0, so the layout puts it in the middle of the next obstacle.</summary>
	static GameObject StarPrefab() {
		return GamePrefab("Star", () => CollectiblePrefab("Star", Collectible.Type.Star, 0f).gameObject);
	}

	/// <summary>A colour switcher offering the given colours; a safe place to continue from.</summary>
	static GameObject SwitcherPrefab(string name, ColorModel.Preset[] colors) {
		return GamePrefab(name, () => {
			Collectible item = CollectiblePrefab(name, Collectible.Type.ColorSwitch, 2f);
			item.colorTypes = colors;
			item.isSafe = true;
			return item.gameObject;
		});
	}

	static GameObject GapPrefab(string name, float size) {
		return GamePrefab(name, () => ItemPrefab<LevelItem>(name, size).gameObject);
	}

	/// <summary>The line drawn where the best score was reached.</summary>
	static GameObject HighScorePrefab() {
		return GamePrefab("HighScore", () => {
			LevelItem item = ItemPrefab<LevelItem>("HighScore", 1f);
			item.endlessCanReverse = false;
			SpriteChild(item.transform, "Line", Vector3.zero);
			return item.gameObject;
		});
	}

	/// <summary>The start: the ball rests 1 unit below its centre; safe to continue from.</summary>
	static GameObject StartPrefab() {
		return GamePrefab("Start", () => StartItem<LevelItemStart>().gameObject);
	}

	/// <summary>A start item of type T as the classic one; modes set their own extras.</summary>
	static T StartItem<T>() where T : LevelItemStart {
		T item = ItemPrefab<T>("Start", 4f);
		item.isSafe = true;
		item.endlessCanReverse = false;
		item.endlessAvailable = false;
		item.ballOffset = new Vector3(0, -1, 0);
		item.titleOffset = new Vector3(0, 1, 0);
		item.titleParent = SpriteChild(item.transform, "Title", item.titleOffset);
		return item;
	}

	/// <summary>The end of a level: crossing its goal line completes the level.</summary>
	static GameObject EndPrefab() {
		return GamePrefab("End", () => EndItem<TriggerEndGoal>("End", "FinishLine", new Vector2(10f, 0.5f)).gameObject);
	}

	/// <summary>An end item named name: a sprite child lineName with a trigger box of goalSize and a TGoal on it.</summary>
	static LevelItemEnd EndItem<TGoal>(string name, string lineName, Vector2 goalSize) where TGoal : MonoBehaviour {
		LevelItemEnd item = ItemPrefab<LevelItemEnd>(name, 4f);
		item.endlessCanReverse = false;
		item.endlessAvailable = false;
		item.finishLine = SpriteChild(item.transform, lineName, Vector3.zero).transform;
		AddTriggerBox(item.finishLine.gameObject, goalSize);
		item.finishLine.gameObject.AddComponent<TGoal>();
		return item;
	}

	/// <summary>An effect ball: sprite, 3D body (falls under gravity) and a 2 s fuse.</summary>
	static GameObject FxBallPrefab() {
		return GamePrefab("FxBall", () => {
			GameObject go = SpritePrefab("FxBall");
			go.AddComponent<Rigidbody>();
			go.AddComponent<DisableFuse>();
			return go;
		});
	}

	/// <summary>The glow on a continued ball until its first tap.</summary>
	static GameObject ContinueEffectPrefab() {
		return GamePrefab("ContinueEffect", () => EngineLoop.NewPrefab("ContinueEffect"));
	}

	/// <summary>A floating "+N" text.</summary>
	static GameObject ScoreAddPrefab() {
		return GamePrefab("ScoreAdd", () => {
			GameObject go = EngineLoop.NewPrefab("ScoreAdd", typeof(RectTransform));
			Text text = go.AddComponent<Text>();
			text.raycastTarget = false;
			return go;
		});
	}

	/// <summary>A floating "+N" made of a plus sprite and a value sprite.</summary>
	static GameObject ScoreAddSpritePrefab() {
		return GamePrefab("ScoreAddSprite", () => {
			GameObject go = EngineLoop.NewPrefab("ScoreAddSprite");
			ScoreAddSpriteView view = go.AddComponent<ScoreAddSpriteView>();
			view.plusSprite = SpriteChild(go.transform, "Plus", new Vector3(-0.3f, 0, 0)).GetComponent<SpriteRenderer>();
			view.valueSprite = SpriteChild(go.transform, "Value", new Vector3(0.3f, 0, 0)).GetComponent<SpriteRenderer>();
			view.sprites = new Sprite[13];
			for (int i = 0; i < view.sprites.Length; i++) {
				view.sprites[i] = new Sprite();
			}
			return go;
		});
	}

	/// <summary>
	/// The level title laid over the start and end items: a sprite backdrop and, on a "Canvas"
	/// child, one text per letter of the mode name (ten slots) and the three level digits.
	/// </summary>
	public static GameObject LevelTitlePrefab() {
		return GamePrefab("LevelTitle", () => TitlePrefab("LevelTitle").gameObject);
	}

	/// <summary>A level title prefab named name as LevelTitlePrefab's; modes add their own pieces under "Canvas".</summary>
	static ModeTitleView TitlePrefab(string name) {
		GameObject go = EngineLoop.NewPrefab(name);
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
		return title;
	}
}
