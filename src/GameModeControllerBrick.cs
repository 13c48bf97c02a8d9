using UnityEngine;
using System.Collections.Generic;
using Tether;

/// <summary>
/// Brick mode. Bricks report their contacts here (LevelItemBrick.gameDelegate): each contact deals
/// the ball's ObstacleDamageModel damage, or one hit without one, and a brick that has taken
/// hitsMax hits breaks. Breaking the last brick completes the level; in endless the wall comes
/// back instead.
/// </summary>
public class GameModeControllerBrick : GameModeController, ICollideGameDelegate, IBallSpeedDelegate {
	/// <summary>
	/// Set in init; LevelItemBrick falls back to it when it has no delegate of its own.
	/// </summary>
	public static GameModeControllerBrick instance;

	[Header("Brick contacts")]
	[Tooltip("A second report of the same brick within this many seconds is the same contact")]
	public float sameContactTime = 0.1f;
	public float summaryDelayTime = 1.3f;

	[Header("Ball")]
	[Tooltip("Slide speed of the launched ball at speed step 0; each step adds speedStepIncrease")]
	public float ballSpeed = 7f;
	public float speedStepIncrease = 1f;
	public int maxSpeedSteps = 3;
	[Tooltip("Launch direction, degrees from straight up toward the right")]
	public float launchAngle = 30f;

	[Header("Powerups")]
	[Tooltip("Dropped by a breaking brick that forces a powerup, or by chance")]
	public CollectiblePowerup powerupPrefab;
	[Tooltip("One sprite per brick powerup type, from BrickPowerupGrow on")]
	public Sprite[] powerupSprites;
	[Range(0f, 1f)]
	public float powerupChance = 0f;
	private PrefabPool powerupPool;

	private HashSet<LevelItemBrick> brokenBricks = new HashSet<LevelItemBrick>();
	private LevelItemBrick lastHitBrick;
	private float lastHitTime;

	protected override void init() {
		base.init();
		instance = this;
		powerupPool = new PrefabPool(transform);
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
		if (powerupPrefab != null) {
			powerupPool.deactivateAll(powerupPrefab.gameObject);
		}
		LevelItemBrick.setAllDelegates(this);
		LevelItemBrick.respawnAll();
	}

	/// <summary>
	/// The board stays in view: the camera does not follow the ball.
	/// </summary>
	public override void beginGame() {
		base.beginGame();
		gameCamera.trackObject(null);
	}

	/// <summary>
	/// The first tap launches the resting ball, sliding at launchAngle; later taps turn a falling
	/// ball back up.
	/// </summary>
	public override bool tapStart(Vector2 inputPos) {
		if (!gameActive || activeBall == null) {
			return false;
		}
		if (activeBall.getState() == ColorBall.BallState.Sliding) {
			Vector2 vel = activeBall.mRB.velocity;
			if (vel.y >= 0f) {
				return false;
			}
			activeBall.slideTo(new Vector3(vel.x, -vel.y, 0f).normalized);
			spawnTapFX(activeBall);
			return true;
		}
		if (activeBall.getState() != ColorBall.BallState.Resting) {
			return false;
		}
		activeBall.ballSpeedDelegate = this;
		activeBall.startSimulation();
		activeBall.setSlideSpeedStep(0);
		float rad = launchAngle * Mathf.Deg2Rad;
		activeBall.slideTo(new Vector3(Mathf.Sin(rad), Mathf.Cos(rad), 0f));
		spawnTapFX(activeBall);
		return true;
	}

	// IBallSpeedDelegate
	public int limitSpeedSteps(int step) {
		return Mathf.Clamp(step, 0, maxSpeedSteps);
	}

	// IBallSpeedDelegate
	public float getSpeedForStep(int step) {
		return ballSpeed + speedStepIncrease * limitSpeedSteps(step);
	}

	/// <summary>
	/// Brick powerups are taken by the ball or the paddle, besides stars and switches.
	/// </summary>
	public override bool canCollectItem(GameSessionColorSwitch game, Collectible item, ColorBall withBall, ColorPaddle withPaddle) {
		if (item.type >= Collectible.Type.BrickPowerupGrow && item.type <= Collectible.Type.BrickPowerupReset) {
			return true;
		}
		return base.canCollectItem(game, item, withBall, withPaddle);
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
			dropPowerup(brick);
			checkAllBroken();
		}
	}

	/// <summary>
	/// A breaking brick that forces a powerup (or wins the powerupChance roll) leaves one where it
	/// was: one of its allowed types, or any brick powerup when it allows all.
	/// </summary>
	private void dropPowerup(LevelItemBrick brick) {
		if (powerupPrefab == null || (!brick.forcePowerup && RandomModel.Value() >= powerupChance)) {
			return;
		}
		Collectible.Type type;
		if (brick.limitPowerupTypes != null && brick.limitPowerupTypes.Length > 0) {
			type = brick.limitPowerupTypes[RandomModel.Range(0, brick.limitPowerupTypes.Length)];
		} else {
			type = (Collectible.Type)RandomModel.Range((int)Collectible.Type.BrickPowerupGrow, (int)Collectible.Type.BrickPowerupReset + 1);
		}
		int spriteIndex = type - Collectible.Type.BrickPowerupGrow;
		Sprite sprite = (powerupSprites != null && spriteIndex >= 0 && spriteIndex < powerupSprites.Length) ? powerupSprites[spriteIndex] : null;
		GameObject obj = powerupPool.getInstance(powerupPrefab.gameObject);
		obj.transform.position = brick.getBrickPosition();
		obj.GetComponent<CollectiblePowerup>().setPowerup(type, sprite);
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
