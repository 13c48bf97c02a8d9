using UnityEngine;
using Tether;

/// <summary>
/// Launch mode. Sections are chained by LevelLayoutDelegateLaunch, and a section's star that blinks
/// out before the ball reaches it is reported here as missed and taken away.
/// </summary>
public class GameModeControllerLaunch : GameModeController {
	/// <summary>
	/// Set in init; LevelItemLaunch reports missed stars to it.
	/// </summary>
	public static GameModeControllerLaunch Instance;

	protected override void init() {
		base.init();
		Instance = this;
	}

	void OnDestroy() {
		if (Instance == this) {
			Instance = null;
		}
	}

	public override void setupLayoutDelegate() {
		layoutDelegate = new LevelLayoutDelegateLaunch();
	}

	/// <summary>
	/// The star ran out of time: it disappears without being collected. A star already collected
	/// is left alone.
	/// </summary>
	public void starMissed(LevelItemLaunch item, Collectible star) {
		if (star != null && star.isAvailable()) {
			star.despawnItem();
		}
	}
}
