using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Tether;

/// <summary>
/// The mode select scene: the mode list (one row per mode the rules offer, the new-mode highlight,
/// the overall total), the level list of a level mode (rows of four level tiles, spacers, group
/// headers, header buttons, the mode's endless row, the unlock-by-video view) and the reset dialog.
/// </summary>
public static partial class SceneBuilders {
	static GameObject levelRowPrefab;
	static GameObject levelSpacerPrefab;
	static GameObject levelHeaderPrefab;
	static GameObject secretRevealFxPrefab;

	static readonly Color[] modeBannerColors = {
		new Color(0.2f, 0.8f, 0.9f), new Color(1f, 0.85f, 0.1f), new Color(0.95f, 0.2f, 0.5f), new Color(0.55f, 0.25f, 0.95f)
	};

	static void BuildModeSelect() {
		UiKit.MainCamera(new Vector3(0, 0, -10));
		Transform root = UiKit.Canvas("Canvas").transform;

		// The mode list is the controller's own object: it is hidden while a level list shows.
		GameObject modes = UiKit.Node(root, "ModeList");
		GameModeSelectController select = modes.AddComponent<GameModeSelectController>();
		UiKit.Button(modes.transform, "Back", -420, 850, select.exit, 160, 160);
		select.totalCounter = UiKit.Label(modes.transform, "TotalCounter", "", 0, 720);

		GameObject list = UiKit.Node(modes.transform, "Modes", 0, 0, 1080, 1400);
		list.AddComponent<VerticalLayoutGroup>();
		select.gameModeParent = list.transform;
		int row = 0;
		foreach (AppModel.Mode mode in AppModel.getActiveModes()) {
			if (GameModeModel.Settings.getRules(mode) != null) {
				ModeRow(list.transform, mode, -row * select.modeRowHeight);
				row++;
			}
		}
		// Sits beside the rows: it finds the newest mode's row among its siblings.
		UiKit.Node(list.transform, "NewModeBadge", 350, 0, 300, 80).AddComponent<HighlightNewMode>();
		select.endSpacers = new Transform[] { UiKit.Node(list.transform, "EndSpacer", 0, 0, 1080, 200).transform };

		// Debug features: resetting wipes the player's progress, so only the Sandbox flavour shows it.
		GameObject debug = UiKit.Node(modes.transform, "DebugFeatures");
		UiKit.Button(debug.transform, "ResetProgress", 360, 850, select.requestResetProgress, 300);
		select.debugFeatureParents = new GameObject[] { debug };

		select.levelSelect = BuildLevelSelect(root);
		// A level mode whose endless variant is in the list too (Star and StarEndless, ClassicChallenge
		// and ClassicEndless) hands its level list a row that plays that endless mode.
		foreach (GameModeSelectView view in list.GetComponentsInChildren<GameModeSelectView>()) {
			Transform endless = list.transform.Find(view.modeID.ToString().Replace("Challenge", "") + "Endless");
			if (endless != null) {
				view.endlessRow = EndlessRow(select.levelSelect.levelParent, endless.GetComponent<GameModeSelectView>().modeID, 0);
				view.endlessRow.SetActive(false);
			}
		}
		select.deleteDialog = ResetProgressDialog(root, select.confirmResetProgress, select.confirmResetAchievements, select.confirmResetAll);
	}

	/// <summary>A mode row: the name, and a stats child (levels done / total and percent, or the best score) that the new-mode highlight hides.</summary>
	static void ModeRow(Transform parent, AppModel.Mode mode, float y) {
		GameObject row = UiKit.Node(parent, mode.ToString(), 0, y, 1000, 180);
		row.AddComponent<Image>();
		GameModeSelectView view = row.AddComponent<GameModeSelectView>();
		view.modeID = mode;
		view.color = modeBannerColors[((int)mode) % modeBannerColors.Length];
		view.modeName = UiKit.Label(row.transform, "ModeName", "", -250, 0, 500);
		GameObject stats = UiKit.Node(row.transform, "Stats", 250, 0, 500, 180);
		view.levelCount = UiKit.Label(stats.transform, "LevelCount", "", 0, 30, 500, 60);
		view.levelPct = UiKit.Label(stats.transform, "LevelPct", "", 0, -30, 500, 60);
		row.AddComponent<Button>().onClick.AddListener(view.playMode);
	}

