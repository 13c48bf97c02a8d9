using UnityEngine;
using UnityEngine.UI;
using Tether;

/// <summary>
/// The endless mode select scene: one row per endless mode the rules offer, with its best score,
/// and the reset dialog.
/// </summary>
public static partial class SceneBuilders {
	static void BuildEndlessSelect() {
		UiKit.MainCamera(new Vector3(0, 0, -10));
		Transform root = UiKit.Canvas("Canvas").transform;
		GameModeEndlessSelectController endless = new GameObject("EndlessSelectController").AddComponent<GameModeEndlessSelectController>();

		UiKit.Button(root, "Back", -420, 850, endless.exit, 160, 160);

		GameObject list = UiKit.Node(root, "EndlessModes", 0, 0, 1080, 1400);
		list.AddComponent<VerticalLayoutGroup>();
		endless.gameModeParent = list.transform;
		int row = 0;
		foreach (AppModel.Mode mode in AppModel.getActiveModes()) {
			if (GameModeModel.Settings.getRules(mode) != null && GameModeModel.isEndless(mode)) {
				EndlessRow(list.transform, mode, -row * endless.modeRowHeight);
				row++;
			}
		}
		endless.endSpacers = new Transform[] { UiKit.Node(list.transform, "EndSpacer", 0, 0, 1080, 200).transform };

		// Debug features: resetting wipes the player's progress, so only the Sandbox flavour shows it.
		GameObject debug = UiKit.Node(root, "DebugFeatures");
		UiKit.Button(debug.transform, "ResetProgress", 360, 850, endless.requestResetProgress, 300);
		endless.debugFeatureParents = new GameObject[] { debug };

		endless.deleteDialog = ResetProgressDialog(root, endless.confirmResetProgress, endless.confirmResetAchievements, endless.confirmResetAll);
	}

	/// <summary>An endless mode row: name and best score; the button plays the mode.</summary>
	static GameObject EndlessRow(Transform parent, AppModel.Mode mode, float y) {
		GameObject row = UiKit.Node(parent, mode.ToString(), 0, y, 1000, 180);
		row.AddComponent<Image>();
		GameModeEndlessSelectView view = row.AddComponent<GameModeEndlessSelectView>();
		view.modeID = mode;
		view.modeName = UiKit.Label(row.transform, "ModeName", "", -250, 0, 500);
		view.bestScore = UiKit.Label(row.transform, "BestScore", "", 350, 0, 200);
		row.AddComponent<Button>().onClick.AddListener(view.playMode);
		return row;
	}
}
