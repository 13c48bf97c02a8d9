using System.Collections.Generic;
using UnityEngine;
using Tether;

/// <summary>
/// Stacks items upward, each one's bottom edge on the top edge of the one before (items are
/// "size" tall). The first item sits with its bottom at y = 0. An item of size 0 floats: it is
/// moved to the centre of the next sized item, such as a star inside a ring. Endless play spawns
/// while the top of the stack is less than spawnAhead above the view and drops items that fell
/// more than removeBehind below it.
/// </summary>
public class LevelLayoutDelegateStackVert : LevelLayoutDelegate {
	public float spawnAhead = 10f;
	public float removeBehind = 5f;

	private static readonly Vector3 layoutDir = Vector3.up;
	/// <summary>
	/// The top edge of the stack, valid once hasTop is set. Kept here rather than read from the
	/// placed list, because endless play may already have removed the items below it.
	/// </summary>
	private Vector3 stackTop;
	private bool hasTop;

	public override void init(bool flag = false) {
		hasTop = false;
	}

	public override void placeNextItem(LevelItem item, List<LevelItem> placed, int index, int total) {
		if (item == null) {
			return;
		}
		// In the level editor the list holds every item, item included; the one before it is the
		// previous in the list.
		int before = placed.IndexOf(item);
		Vector3 bottom = Vector3.zero;
		if (before > 0) {
			bottom = placed[before - 1].getPositionEnd(layoutDir);
		} else if (before < 0) {
			before = placed.Count;
			if (hasTop) {
				bottom = stackTop;
			} else if (before > 0) {
				bottom = placed[before - 1].getPositionEnd(layoutDir);
			}
		}
		bottom.x = item.startPos.x;
		Vector3 centre = item.setPosition(bottom, layoutDir);

		if (item.size > Mathf.Epsilon) {
			for (int i = before - 1; i > 0 && placed[i].size <= Mathf.Epsilon; i--) {
				placed[i].setPosition(centre, layoutDir);
			}
		}
		stackTop = item.getPositionEnd(layoutDir);
		hasTop = true;
	}

	public override bool readyForNewEndlessItem(ColorSwitchCamera cam) {
		return !hasTop || stackTop.y < cam.getVisibleBounds().y + spawnAhead;
	}

	/// <summary>
	/// Only the start item is left, so the stack continues from it.
	/// </summary>
	public override void resetToStart() {
		hasTop = false;
	}

	public override bool controlEndlessRemove() {
		return true;
	}

	public override int countEndlessItemsToRemove(ColorSwitchCamera cam, List<LevelItem> items) {
		float limit = cam.getVisibleBounds().x - removeBehind;
		int count = 0;
		for (int i = 1; i < items.Count && items[i].getPositionEnd(layoutDir).y < limit; i++) {
			items[i].gameObject.Deactivate();
			count++;
		}
		return count;
	}
}