	/// <summary>The level list panel, hidden until a level mode is picked.</summary>
	static GameModeLevelSelectController BuildLevelSelect(Transform root) {
		GameObject panel = UiKit.Node(root, "LevelSelect");
		GameModeLevelSelectController levels = panel.AddComponent<GameModeLevelSelectController>();

		levels.titleBG = UiKit.Panel(panel.transform, "Header", 0, 760, 1080, 400);
		Transform header = levels.titleBG.transform;
		levels.title = UiKit.Label(header, "ModeTitle", "", 0, 90);
		levels.levelDone = UiKit.Label(header, "LevelsDone", "", -120, 0, 200);
		levels.levelMax = UiKit.Label(header, "LevelsMax", "", 120, 0, 200);
		UiKit.Button(panel.transform, "LevelsBack", -420, 850, levels.hide, 160, 160);

		// One button per LevelDifficulty up to Endless, in enum order: each scrolls to its group.
		string[] headerNames = { "EasyHeader", "MediumHeader", "HardHeader", "SecretHeader", "EndlessHeader" };
		levels.headerBtns = new GameObject[headerNames.Length];
		for (int i = 0; i < headerNames.Length; i++) {
			int diff = i;
			levels.headerBtns[i] = UiKit.Button(header, headerNames[i], -400 + i * 200, -120, () => levels.scrollToHeader(diff), 180, 100).gameObject;
		}
		levels.bannerColors = new Color[] { Color.green, Color.yellow, Color.red, new Color(0.6f, 0.2f, 0.9f), Color.cyan };
		levels.showEndlessFirst = false;

		GameObject view = UiKit.Node(panel.transform, "LevelView", 0, -200, 1080, 1500);
		GameObject table = UiKit.Node(view.transform, "Levels", 0, 0, 1080, 1500);
		levels.gridLayout = table.AddComponent<GridLayoutGroup>();
		levels.levelParent = table.transform;
		levels.bottomSpacers = new Transform[] { UiKit.Node(table.transform, "BottomSpacer", 0, 0, 1080, 200).transform };
		levels.prefabParent = UiKit.Node(panel.transform, "Pool", 0, 0, 0, 0).transform;

		levels.levelRowPrefab = LevelRowPrefab();
		levels.levelSpacerPrefab = LevelSpacerPrefab();
		levels.groupHeaderPrefab = LevelHeaderPrefab();
		levels.secretRevealFxPrefab = SecretRevealFxPrefab();

		// The offer to unlock a level by watching a video.
		GameObject unlock = UiKit.Panel(panel.transform, "UnlockView").gameObject;
		GameUnlockViewColorSwitch unlockView = unlock.AddComponent<GameUnlockViewColorSwitch>();
		UiKit.Button(unlock.transform, "WatchVideo", -220, -200, unlockView.confirm);
		UiKit.Button(unlock.transform, "CancelUnlock", 220, -200, unlockView.cancel);
		unlock.SetActive(false);
		levels.gameUnlockView = unlockView;

		panel.SetActive(false);
		return levels;
	}

