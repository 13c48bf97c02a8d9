/*
 * Places a highlight over the mode row whose mode matches the new-mode setting and hides that
 * row's percent stats while it shows. Start finds the row once; Update checks the new mode's
 * "Select" checkpoint every frame. Once the checkpoint is set, or if no row matched, it restores
 * the stats and deactivates itself.
 */
using UnityEngine;
using UnityEngine.UI;
using Tether;

public class HighlightNewMode : MonoBehaviour {

	/// <summary>
	/// Parent of the matched row's levelPct text while hidden; nulled on restore so the restore
	/// runs only once.
	/// </summary>
	GameObject modeStats = null; // child of select mode view
	GameModeSelectView newModeSelectView = null;

	// Use this for initialization
	void Start () {
		newModeSelectView = FindNewModeView();
		if (SettingsModel.checkCheckpoint(GameModeModel.Settings.GetNewMode(), "Select") 
			|| newModeSelectView == null) {
			ClearHighlight();
		} else {
			ShowHighlight();
		}
	}
	
	// Update is called once per frame
	void Update () {
		if (SettingsModel.checkCheckpoint(GameModeModel.Settings.GetNewMode(), "Select") 
			|| newModeSelectView == null) {
			ClearHighlight();
		} else {
			ShowHighlight();
		}
	}

	public void ClearHighlight() {
		if (modeStats != null) {
			modeStats.Activate();
			modeStats = null;
		}
		gameObject.Deactivate();
	}

	GameModeSelectView FindNewModeView() {
		// Searches only its own siblings, so the highlight must share a parent with the rows; the
		// first match wins.
		GameObject modeRows = gameObject.transform.parent.gameObject;
		for (int i = 0; i < modeRows.transform.childCount; i++) {
			Transform child = modeRows.transform.GetChild(i);
			GameModeSelectView view = child.GetComponent<GameModeSelectView>();
			if (view != null && view.modeID == GameModeModel.Settings.GetNewMode()) {
				return view;
			}
		}	
		return null;
	}

	public void ShowHighlight() {
		// Set every frame, so the highlight follows the row if it moves.
		transform.position = newModeSelectView.transform.position;
		// Stats are hidden once; a null levelPct leaves modeStats null, so the lookup repeats each
		// frame.
		if (modeStats == null) {
			Text pctWidget = newModeSelectView.levelPct;
			if (pctWidget != null) {
				modeStats = pctWidget.transform.parent.gameObject;
				modeStats.Deactivate();
			} 
		}
	}

}
