/*
 * Runs a ball-shooting game mode in which the ball is fired from one player item to the next until
 * it reaches a goal or the level end. Drag callbacks move a small state machine (Ready, Aiming,
 * ShotActive, ShotFailed, LevelComplete), and LateUpdate advances that state and redraws the aim
 * line every frame. In TapHold mode the aim angle sweeps back and forth while Ready and the power
 * oscillates while Aiming; in Drag mode the direction comes from the pointer and power is full.
 * When a shot comes to rest, the ball either stays stuck, lands on a player item that becomes the
 * new checkpoint and retargets the aim, or the ball is killed. lastTarget, lastSafePos and
 * lastSafeColor are shared by the aiming, checkpoint and continue paths.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using PlayerPrefs = ZPlayerPrefs;
using Tether;
using Random = UnityEngine.Random;

public class GameModeControllerWorldCup : GameModeController, IBallMoveDelegate, IBallStateDelegate, IBoostGameDelegate, ITeleportGameDelegate, IGoalGameDelegate {

	public enum ControlMode	{
		TapHold,
		Drag
	}

	public static GameModeControllerWorldCup Instance;

	[Header("Audio")]
	public ModeAudioModelWorldCup audioModel;

	/// <summary>
	/// Transform the camera also follows as a secondary target, set when the next player or finish
	/// line is chosen.
	/// </summary>
	private Transform nextAimTransform;
	private Vector3 nextTargetPos;
	private LevelItem nextTarget;
	private LevelItem lastTarget;

	[Header("Tutorial")]
	public bool forceTutorial;
	public GameObject modeTutorialPrefab;
	private GameObject tutorialParent;
	private AlertDialog modeTutorial;

    [Header("Aim FX")]
    public bool useAimLine;
    [Header("Aim Line")]
    public GameObject aimLinePrefab;
	public AnimationCurve aimReadyCycleCurve;

	private Color lastAimLineColor = Colors.black();

	public Vector2 aimFXMinMax = new Vector2(0f, 3f);
	public float aimFXRampTimeDrag = 0.5f;
	/// <summary>
	/// Scales how fast the aim line grows: stateTime divided by this gives the ramp, so with 0.5
	/// the line reaches full length half a second after entering the state.
	/// </summary>
	public float aimFXRampTime = 0.5f;	// the time ( relative to cycle time ) the fx take to travel half-way across. 1 == full ( indicative of shot power ), 0 is instant

	private Vector3 aimFXStart;
	private Vector3 aimFXEnd;
	/// <summary>
	/// Degrees added to the sweeping aim angle so the sweep centres toward the next target; limited
	/// to plus or minus aimBiasAngleMax by setAimBias.
	/// </summary>
	private float aimBiasAngle;

	private LineRenderer aimLine;
	private GradientColorKey[] aimLineColors;
	private GradientAlphaKey[] aimLineAlpha;

	[Header("Aim Hold Mechanics")]
	public float aimReadyCycleTime = 1f;
	public Anim.Modes aimReadyCycleMode = Anim.Modes.Linear;
	public Vector2 aimReadyAngleMinMax = new Vector2(-30f, 30f);
	public float aimBiasAngleMax = 10f;
    public float aimPowerCycleTime = 2f;
	public Anim.Modes aimPowerCycleMode = Anim.Modes.Linear;
	public AnimationCurve aimPowerCurve;
	public Vector2 aimDragWorldRange = new Vector2(0f, 5f);

	[Header("Aim Drag Mechanics")]
	public bool aimAhead = false;
	private bool hitGoal;

	private Vector2 dragPosEnd;
	private float aimPower;
	private Vector2 aimDir;

	[Header("Ball parameters")]
	public Vector2 ballShootSpeed = new Vector2(5f, 20f);
	public float ballFrictionShoot = 1f;

	[Header("Boost pads")]
	public float boostSpeedMin = 10f;
	public float boostSpeedAdd = 5f;

	public bool stickToObstacles;
	[Header("Ball Mechanics")]
	public float shotActiveStopSpeed = 0.5f;

	// Internal state
	private State state;
	private float stateTime;

    private Tether.PrefabPool prefabPool;
    private Collider2D[] hitCastResults;
	private LevelItemStartWorldCup startItemWorldCup;

	/// <summary>
	/// Colour the ball switches to after landing on the tracked item; it is copied into
	/// lastSafeColor when that item becomes the checkpoint.
	/// </summary>
	private ColorModel.Preset nextSafeColor = ColorModel.Preset.Random;
	public ControlMode controlMode;

	[Header("Camera Settings")]
	public float cameraFieldWidth = 6;
	public float cameraMoveThreshold = .5f;
	public float cameraMoveSmoothTime = .1f;
	public float cameraAngSmoothTime = .5f;
	public Vector2 cameraAngleRange = new Vector2(-10, 10);

	protected override void init()	{
        base.init();
        Instance = this;
		state = State.Ready;

        // Buffer for the landing overlap test in findNearbyNodes, so at most 8 colliders are
        // examined per landing.
        hitCastResults = new Collider2D[8];
    }

	public override void activate(IGameControllerDelegate newDel, ColorSwitchCamera cam)	{
		base.activate(newDel, cam);
		// gameCamera is assigned before adjustCamera, which configures it.
		warmupPrefabs();
		gameCamera = cam;
		adjustCamera();
        setupAimLine();
		viewTutorial();
	}

	private void viewTutorial() {
		if (modeTutorialPrefab != null) {
			// Shown when forced or when the WorldCup checkpoint has not yet been recorded in
			// settings.
			if (forceTutorial || !SettingsModel.checkCheckpoint(AppModel.Mode.WorldCup)) {
				tutorialParent = Instantiate(modeTutorialPrefab);
				tutorialParent.transform.SetParent(getUIParent(), false);
				modeTutorial = tutorialParent.GetComponent<AlertDialog>();
			}
		}
	}

	private void warmupPrefabs() {
		prefabPool = new PrefabPool(transform);

		foreach (StarScheduleEntry entry in starSchedule) {
			// Four instances per star prefab are created up front in the pool parented to this
			// controller.
			prefabPool.warmup(entry.prefab, 4);
		}
	}

	public override void setupLayoutDelegate()	{
		layoutDelegate = new LevelLayoutDelegateLaunch();
	}

	public override void updateModeTitles()	{
		base.updateModeTitles();
		if (startItem != null) {
			startItem.hideTitle();
		}
	}

	public override void setupStartItem(GameObject obstacleParent)	{
		TriggerBoostPower.setAllDelegates(this);
		TriggerTeleport.setAllDelegates(this);
		TriggerScoreGoal.setAllDelegates(this);
		base.setupStartItem(obstacleParent);

		// The start item can override the inspector values of controlMode and stickToObstacles for
		// this level.
		if (startItem != null && startItem is LevelItemStartWorldCup) {
			startItemWorldCup = (LevelItemStartWorldCup)startItem;
			controlMode = startItemWorldCup.controlMode;
			stickToObstacles = startItemWorldCup.stickToObstacles;
		}
	}

	private void adjustCamera() {
		gameCamera.enableBoundary(true);
		gameCamera.setCustomWidth(cameraFieldWidth);
		gameCamera.moveThreshold = cameraMoveThreshold;
		gameCamera.smoothTime = cameraMoveSmoothTime;
		gameCamera.smoothTimeAng = cameraAngSmoothTime;
		gameCamera.setTrackingStyle(ColorSwitchCamera.TrackingStyle.AlongVector);
	}

	private void setupAimLine() {
		if (aimLinePrefab != null) {
			GameObject aimLineObj = Instantiate(aimLinePrefab);
			aimLineObj.transform.SetParent(transform);
			aimLine = aimLineObj.GetComponent<LineRenderer>();
		}
	}

	public override void reset()	{
		base.reset();
		lastTarget = null;
		gameCamera.clearSecondaryTargets();
		gameCamera.setTargetAngle(0f);
		setState(State.Ready);
		hitGoal = false;
		PhysicalObstacle.resetAll();
	}

	public override void beginGame()	{
		base.beginGame();
		// Runs as a coroutine because the first target may not be available on the frame the game
		// begins.
		StartCoroutine(trackFirstItem());
	}

	public override bool canCollectItem(GameSessionColorSwitch game, Collectible item, ColorBall withBall, ColorPaddle withPaddle) {
		// Player nodes skip the base collection checks entirely.
		if (item.type == Collectible.Type.WorldCupPlayerNode) {
            // we collect these anyway
            return true;	// collect directly
		}

		return base.canCollectItem(game, item, withBall, withPaddle);
	}

	public override void itemCollected(Collectible item, ColorBall withBall, ColorPaddle withPaddle) {
		switch (item.type) {
		case Collectible.Type.ColorSwitch:
			// Records the colour picked up from a colour switch so a continue restores it.
			lastSafeColor = activeBall.colorType;
			break;
		case Collectible.Type.WorldCupPlayerNode:
			consumeObstacle(item);
			break;
		}
	}

	// Continue the game immediately
	public override bool shouldContinue(GameSession game, LevelItem fromObstacle) {
		if (GameModeModel.isEndless(AppModel.ActiveMode)) {
			float top = ProgressModel.Instance.getTopScore(AppModel.ActiveMode);
			// Both limits must pass; the target is a percentage, so with a top score of 200 and a
			// target of 50 the score must reach at least 100 as well as endlessContinueMinScore.
			if (game.score >= endlessContinueMinScore && game.score >= top * endlessContinueScoreTarget * 0.01f) {
				return true;
			}
		} else {
			float levelProgress = LevelLayoutModel.Instance.calculateItemProgress(fromObstacle);
			// levelContinueScoreTarget is also a percentage, compared with the item's progress
			// through the level.
			if (game.score >= levelContinueMinScore && levelProgress >= levelContinueScoreTarget * 0.01f) {
				return true;
			}
		}

		return false;
	}

	public override void continueGame(LevelItem hitObstacle) {
		// respawn items
		Collectible.respawnAllType(Collectible.Type.ColorSwitch);
		LevelItem.resetAllOnContinue();

		// The ball may have been removed from activeBalls when it was killed, so it is re-added
		// once.
		if (!activeBalls.Contains(activeBall)) {
			activeBalls.Add(activeBall);
		}

		// respawn ball
		Vector3 origin = lastSafePos;
		activeBall.setColor(lastSafeColor);
		activeBall.teleport(origin);
		gameCamera.trackObject(activeBall.gameObject);

		// snap the camera back
		Vector3 origCamPos = gameCamera.transform.position;
		// Only the vertical camera position follows the ball; the horizontal position is kept.
		origCamPos.y = activeBall.mTransform.position.y;
		gameCamera.snapToPosition(origCamPos);

		// Re-aims at the item after the player the ball respawns on.
		trackNextItem(lastTarget);

		// Back to Ready so aiming and dragging work again after the respawn.
		setState(State.Ready);
	}

	public override GameObject gameContinued(bool backgroundContinue) {
		GameObject result = base.gameContinued(backgroundContinue);
		// A background continue does not restart the ball's physics simulation.
		if (!backgroundContinue) {
			activeBall.startSimulation();
		}
		return result;
	}

	public override bool ballActiveFromContinue() {
		return true;
	}

	public override void trackBall(bool firstBall)	{

		base.trackBall(firstBall);
		activeBall.shouldStickToObstacles = stickToObstacles;

		activeBall.stateDelegate = this;
	}

	public override bool unTrackBall(ColorBall ball)	{
		// LevelComplete blocks further drags, since canDrag only accepts Ready.
		setState(State.LevelComplete);
		return base.unTrackBall(ball);
	}

	IEnumerator trackFirstItem() {
		lastTarget = null;
		// Retries once per frame for up to 120 frames and stops as soon as a target is found; if
		// none is found the aim stays unbiased.
		int remain = 120;

		do {
			LevelItem targetItem = findNextItem();
			if (targetItem != null) {
				trackNextItem(targetItem);
				break;
			}

			yield return null;
		} while (--remain > 0);
	}

	private Vector3 getTargetForItem(LevelItem item) {
		if (item is LevelItemWorldCup) {
			LevelItemWorldCup targetPlayer = (LevelItemWorldCup)item;
			return targetPlayer.targetNode.position;

		}
		// Items without a target node are aimed at a point raised by their size above their
		// position.
		return item.transform.position + Vector3.up*item.size;
	}

	private void LateUpdate() {
		// State is updated before the line is drawn so the line uses this frame's aimDir and
		// aimPower.
		updateState();
		updateAimLine();
	}

	bool setState(State newState, bool forced = false) {
		// Returns true both when the state changes and when it is already the requested one;
		// forced re-entry still resets stateTime.
		if (!forced && state == newState) {
			return state == newState;
		}

		switch (newState) {
		case State.Ready:
			// Ready starts with zero power, so a TapHold aim line in Ready is aimFXMinMax.x long.
			aimPower = 0;
			break;
		case State.Aiming:
			break;
		case State.ShotActive:
			break;
		}

		state = newState;
		stateTime = 0;
		return true;
	}

	void updateState() {
		switch (state) {
		case State.Ready:
			updateStateReady();
			break;
		case State.Aiming:
			updateStateAiming();
			break;
		case State.ShotActive:
			updateStateShotActive();
			break;
		case State.ShotFailed:
			updateStateShotFailed();
			break;
		default:
			break;
		}

		// stateTime grows after the handlers run, so the first update in a new state sees zero; it
		// uses the Player time channel.
		stateTime += TimeModel.Instance.deltaTime(TimeModel.Channel.Player);
	}

	void updateStateReady() {
        // Drag mode sets its direction only while aiming.
        if (controlMode != ControlMode.TapHold) return;

        if (activeBall.isStuckToObstacle) {
            // A ball stuck to a surface always aims along that surface's normal instead of
            // sweeping.
            aimDir = activeBall.getStuckNormal();
        } else {
            float time = stateTime % aimReadyCycleTime;
            float pct = Anim.getPct(time, aimReadyCycleTime, aimReadyCycleMode, aimReadyCycleCurve);
            int cycleCount = Mathf.FloorToInt(stateTime / aimReadyCycleTime);
            // Odd cycles run the sweep backwards to give a ping-pong motion: with a cycle time of
            // 1 and stateTime 1.25, time is 0.25 and cycleCount is 1, so a pct of 0.25 from
            // Anim.getPct becomes 0.75.
            if ((cycleCount & 0x01) == 0x01) {
                pct = 1f - pct;
            }
            // With the default range of -30 to 30, pct 0.75 gives 15 degrees plus the bias.
            float aimAngle = Mathf.Deg2Rad * (aimBiasAngle + Mathf.Lerp(aimReadyAngleMinMax.x, aimReadyAngleMinMax.y, pct));
            // Sine on x and cosine on y make 0 degrees point straight up and positive angles lean
            // toward +x.
            aimDir = new Vector2(Mathf.Sin(aimAngle), Mathf.Cos(aimAngle));
        }
	}

	void updateStateAiming() {
		// See if we need to update the aim
		if (controlMode == ControlMode.Drag) {
			computeDragAim(dragPosEnd);
			// Drag shots always use full power, that is ballShootSpeed.y.
			aimPower = 1.0f;
		} else {
			// Hold and tap
			if (activeBall.isStuckToObstacle) {
				// Track surface normal for new aiming direction
				aimDir = activeBall.getStuckNormal();
			}

			float time = stateTime % aimPowerCycleTime;
			aimPower = Anim.getPct(time, aimPowerCycleTime, aimPowerCycleMode, aimPowerCurve);
			int cycleCount = Mathf.FloorToInt(stateTime / aimPowerCycleTime);
			// Power ping-pongs like the ready sweep: it rises over one aimPowerCycleTime and falls
			// over the next, so releasing at the right moment picks the shot strength.
			if ((cycleCount & 0x01) == 0x01) {
				aimPower = 1f - aimPower;
			}
		}

	}

	void updateStateShotActive() {
		float speed = activeBall.mRB.velocity.magnitude;
		if (speed <= shotActiveStopSpeed) {
		}
	}

	void updateStateShotFailed() {

	}



	public override void autoTapBall() {
		gameCamera.trackObject(null);
		setState(State.LevelComplete);
		StartCoroutine(autoTapRepeat(activeBall));
	}

	public override IEnumerator autoTapRepeat(ColorBall ball) {
		float autoTapRepeatTime = 0.3f;
		// One wait object is reused for every step.
		WaitForSeconds tapWait = new WaitForSeconds(autoTapRepeatTime);
		Vector3 pos = activeBall.mTransform.position;
		// Each step climbs 2 units while x alternates between -3 and +3, so the ball zigzags
		// upward: offsets (-3,2), (0,4), (-3,6) and so on, for 100 steps at 0.3 seconds each.
		Vector3 dribbleStep = new Vector3(-3, 2, 0);
		// The collider is disabled so the scripted moves do not collide with the level.
		activeBall.mCol.enabled = false;
		for (int i = 0; i < 100; ++i) {
			pos += dribbleStep;
			dribbleStep.x = -dribbleStep.x;
			activeBall.moveTo(this, pos, 0, ColorBall.BallState.Resting, true);
			yield return tapWait;
		}
	}

	#region Ball Interfaces

	// Call after moving a ball to another point.
	public void moveComplete(ColorBall ball) {
	}

	// Ball-safe variation of the basic overlap function.  Called before the move.
	// If it returns true, then no obstacle was hit and the requested position is safe
	// If it returns false, then the return position is the best possible to get to.
	public bool updateSafeDistance(ColorBall ball, ref Vector3 targetPos) {
		return true;
	}

	#endregion


	bool canDrag() {
		return state == State.Ready;
	}

	public override bool dragStart(GameObject obj, Vector3 dragPos, Vector2 dragPos2D) {
		// Returning false while the tutorial is visible lets the tutorial take the input.
		if (tutorialParent != null && tutorialParent.activeSelf) { // handled by tutorial
			return false;
		}

		if (!canDrag()) {
			// Drags outside Ready are consumed without effect.
			return true;
		}

		setState(State.Aiming);
		// Collapses the line onto the ball so a line from the previous shot is not drawn for a
		// frame.
		resetAimLine();

		dragPosEnd = dragPos2D;
		if (controlMode == ControlMode.Drag) {
			// Drag aiming starts pointing up until the first pointer position is processed.
			aimDir = Vector2.up;
		}

		if (modeTutorial != null) {
			modeTutorial.hide();
		}
		return true;
	}

	public override bool dragUpdate(GameObject obj, Vector3 dragPos, Vector2 dragPos2D) {
		// A drag that continues into Ready after a shot ends switches to Aiming without a fresh
		// dragStart.
		if (state != State.Aiming && canDrag()) {
			setState(State.Aiming);
		}


		dragPosEnd = dragPos2D;
		return true;
	}

	public override bool dragEnd(GameObject obj, Vector3 dragPos, Vector2 dragPos2D) {
		// Releases only while aiming, so a release outside Aiming does not shoot.
		if (state != State.Aiming) {
			return false;
		}

		dragPosEnd = dragPos2D;
		if (controlMode == ControlMode.Drag) {
			dragRelease();
		} else {
			tapRelease();
		}
		return true;
	}

	public void ballChangedState(ColorBall ball, ColorBall.BallState fromState, ColorBall.BallState toState) {
		// Only the end of an active shot is judged here.
		if (state == State.ShotActive && toState == ColorBall.BallState.Resting) {
			 if (ball.isStuckToObstacle) {
				setState(State.Ready);
			} else if (findNearbyNodes(ball)) {
				setState(State.Ready);
			} else if (!hitGoal) {
				setState(State.ShotFailed);
				gameDelegate.hitKill(ball, null);
			}
		}
	}

	private bool findNearbyNodes(ColorBall ball) {
		Vector2 pos = ball.getPosition();
		float radius = ball.getSize();
		// The overlap radius equals the ball size and only obstacle layers are tested.
		int mask = LayerModel.MaskIn(LayerModel.Presets.Obstacles);
		int hitCount = Physics2D.OverlapCircleNonAlloc(pos, radius, hitCastResults, mask);
		bool consumedObstacle = false;

		if (hitCount > 0) {
			for (int i = 0; i < hitCount; i++) {
				Collider2D col = hitCastResults[i];
				LevelItemWorldCup items = col.GetComponentInParent<LevelItemWorldCup>();
				if (items != null) {
					// Every overlapped player item is consumed, but only the first one moves the
					// checkpoint tracking to the next target.
					consumeObstacle(items, !consumedObstacle);	// only track next of first ( shouldnt be more than one )
					consumedObstacle = true;
				}
			}
		}

		return consumedObstacle;
	}

	private void consumeObstacle(LevelItem item, bool trackNext = true) {
		if (item == null) {
			return;
		}

		LevelItemWorldCup nextPlayer = item.GetComponentInParent<LevelItemWorldCup>();
		// Runs before trackNextItem because it copies nextSafeColor, which still holds the colour
		// chosen for this item; trackNextItem then overwrites it for the following one.
		getSafeParameters(nextPlayer);
		nextPlayer.consumeObstacle();
		if (trackNext) {
			setState(State.Ready);
			// Stops the ball so it rests on the player before the next shot.
			activeBall.stopRolling();
			trackNextItem(nextPlayer);
			activeBall.switchColor(nextSafeColor);
		}

	}

	private void getSafeParameters(LevelItem item) {
		bool update = true;
		if (lastCollectedItem != null) {
			float curProgress = 0f;
			float itemProgress = 1f;
			if (LevelLayoutModel.Instance != null) {
				curProgress = LevelLayoutModel.Instance.calculateItemProgress(lastCollectedItem);
				itemProgress = LevelLayoutModel.Instance.calculateItemProgress(item);
			}
			// The checkpoint never moves backwards: if the last collected item is at progress 0.6
			// and this one at 0.4, lastSafePos and lastSafeColor stay unchanged. Without a layout
			// model, progress defaults to 0 against 1, so the update happens.
			if (itemProgress < curProgress) {
				update = false;
			}
		}

		if (update) {
			lastCollectedItem = item;
			if (item is LevelItemWorldCup) {
				LevelItemWorldCup player = (LevelItemWorldCup)item;
				lastSafePos = player.getTargetPosition();
			} else {
				lastSafePos = item.transform.position;
			}
			lastSafeColor = nextSafeColor;
		}
	}

	private LevelItem findNextItem() {
		LevelItem result = null;
		System.Object sourceManager = null;
		// The level layout model is preferred; the level editor organizer is used when no layout
		// model exists.
		if (LevelLayoutModel.Instance != null) {
			sourceManager = LevelLayoutModel.Instance;
		} else if (LevelEditorOrganizer.Instance != null) {
			sourceManager = LevelEditorOrganizer.Instance;
		}

		if (sourceManager != null) {
			LevelItem nextItem = lastTarget;
			// Walks forward from lastTarget, skipping any item that is neither a player nor the
			// level end, and stops at the first match or at the end of the list.
			do {
				nextItem = ((ILevelItemManager)sourceManager).getNextItem(nextItem);
				if (nextItem == null) {
					break;
				}
				if (nextItem is LevelItemWorldCup || nextItem is LevelItemEnd) {
					result = nextItem;
				}
			} while (result == null);

			if (result != null) {
				return result;
			}
		}
		return null;
	}

	/// <summary>
	/// Same targeting as trackNextItem, but aims at the given item directly rather than searching
	/// past it.
	/// </summary>
	private void trackItem(LevelItem targetItem) {
		gameCamera.clearSecondaryTargets();
		if (targetItem != null) {
			if (targetItem is LevelItemWorldCup) {
				LevelItemWorldCup targetPlayer = (LevelItemWorldCup)targetItem;
				gameCamera.addSecondaryTarget(targetPlayer.targetNode);
				nextAimTransform = targetPlayer.targetNode;
			} else if (targetItem is LevelItemEnd) {
				LevelItemEnd targetEnd = (LevelItemEnd)targetItem;
				nextAimTransform = targetEnd.finishLine;
				gameCamera.addSecondaryTarget(nextAimTransform);
			}
			nextSafeColor = targetItem.endlessForceSwitch;
		}
		setAimBias(targetItem);
	}

	private void trackNextItem(LevelItem fromItem) {
		gameCamera.clearSecondaryTargets();
		// lastTarget is stored first because findNextItem searches forward from it.
		lastTarget = fromItem;
		LevelItem targetItem = findNextItem();
		if (targetItem != null) {
			if (targetItem is LevelItemWorldCup) {
				LevelItemWorldCup targetPlayer = (LevelItemWorldCup)targetItem;
				gameCamera.addSecondaryTarget(targetPlayer.targetNode);
				nextAimTransform = targetPlayer.targetNode;
			} else if (targetItem is LevelItemEnd) {
				LevelItemEnd targetEnd = (LevelItemEnd)targetItem;
				nextAimTransform = targetEnd.finishLine;
				gameCamera.addSecondaryTarget(nextAimTransform);
			}
			// The next item decides which colour the ball takes when it lands there.
			nextSafeColor = targetItem.endlessForceSwitch;
		}
		setAimBias(targetItem);
	}

	private void setAimBias(LevelItem item) {
		// Without a target or a ball the sweep is centred straight up.
		if (item == null || activeBall == null) {
			aimBiasAngle = 0f;
		} else {
			Vector3 target;
			if (item is LevelItemWorldCup) {
				LevelItemWorldCup targetWC = (LevelItemWorldCup)item;
				target = targetWC.getTargetPosition();
			} else {
				target = item.getPositionEnd(Vector3.up);
			}
			Vector3 relative = target - activeBall.getPosition();
			Vector2 unitVec = (Vector2)relative.normalized;
			// Angle from the target direction to straight up: a target up and to the right at
			// (1,1) gives 45 degrees, which the default limit of 10 clamps to 10, and a positive
			// bias leans the sweep toward +x.
			float biasAngle = Vector2.SignedAngle(unitVec, Vector2.up);
			aimBiasAngle = Mathf.Clamp(biasAngle, -aimBiasAngleMax, aimBiasAngleMax);
		}
	}

    private void resetAimLine()	{
        if (aimLine == null) {
            return;
        }
        Vector3 startPos = activeBall.mTransform.position;

        // Keeps the renderer's point count unchanged and places every point on the ball.
        int count = aimLine.positionCount;
        for (int i = 0; i < count; ++i) {
            aimLine.SetPosition(i, startPos);	// prefer this solution so it doesnt have to change index count
        }
    }

	void updateAimLine() {
		if (activeBall == null || aimLine == null) {
			return;
		}
		// TapHold shows the line in Ready and Aiming because the direction is already sweeping
		// before the press; Drag shows it only while aiming.
		if (controlMode == ControlMode.TapHold) {
			if (state == State.Ready || state == State.Aiming) {
				aimLine.enabled = true;
			} else {
				aimLine.enabled = false;
			}
		} else {
			if (state != State.Aiming) {
				aimLine.enabled = false;
			} else {
				aimLine.enabled = true;
			}
		}

		if (aimLine.enabled) {
			int lineCount = aimLine.positionCount;
			Vector3 startPos = activeBall.mTransform.position;
			float ramp;
			if (controlMode == ControlMode.Drag) {
				ramp = aimFXRampTimeDrag <= 0 ? 1f : Mathf.Clamp01(stateTime / aimFXRampTimeDrag);
			} else {
				ramp = aimFXRampTime <= 0 ? 1f : Mathf.Clamp01(stateTime / aimFXRampTime);
			}

			// With the default 0 to 3 range, power 0.5 gives 1.5 units; with ramp 0.5 the line
			// reaches 0.75 units.
			float aimPowerAmount = Mathf.Lerp(aimFXMinMax.x, aimFXMinMax.y, aimPower);
			Vector3 endPos = startPos + new Vector3(aimDir.x, aimDir.y, 0f) * ramp * aimPowerAmount;
			if (lineCount == 2) {
				aimLine.SetPosition(0, startPos);
				aimLine.SetPosition(1, endPos);
			} else {
				for (int i = 0; i < lineCount; i++) {
					// Dividing by lineCount - 1 spreads the points over [0, 1], so the last one
					// reaches endPos. With 4 points the fractions are 0, 1/3, 2/3 and 1.
					float pct = Mathf.Clamp01((float)i / Mathf.Max(1, lineCount - 1));
					aimLine.SetPosition(i, Vector3.Lerp(startPos, endPos, pct));	// prefer this solution so it doesnt have to change index count
				}
			}

			// The line takes the ball sprite's current colour every frame; setAimLineColor returns
			// early when it has not changed.
			setAimLineColor(activeBall.sprite.color);
		}
	}

	void setAimLineColor(Color newColor) {
		if (lastAimLineColor != newColor) {
			lastAimLineColor = newColor;
			// When a gradient exists, every colour key is set to the new colour while the alpha
			// keys are kept, and the gradient is assigned back to the renderer.
			Gradient alg = aimLine.colorGradient;
			if (alg != null) {
				if (aimLineColors == null) {
					aimLineColors = alg.colorKeys;
				}
				if (!newColor.Equals(alg.colorKeys[0])) {	// had to make new ones
					for (int c = 0; c < aimLineColors.Length; ++c) {
						aimLineColors[c].color = newColor;
					}
					alg.SetKeys(aimLineColors, alg.alphaKeys);
					aimLine.colorGradient = alg;
				}
			} else {
				// Without a gradient, the line fades from the colour to fully transparent.
				aimLine.startColor = newColor;
				aimLine.endColor = Colors.alpha(newColor, 0f);
			}

		}
	}

	void tapRelease() {
		activeBall.rollingDrag = ballFrictionShoot;
		// With the default 5 to 20 speed range, power 0.5 shoots at 12.5.
		float shotSpeed = Mathf.Lerp(ballShootSpeed.x, ballShootSpeed.y, aimPower);
		activeBall.rollTo(aimDir, shotSpeed);
		setState(State.ShotActive);
	}

	void dragRelease() {
		computeDragAim(dragPosEnd);
		// A release while the ball is still moving does nothing, and the state stays Aiming.
		if (activeBall.getState() != ColorBall.BallState.Resting) {
			return;
		}
		activeBall.rollingDrag = ballFrictionShoot;
		float shotSpeed = Mathf.Lerp(ballShootSpeed.x, ballShootSpeed.y, aimPower);
		activeBall.rollTo(aimDir, shotSpeed);
		setState(State.ShotActive);
	}

	float computeDragAim(Vector2 inputPos) {
		Vector3 worldTarget = gameCamera.worldPos(inputPos);
		Vector3 ballPos = activeBall.getPosition();

		// aimAhead shoots toward the pointer; otherwise the shot goes away from it, like pulling
		// back a slingshot.
		if (aimAhead) {
			aimDir = (Vector2)(worldTarget - ballPos);
		} else {
			aimDir = (Vector2)(ballPos - worldTarget);
		}
		// Returns the unnormalised distance from ball to pointer in world units.
		float posDist = aimDir.magnitude;
		aimDir.Normalize();
		return posDist;
	}

    public void ballEnteredBoost(ColorBall ball, GameObject boost) {
		audioModel.Play(audioModel.ballHitSpeedupTrigger, 0f);
		var booster = boost.GetComponent<TriggerBoostPower>();
		if (booster != null) {
			Vector2 currVec = ball.mRB.velocity;
			float speed = currVec.magnitude;
			// Speed is raised to at least boostSpeedMin and then boostSpeedAdd is added: with the
			// defaults, 4 becomes 15 and 12 becomes 17. A ball with zero velocity stays still
			// because a zero vector normalises to zero.
			if (speed < boostSpeedMin) {
				speed = boostSpeedMin;
			}
			speed += boostSpeedAdd;
			ball.mRB.velocity = currVec.normalized * speed;
		}
    }

	public void ballEnteredTeleport(ColorBall ball, GameObject obj) {
		audioModel.Play(audioModel.ballTeleported, 0f);
	}

	public void ballEnteredGoal(ColorBall ball, GameObject goal, bool goalPlayer, bool goalAI) {
		// Setting hitGoal stops ballChangedState from killing the ball when it comes to rest after
		// the goal.
		hitGoal = true;	// goal node hit already
		FX.instance.spawnLevelDone(ball.mTransform);
		gameDelegate.levelComplete(1.3f, null);
	}

	public void obstacleEnteredGoal(PhysicalObstacle ob, GameObject goal) {
		// An obstacle pushed into the goal completes the level the same way the ball does.
		hitGoal = true;	// goal node hit already
		FX.instance.spawnLevelDone(ob.transform);
		gameDelegate.levelComplete(1.3f, null);
	}

	public enum State {
		Ready,
		Aiming,
		ShotActive,
		ShotFailed,
		LevelComplete
	}
}