	/// <summary>Four level tiles; each tile's button calls LevelSelectLevelView.playLevel.</summary>
	static GameObject LevelRowPrefab() {
		if (levelRowPrefab != null) {
			return levelRowPrefab;
		}
		levelRowPrefab = EngineLoop.NewPrefab("LevelRow", typeof(RectTransform));
		((RectTransform)levelRowPrefab.transform).sizeDelta = new Vector2(1080, 240);
		LevelSelectLevelView[] slots = new LevelSelectLevelView[4];
		for (int i = 0; i < slots.Length; i++) {
			GameObject slot = UiKit.Node(levelRowPrefab.transform, "Level", (i - 1.5f) * 250, 0, 220, 220);
			LevelSelectLevelView tile = slot.AddComponent<LevelSelectLevelView>();
			tile.bg = slot.AddComponent<Image>();
			tile.levelLabel = UiKit.Label(slot.transform, "LevelLabel", "", 0, 0, 200, 100);
			tile.lockIcon = UiKit.Label(slot.transform, "Lock", "LOCKED", 0, 0, 200, 100).gameObject;
			tile.unlockableIcon = UiKit.Label(slot.transform, "Unlockable", "VIDEO UNLOCK", 0, 0, 200, 100).gameObject;
			tile.doneCheck = UiKit.Label(slot.transform, "Done", "DONE", 0, -70, 200, 60).gameObject;
			tile.starIcon = UiKit.Label(slot.transform, "StarLevel", "STAR", 0, 0, 200, 100).gameObject;
			tile.colorLocked = Color.gray;
			tile.colorUnlockable = new Color(1f, 0.6f, 0.1f);
			tile.colorUnlocked = Color.white;
			tile.colorDone = Color.green;
			tile.scaler = tile.unlockableIcon.AddComponent<AnimAutoScale>();
			tile.scaler.animMin = Vector3.one * 0.9f;
			tile.scaler.animMax = Vector3.one * 1.1f;
			tile.scaler.enabled = false;
			tile.unlockableColorAnim = slot.AddComponent<AnimAutoColorGradient>();
			tile.unlockableColorAnim.graphics = new Graphic[] { tile.bg };
			tile.unlockableColorAnim.gradient = new Gradient();
			tile.unlockableColorAnim.enabled = false;
			slot.AddComponent<Button>().onClick.AddListener(tile.playLevel);
			slot.AddComponent<LevelButtonName>().label = tile.levelLabel;
			slots[i] = tile;
		}
		levelRowPrefab.AddComponent<HorizontalLayoutGroup>();
		levelRowPrefab.AddComponent<LevelSelectLevelRow>().slots = slots;
		return levelRowPrefab;
	}

	static GameObject LevelSpacerPrefab() {
		if (levelSpacerPrefab == null) {
			levelSpacerPrefab = EngineLoop.NewPrefab("LevelSpacer", typeof(RectTransform));
			((RectTransform)levelSpacerPrefab.transform).sizeDelta = new Vector2(1080, 40);
		}
		return levelSpacerPrefab;
	}

	/// <summary>The header above a difficulty group: its name on a banner of the group's colour.</summary>
	static GameObject LevelHeaderPrefab() {
		if (levelHeaderPrefab != null) {
			return levelHeaderPrefab;
		}
		levelHeaderPrefab = EngineLoop.NewPrefab("GroupHeader", typeof(RectTransform));
		((RectTransform)levelHeaderPrefab.transform).sizeDelta = new Vector2(1080, 120);
		GameLevelGroupView group = levelHeaderPrefab.AddComponent<GameLevelGroupView>();
		group.background = levelHeaderPrefab.AddComponent<Image>();
		group.title = UiKit.Label(levelHeaderPrefab.transform, "GroupTitle", "", 0, 0, 1000, 100);
		return levelHeaderPrefab;
	}

	/// <summary>The effect on a secret level as it is revealed; it hands itself back to the pool.</summary>
	static GameObject SecretRevealFxPrefab() {
		if (secretRevealFxPrefab == null) {
			secretRevealFxPrefab = EngineLoop.NewPrefab("SecretRevealFX", typeof(RectTransform));
			secretRevealFxPrefab.AddComponent<DisableFuse>().fuseTime = 1f;
		}
		return secretRevealFxPrefab;
	}

	/// <summary>The reset dialog of the mode lists: progress, achievements or both.</summary>
	static AlertDialog ResetProgressDialog(Transform root, UnityAction progress, UnityAction achievements, UnityAction all) {
		AlertDialog dialog = UiKit.Dialog<AlertDialog>(root, "ResetDialog");
		Transform panel = dialog.dialogTransform;
		UiKit.Button(panel, "ConfirmResetProgress", 0, 200, progress);
		UiKit.Button(panel, "ConfirmResetAchievements", 0, 0, achievements);
		UiKit.Button(panel, "ConfirmResetAll", 0, -200, all);
		UiKit.Button(panel, "CancelReset", 0, -400, () => { MasterAudioModel.playButtonTap(); dialog.hide(); });
		return dialog;
	}
}

/// <summary>
/// Names a level tile after the level it shows ("Level7", from its label), so the player's `press`
/// can pick a level; the tiles are pooled and get their level at run time.
/// </summary>
public class LevelButtonName : MonoBehaviour {
	public Text label;

	void LateUpdate() {
		string wanted = "Level" + label.text;
		if (gameObject.name != wanted) {
			gameObject.name = wanted;
		}
	}
}
