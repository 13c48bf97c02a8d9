using UnityEngine;
using System.Collections.Generic;
using Tether;

/// <summary>
/// Layout for the launch and goal modes: sections are chained, each one starting where the one
/// before it ends, so a section turned in the level file sends the rest of the chain off at its
/// angle. The first item stays where it is. Sections carry their own stars and switches, the
/// level scrolls upward (endless removal is left to the layout model's height check), and items keep
/// their chain order.
/// </summary>
public class LevelLayoutDelegateLaunch : LevelLayoutDelegate {
	/// <summary>
	/// A new endless section is added once the chain's end is less than this far above the top of
	/// the view. It stays within LevelLayoutModel's obstacleBuffer, so a new section is never
	/// taken for one to remove.
	/// </summary>
	public float spawnAhead = 4f;

	protected LevelItem lastPlaced = null;
	protected Vector3 heading = Vector3.up;

	public override void init(bool flag = false) {
		resetToStart();
	}

	public override void resetToStart() {
		lastPlaced = null;
		heading = Vector3.up;
	}

	/// <summary>
	/// Moves the item so its start meets the end of the item before it. The item before is the
	/// previous entry of placed when the item is in it (the editor passes every item), otherwise
	/// the last entry (the layout model passes the items placed so far).
	/// </summary>
	public override void placeNextItem(LevelItem item, List<LevelItem> placed, int index, int total) {
		if (item == null) {
			return;
		}
		if (item.mTransform == null) {
			item.mTransform = item.transform;
		}
		LevelItem prev = findPrevious(item, placed);
		Vector3 dir = heading;
		if (prev != null) {
			Vector3 joint = prev.getPositionEnd(dir);
			Vector3 offset = item.mTransform.position - item.getPositionStart(dir);
			item.mTransform.position = joint + offset;
		}
		heading = headingOf(item, dir);
		lastPlaced = item;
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

	public override bool readyForNewEndlessItem(ColorSwitchCamera cam) {
		if (lastPlaced == null || cam == null) {
			return true;
		}
		Vector2 visible = cam.getVisibleBounds();
		return lastPlaced.getPositionEnd(heading).y < visible.y + spawnAhead;
	}

	public override bool shouldSortItemsByHeight() {
		return false;
	}

	private static LevelItem findPrevious(LevelItem item, List<LevelItem> placed) {
		if (placed == null || placed.Count == 0) {
			return null;
		}
		int at = placed.IndexOf(item);
		if (at == 0) {
			return null;
		}
		if (at > 0) {
			return placed[at - 1];
		}
		return placed[placed.Count - 1];
	}

	/// <summary>
	/// The direction from the item's start to its end: a launch section's own up, or the given
	/// direction for items that follow the layout direction. A zero-length item keeps it.
	/// </summary>
	private static Vector3 headingOf(LevelItem item, Vector3 dir) {
		Vector3 span = item.getPositionEnd(dir) - item.getPositionStart(dir);
		span.z = 0f;
		if (span.sqrMagnitude < 0.000001f) {
			return dir;
		}
		return span.normalized;
	}
}
