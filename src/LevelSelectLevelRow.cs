using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A row of 4 level tiles in the level list.
/// </summary>
public class LevelSelectLevelRow : MonoBehaviour {
	public LevelSelectLevelView[] slots; // 4, left to right

	// Pooled rows keep the last levels: blank every tile and stop its button until it gets a level.
	public void clear() {
		foreach (var slot in slots) {
			slot.hide();
			setInteractable(slot, false);
		}
	}

	public LevelSelectLevelView activateSlot(int slot) {
		var view = slots[slot];
		view.gameObject.Activate();
		setInteractable(view, true);
		return view;
	}

	void setInteractable(LevelSelectLevelView view, bool on) {
		var button = view.GetComponent<Button>();
		if (button != null) {
			button.interactable = on;
		}
	}
}
