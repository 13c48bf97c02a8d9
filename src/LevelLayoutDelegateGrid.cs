using UnityEngine;
using System.Collections.Generic;
using Tether;

/// <summary>
/// Layout for the brick mode: the board is drawn by hand, so items keep the positions the level
/// file or the editor gave them, and the editor must save those positions. Everything stays in
/// view: no stars, switches or gaps are added, nothing is culled or removed, and endless play adds
/// no rows.
/// </summary>
public class LevelLayoutDelegateGrid : LevelLayoutDelegate {
	public override void placeNextItem(LevelItem item, List<LevelItem> placed, int index, int total) {
		if (item != null && item.mTransform == null) {
			item.mTransform = item.transform;
		}
	}

	public override bool forceSavePos() {
		return true;
	}

	public override bool autoSpawnStar() {
		return false;
	}

	public override bool autoSpawnSwitcher() {
		return false;
	}

	public override bool autoSpawnGaps() {
		return false;
	}

	public override bool checkOutOfRangeObstacles() {
		return false;
	}

	public override bool controlEndlessRemove() {
		return true;
	}

	public override bool shouldSortItemsByHeight() {
		return false;
	}
}
