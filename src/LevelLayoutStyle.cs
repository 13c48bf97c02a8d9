/// <summary>
/// How a mode lays out its level items; each style has its LevelLayoutDelegate.
/// </summary>
public enum LevelLayoutStyle {
	StackVertical,
	Grid,
	Launch,
	Gravity
}
