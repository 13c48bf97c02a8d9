using System.Collections.Generic;
using Tether;

/// <summary>
/// Where a mode puts its level items and how endless play grows and shrinks. The base places
/// nothing and spawns nothing endless; subclasses give each layout style its rules.
/// </summary>
public class LevelLayoutDelegate {
	public virtual void init(bool flag = false) {
	}

	/// <summary>
	/// Places item. placed holds the items already laid out (in the level editor it holds every
	/// item, item included). index and total are the item's place in a level file; endless
	/// spawning passes 0, 0.
	/// </summary>
	public virtual void placeNextItem(LevelItem item, List<LevelItem> placed, int index, int total) {
	}

	/// <summary>
	/// Called once the endless start item is placed.
	/// </summary>
	public virtual void updateStartPos() {
	}

	/// <summary>
	/// Whether the level editor must save each item's position in the layout file.
	/// </summary>
	public virtual bool forceSavePos() {
		return false;
	}

	public virtual bool autoSpawnStar() {
		return true;
	}

	public virtual bool autoSpawnSwitcher() {
		return true;
	}

	public virtual bool autoSpawnGaps() {
		return true;
	}

	/// <summary>
	/// Whether level items pause while out of the camera's range.
	/// </summary>
	public virtual bool checkOutOfRangeObstacles() {
		return true;
	}

	public virtual bool readyForNewEndlessItem(ColorSwitchCamera cam) {
		return false;
	}

	/// <summary>
	/// Endless play starts over: only the start item is left.
	/// </summary>
	public virtual void resetToStart() {
	}

	/// <summary>
	/// True when countEndlessItemsToRemove decides which endless items go; otherwise the layout
	/// model removes items that left the view.
	/// </summary>
	public virtual bool controlEndlessRemove() {
		return false;
	}

	/// <summary>
	/// The number of items to drop, counted from index 1 (index 0 is the start item) as one
	/// unbroken run. The caller only removes them from its list, so the items counted are
	/// deactivated here.
	/// </summary>
	public virtual int countEndlessItemsToRemove(ColorSwitchCamera cam, List<LevelItem> items) {
		return 0;
	}

	public virtual bool shouldSortItemsByHeight() {
		return true;
	}
}
