using Tether;

/// <summary>
/// Walks the items of a level in layout order.
/// </summary>
public interface ILevelItemManager {
	/// <summary>
	/// The item after the given one; null asks for the first item. Returns null past the end.
	/// </summary>
	LevelItem getNextItem(LevelItem after);
}
