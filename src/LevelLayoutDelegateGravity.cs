using UnityEngine;
using System.Collections.Generic;
using Tether;

/// <summary>
/// Layout for the gravity and ocean modes: sections are chained, each one starting where the one
/// before it ends, so a turned gravity section sends the rest of the track off in its direction.
/// The first item stays where it is. The track may run any way, so endless spawning and removal
/// go by distance from the camera instead of by height, and items keep their chain order.
/// Sections carry their own stars, switches and gravity triggers.
/// </summary>
public class LevelLayoutDelegateGravity : LevelLayoutDelegate {
	/// <summary>
	/// A new endless section is added once the track's end is within the camera's visible radius
	/// plus this distance.
	/// </summary>
	public float spawnAhead = 4f;
	/// <summary>
	/// Old sections are removed once they are farther than the visible radius plus this.
	/// </summary>
	public float removeBeyond = 5f;

	private LevelItem lastPlaced = null;
	private Vector3 heading = Vector3.up;

	public override void init(bool flag = false) {
		lastPlaced = null;
		heading = Vector3.up;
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

	public override bool forceSavePos() {
		return false;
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
		return true;
	}

	public override bool readyForNewEndlessItem(ColorSwitchCamera cam) {
		if (lastPlaced == null || cam == null) {
			return true;
		}
		Vector3 toEnd = lastPlaced.getPositionEnd(heading) - cam.transform.position;
		toEnd.z = 0f;
		return toEnd.magnitude < cam.getVisibleRadius() + spawnAhead;
	}

	public override bool controlEndlessRemove() {
		return true;
	}

	/// <summary>
	/// Counts the oldest sections after the start (index 1 on) that are out of reach of the
	/// camera, deactivating each; the first one still in reach ends the count. The newest item is
	/// always kept, since the next section is chained to it.
	/// </summary>
	public override int countEndlessItemsToRemove(ColorSwitchCamera cam, List<LevelItem> items) {
		if (cam == null || items == null) {
			return 0;
		}
		Vector3 camPos = cam.transform.position;
		float reach = cam.getVisibleRadius() + removeBeyond;
		int count = 0;
		for (int i = 1; i < items.Count - 1; ++i) {
			LevelItem item = items[i];
			if (distanceTo(item, camPos) - item.cullingBuffer > reach) {
				item.gameObject.Deactivate();
				count++;
			} else {
				break;
			}
		}
		return count;
	}

	public override bool shouldSortItemsByHeight() {
		return false;
	}

	/// <summary>
	/// 2D distance from a point to the nearest point of the item's start-to-end segment.
	/// </summary>
	private float distanceTo(LevelItem item, Vector3 pos) {
		Vector3 a = item.getPositionStart(heading);
		Vector3 b = item.getPositionEnd(heading);
		Vector2 ab = new Vector2(b.x - a.x, b.y - a.y);
		Vector2 ap = new Vector2(pos.x - a.x, pos.y - a.y);
		float lenSqr = ab.sqrMagnitude;
		float t = (lenSqr > 0f) ? Mathf.Clamp01(Vector2.Dot(ap, ab) / lenSqr) : 0f;
		return (ap - ab * t).magnitude;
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
	/// The direction from the item's start to its end: a gravity section's own up, or the given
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
