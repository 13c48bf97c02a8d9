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
public class LevelLayoutDelegateGravity : LevelLayoutDelegateLaunch {
	/// <summary>
	/// Old sections are removed once they are farther than the visible radius plus this.
	/// </summary>
	public float removeBeyond = 5f;

	/// <summary>
	/// A new endless section is added once the track's end is within the camera's visible radius
	/// plus spawnAhead.
	/// </summary>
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
}
