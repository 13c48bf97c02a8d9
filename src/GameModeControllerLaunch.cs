using UnityEngine;
using System.Collections.Generic;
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

	private HashSet<LevelItemLaunch> enteredSections = new HashSet<LevelItemLaunch>();
	private HashSet<LevelItemLaunch> passedSections = new HashSet<LevelItemLaunch>();

	public override void reset() {
		base.reset();
		enteredSections.Clear();
		passedSections.Clear();
	}

	/// <summary>
	/// The level's fireball spawners watch the camera, so they fire faster while it climbs.
	/// </summary>
	public override void beginGame() {
		base.beginGame();
		if (LevelLayoutModel.Instance != null) {
			foreach (BallisticSpawner spawner in LevelLayoutModel.Instance.GetComponentsInChildren<BallisticSpawner>()) {
				spawner.trackCamera(gameCamera);
			}
		}
	}

	/// <summary>
	/// A section's star timer starts when the ball enters it (passes its start along the section's
	/// up); once the ball reaches the section's target node, the section's obstacles are consumed.
	/// </summary>
	void Update() {
		if (!gameActive || activeBall == null || !activeBall.gameObject.activeSelf) {
			return;
		}
		Vector3 ballPos = activeBall.transform.position;
		List<LevelItem> items = LevelItem.ActiveItems;
		for (int i = 0; i < items.Count; i++) {
			LevelItemLaunch section = items[i] as LevelItemLaunch;
			if (section == null || passedSections.Contains(section)) {
				continue;
			}
			Vector3 up = section.transform.up;
			if (section.targetNode != null && Vector3.Dot(ballPos - section.targetNode.position, up) >= 0f) {
				passedSections.Add(section);
				section.consumeObstacle();
			} else if (!enteredSections.Contains(section) && Vector3.Dot(ballPos - section.transform.position, up) >= 0f) {
				enteredSections.Add(section);
				section.beginStarTimer();
			}
		}
	}

	/// <summary>
	/// Fireballs from a BallisticSpawner are taken by the ball, besides stars and switches.
	/// </summary>
	public override bool canCollectItem(GameSessionColorSwitch game, Collectible item, ColorBall withBall, ColorPaddle withPaddle) {
		if (item.type == Collectible.Type.PhoenixFireball) {
			return withBall != null;
		}
		return base.canCollectItem(game, item, withBall, withPaddle);
	}

	/// <summary>
	/// A star taken in time stops its section's timer.
	/// </summary>
	public override void itemCollected(Collectible item, ColorBall withBall, ColorPaddle withPaddle) {
		base.itemCollected(item, withBall, withPaddle);
		if (item.type == Collectible.Type.Star) {
			LevelItemLaunch section = item.GetComponentInParent<LevelItemLaunch>();
			if (section != null) {
				section.stopStarFade(item);
			}
		}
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
