using UnityEngine;
using System.Collections.Generic;
using Tether;

/// <summary>
/// Brick mode. Bricks report their contacts here (LevelItemBrick.gameDelegate): each contact deals
/// the ball's ObstacleDamageModel damage, or one hit without one, and a brick that has taken
/// hitsMax hits breaks. Breaking the last brick completes the level; in endless the wall comes
/// back instead.
/// </summary>
public class GameModeControllerBrick : GameModeController, ICollideGameDelegate {
	/// <summary>
	/// Set in init; LevelItemBrick falls back to it when it has no delegate of its own.
	/// </summary>
	public static GameModeControllerBrick instance;

	[Header("Brick contacts")]
	[Tooltip("A second report of the same brick within this many seconds is the same contact")]
	public float sameContactTime = 0.1f;
	public float summaryDelayTime = 1.3f;

	private HashSet<LevelItemBrick> brokenBricks = new HashSet<LevelItemBrick>();
	private LevelItemBrick lastHitBrick;
	private float lastHitTime;

	protected override void init() {
		base.init();
		instance = this;
	}

	void OnDestroy() {
		if (instance == this) {
			instance = null;
		}
	}

	public override void setupLayoutDelegate() {
		layoutDelegate = new LevelLayoutDelegateGrid();
	}

	public override void reset() {
		base.reset();
		brokenBricks.Clear();
		lastHitBrick = null;
		LevelItemBrick.setAllDelegates(this);
		LevelItemBrick.respawnAll();
	}

	// ICollideGameDelegate
	public void ballHitBoundary(ColorBall ball, LevelItemBrick brick) {
		// Walls only turn the ball, which ColorBall does itself; they take no damage. An internal
		// boundary goes on to report the brick hit as well.
	}

	// ICollideGameDelegate
	public void ballHitBrick(ColorBall ball, LevelItemBrick brick) {
		if (isSameContact(brick)) {
			return;
		}
		ObstacleDamageModel dmg = ball.GetComponent<ObstacleDamageModel>();
		if (dmg != null) {
			applyHit(brick, dmg.damage, dmg.killOnContact);
		} else {
			applyHit(brick, 1, false);
		}
	}

	// ICollideGameDelegate
	public void brickDamaged(LevelItemBrick brick, ObstacleDamageModel dmg) {
		if (isSameContact(brick)) {
			return;
		}
		applyHit(brick, dmg.damage, dmg.killOnContact);
	}

	/// <summary>
	/// A brick reports a trigger contact as brickDamaged followed by ballHitBrick, and a solid
	/// contact may also arrive as a collision; only the first report of a contact deals damage.
	/// </summary>
	private bool isSameContact(LevelItemBrick brick) {
		return brick == lastHitBrick && (Time.time - lastHitTime) < sameContactTime;
	}

	private void applyHit(LevelItemBrick brick, int damage, bool kill) {
		lastHitBrick = brick;
		lastHitTime = Time.time;
		if (brick.isBoundary || brokenBricks.Contains(brick)) {
			return;
		}
		if (brick.addHit(kill, Mathf.Max(1, damage))) {
			brick.forceKill();
			brokenBricks.Add(brick);
			checkAllBroken();
		}
	}

	private void checkAllBroken() {
		foreach (LevelItemBrick br in LevelItemBrick.ActiveBricks) {
			if (!br.isBoundary && !br.isInternalBoundary && !brokenBricks.Contains(br)) {
				return;
			}
		}
		if (GameModeModel.isEndless(AppModel.ActiveMode)) {
			// A fresh wall.
			brokenBricks.Clear();
			LevelItemBrick.respawnAll();
		} else if (gameActive && !gameDone && gameDelegate != null) {
			gameDone = true;
			gameDelegate.levelComplete(summaryDelayTime, null);
		}
	}
}
