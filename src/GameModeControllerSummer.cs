using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

using Tether;

public class GameModeControllerSummer : GameModeController, IGravityGameDelegate, ICurrentFlowGameDelegate, ICameraTrackingGameDelegate
{
	/// <summary>
	/// Set in setupLayoutDelegate; this holds the most recently set-up controller.
	/// </summary>
	public static GameModeControllerSummer instance;
	
	[Header("Audio")]
	// Audio:
	public ModeAudioModelSummer audioModel;

	private Vector2 cameraDir = Vector2.up;
	private Vector2 gravityDir = Vector2.down;
	[HideInInspector]
	private float gravityScale = 1.0f;

	private Vector2 slideDir = Vector2.right;
	[HideInInspector]
	private float slideSpeed = 0.0f;

	private TriggerSwitchCurrent activeFlow = null;

	// Parameters for background FX graphics:
	[Header("Background FX")]
	private Transform backgroundFXParent = null;
	public float backgroundFXAngleTime = 0.1f;
	private float backgroundFXAngleTarget = 0.0f;
	private float backgroundFXAngleSpeed = 0f;
	public bool setBackgroundColor = false;
	public Color backgroundColor = Colors.switchGray();

	// Attributes for making a safe jump
	public Vector3 lastMoveToPos = Vector3.zero;
	public Vector3 lastGravityDir = Vector3.down;
	public Vector2 lastCameraDir = Vector2.up;
	public Vector2 lastCameraOffset = Vector2.zero;
	private Collider2D[] hitCastResults = null;

	// Optional layout start:
	private LevelItemStartSummer startItemSummer = null;
	private Tether.LevelItem nextItem = null;

	[Header("Tutorial")]
	// Parameters for tutorial
	public bool forceTutorial = false;
	private GameObject tutorialParent = null;
	public GameObject modeTutorialPrefab;

    [Header("Ball Mechanics Parameters")]
    [Tooltip("Jump side, up, decay time parameters for regular ball")]
    public float ballDefaultSideFriction = 1.0f;
    public Vector3 ballDefaultJumpUpSideDecay = new Vector3(8.0f, 11.0f, 0.1667f);
    public Vector2 ballGravityDefault = new Vector2(3.0f, 1.0f);

    [Tooltip("Jump side, up, decay time parameters for horizontal ball")]
    public float ballHorizSideFriction = 1.0f;
    public Vector3 ballHorizJumpUpSideDecay = new Vector3(8.0f, 11.0f, 0.1667f);
    public Vector2 ballGravityHoriz = new Vector2(3.0f, 1.0f);

    // Spawning:
    private Tether.PrefabPool prefabPool;

    [Header("Water Jump FX")]
    public GameObject jumpFXDefault = null;

	// Debug: ignore kill boxes after a while for autoplay mode...
	private bool ignoreKillTriggers = false;

    [Header("Input Controls")]
    public bool sideJumpUseScreenSpace = false;

    public override void setupLayoutDelegate()
	{
        // Keep track of self
		instance = this;
		
		// Set up custom level layout support.
		layoutDelegate = new LevelLayoutDelegateGravity();
	}

	public override void activate(IGameControllerDelegate newDel, ColorSwitchCamera cam)
	{
		// Call the base version:
		base.activate(newDel, cam);

        warmupPrefabs();

		// Lazy allocation
		if (hitCastResults == null)
		{
			// Eight slots cap the overlap query in clearNearestSwitcher. Any hits beyond the
			// eighth are not seen.
			hitCastResults = new Collider2D[8];
		}

		// Set up camera for this mode:
		adjustCamera();

		viewTutorial();

		// Hack to avoid cleanliness scoring...
        if (LevelLayoutModel.Instance != null)
        {
            LevelLayoutModel.Instance.disableEndlessHighScore();
        }
	}

    private void warmupPrefabs()
    {
        // Spawning:
        prefabPool = new PrefabPool(transform);
        // Warmup star prefabs:
        foreach (StarScheduleEntry se in starSchedule)
        {
            prefabPool.warmup(se.prefab, 4);
        }

        // Warmup "water" sound pool
        prefabPool.warmup(jumpFXDefault, 2);
    }

    public override void spawnFXPrefabs()
	{
		if ((fxPrefabs != null) && (fxPrefabs.Length > 0))
		{
			for (int pp = 0; pp < fxPrefabs.Length; pp++)
			{
				GameObject newParent = UnityEngine.Object.Instantiate(fxPrefabs[pp]);

				// Note: spawn relative to *game objects* - not the camera.
				// So FX stay in background even when game ends...
				newParent.transform.SetParent(transform, false);

				// The first spawned is assumed to control background FX:
				if (backgroundFXParent == null)
				{
					backgroundFXParent = newParent.transform;
				}
			}
		}
	}

	public override void reset()
	{
		base.reset();

        // Triggers get this controller as their delegate again on every reset. Gravity triggers
        // also reset their uses, so each can fire once more in the new run.
        foreach (var tsg in TriggerSwitchGravity.ActiveTriggers)
        {
            tsg.setDelegate(this);
            tsg.resetUses();
        }

		foreach (var tsc in TriggerSwitchCurrent.ActiveTriggers)
		{
			tsc.setDelegate(this);
		}
		
		foreach (var tc in TriggerCameraTracking.ActiveTriggers)
		{
			tc.setDelegate(this);
		}

		// Reactivate the start item, if any
		if (startItemSummer != null)
		{
			startItemSummer.gameObject.Activate();
		}

        // Reset last move to pos
        lastMoveToPos = getBallStartPosition();
        lastGravityDir = gravityDir;
        lastCameraDir = cameraDir;
        if (startItemSummer != null)
        {
            lastCameraOffset = startItemSummer.getCameraStart();
        }

		ignoreKillTriggers = false;
		resetGravity();
        setBallJumpParams();
    }

    public override void autoTapBall()
    {
        base.autoTapBall();
        ignoreKillTriggers = true;
    }

    public override IEnumerator autoTapRepeat(ColorBall ball)
    {
        float autoTapRepeatTime = 0.25f;
        WaitForSeconds tapWait = new WaitForSeconds(autoTapRepeatTime);

        // The coroutine alternates right and left sides every 0.25 seconds until autoTapActive is
        // cleared.
        bool sideRight = true;

        autoTapActive = true;
        while (autoTapActive)
        {
            // AI hack: auto flip left and right.
            tapStartSided(sideRight);
            sideRight = !sideRight;
            yield return tapWait;
        }
    }

    public override bool shouldKillTriggerDeath(ColorBall ball, GameObject killObject)
    {
        return !ignoreKillTriggers;
    }

    private void clearNearestSwitcher(LevelItem fromItem)
	{
		Vector3 ballPos = activeBall.getPosition();
		Vector2 ballVec = new Vector2(ballPos.x, ballPos.y);
		// Every color switcher within 1 unit of the ball is despawned and kept from respawning, so
		// a continue does not drop the ball onto a switcher.
		float checkRadius = 1.0f;
		
		int layersToCheck = LayerModel.MaskIn(LayerModel.Presets.Obstacles);
		
		int numHits = Physics2D.OverlapCircleNonAlloc(ballVec, checkRadius, hitCastResults, layersToCheck);
		if (numHits > 0)
		{
			for (int oo = 0; oo < numHits; oo++)
			{
				// Hack: Overkill - clear all switchers found in the region...
				Collider2D chr = hitCastResults[oo];
				CollectibleTrigger trigger = chr.GetComponent<CollectibleTrigger>();

				if (trigger != null)
				{
					Collectible tCol = trigger.parent;
					if (tCol.type == Collectible.Type.ColorSwitch)
					{
						tCol.despawnItem();
						tCol.autoSpawn = false;
					}
				}
			}
        }

        // In addition to the above, set up switchers near the current level item to not spawn:
        if (fromItem != null && fromItem is LevelItemGravity)
        {
            float padding = 0.5f;
            ((LevelItemGravity)fromItem).disableSwitcherNear(activeBall.getPosition(), activeBall.getSize() + padding);
        }
    }

	private LevelItem findNextItem(LevelItem fromItem)
	{
		LevelItem nextItem = null;
		ILevelItemManager orgInterface = null;
		
		// Next item:
		if (LevelLayoutModel.Instance != null)
		{
			orgInterface = LevelLayoutModel.Instance;
		}
		else if (LevelEditorOrganizer.Instance != null)
		{
			orgInterface = LevelEditorOrganizer.Instance;
		}

		if (orgInterface != null)
		{
			LevelItem item = fromItem;
			// Walks forward, skipping any item that is neither gravity nor end. A null result ends
			// the walk and returns null.
			do
			{
				item = orgInterface.getNextItem(item);
				if (item == null)
				{
					break;
				}
				else
				{
					// Do something with the item
					if ((item is LevelItemGravity) || (item is LevelItemEnd))
					{
						nextItem = item;
					}
				}
			} while (nextItem == null);
			if (nextItem != null)
			{
				return nextItem;
			}
		}
		return null;
	}

	public override void setupStartItem(GameObject obstacleParent)
	{
		base.setupStartItem(obstacleParent);

		// See if it's valid:
		if (startItem is LevelItemStartSummer)
		{
			startItemSummer = (LevelItemStartSummer)startItem;
		}
		else
		{
			startItemSummer = null;
		}
	}

	private void adjustCamera()
	{
		if (setBackgroundColor)
		{
			Camera cam = gameCamera.getCamera();
			cam.backgroundColor = backgroundColor;
		}
		
		// Allow camera to pan at will:
        gameCamera.enableBoundary(false);

		// Killbox triggers apply in this mode:
        gameCamera.enableKill();

        // Starting direction:
        gameCamera.setTrackingStyle(ColorSwitchCamera.TrackingStyle.AlongRay);
        if (activeBall != null)
            gameCamera.setTrackingRay(activeBall.getPosition(), cameraDir);
        else
            gameCamera.setTrackingRay(Vector3.zero, cameraDir);
    }

    private void viewTutorial()
	{
        
        if (modeTutorialPrefab != null)
		{
			// Perform tutorial animation if this is the first time in the mode.
			if ((forceTutorial == true) || (SettingsModel.checkCheckpoint(AppModel.Mode.Gravity, true) == false))
			{
				// Tutorial animation!
				tutorialParent = UnityEngine.Object.Instantiate(modeTutorialPrefab);
				tutorialParent.transform.SetParent(getUIParent(false), false);
            }
		}
	}

	private void resetGravity()
	{
		// With no start item, everything falls back to up camera, down gravity, right slide, scale
		// 1 and no current.
		if (startItemSummer == null)
		{
			cameraDir = Vector2.up;
			gravityDir = Vector2.down;
			slideDir = Vector2.right;
			gravityScale = 1.0f;
			slideSpeed = 0.0f;
			activeFlow = null;
			updateBackgroundTargetAngle();
			
			// Need to reset tracking back:
			gameCamera.setTrackingRay(lastMoveToPos, cameraDir);
		}
		else
		{
			gravityDir = startItemSummer.gravityDirection;
			gravityScale = startItemSummer.gravityScale;
			
			setDefaultCurrent();
			setDefaultCamera();
			
			// Get the starting angle set up
			updateBackgroundTargetAngle();
		}
	}

	private void setDefaultCamera()
	{
		cameraDir = startItemSummer.cameraDirection;
        lastCameraOffset = startItemSummer.getCameraStart();
        gameCamera.setTrackingRay(lastCameraOffset, cameraDir);
	}

	private void setDefaultCurrent()
	{
		// Without a start item, the default is a right slide with no speed, as in resetGravity.
		slideDir = (startItemSummer != null) ? startItemSummer.slideDirection : Vector2.right;
		slideSpeed = (startItemSummer != null) ? startItemSummer.slideSpeed : 0.0f;
		activeFlow = null;

		if (activeBall != null)
        {
			activeBall.setFloatingCurrent(slideDir, slideSpeed);
        }
	}

	public override void trackBall(bool firstBall)
	{
		// The base class does the actual camera tracking:
		base.trackBall(firstBall);

        setBallJumpParams();

		// The active ball needs to start floating again after being killed:
		activeBall.setCustomGravity(gravityDir, gravityScale, Vector2.right, 0.0f, true);
		activeBall.setFloatingCurrent(slideDir, slideSpeed);
		activeBall.setResting();
	}

    private void setBallJumpParams()
    {
        // If the ball is null, then do nothing!
        if (activeBall == null)
            return;

        // A mostly vertical camera direction uses the default jump set; anything else uses the
        // horizontal set. For (0.6, 0.8) the vertical part is larger, so the default set applies.
        if (Mathf.Abs(cameraDir.y) > Mathf.Abs(cameraDir.x))
        {
            activeBall.setCustomJumpParams(ballDefaultJumpUpSideDecay.x, ballDefaultJumpUpSideDecay.y, ballDefaultJumpUpSideDecay.z, ballDefaultSideFriction, ballGravityDefault.x, ballGravityDefault.y);
        }
        else
        {
            activeBall.setCustomJumpParams(ballHorizJumpUpSideDecay.x, ballHorizJumpUpSideDecay.y, ballHorizJumpUpSideDecay.z, ballHorizSideFriction, ballGravityHoriz.x, ballGravityHoriz.y);
        }
    }

	// ICameraTrackingGameDelegate
	public void ballEnteredCameraTracking(ColorBall ball, TriggerCameraTracking trigger)
	{
		// Direction:
		cameraDir = trigger.getDirection();
        lastCameraDir = cameraDir;

        gameCamera.setTrackingRay(ball.getPosition(), cameraDir);

        // Set up the ball's jumping a bit differently depending on jump direction
        setBallJumpParams();
    }

	// ICameraTrackingGameDelegate
	public void ballExitedCameraTracking(ColorBall ball, TriggerCameraTracking trigger)
	{
	}

	// ICurrentFlowGameDelegate
	public void ballExitedCurrentFlow(ColorBall ball, TriggerSwitchCurrent flow)
	{
		// Only leaving the current that was most recently entered restores the default current.
		// Leaving an older overlapping flow changes nothing.
		if (flow != activeFlow)
		{
			return;
		}
		
		if (flow.disableOnExit == true)
		{
			// Just do it... could be a null flow
			activeBall.clearFloatingCurrent();
			setDefaultCurrent();
		}
	}

	// ICurrentFlowGameDelegate
	public void ballEnteredCurrentFlow(ColorBall ball, TriggerSwitchCurrent flow)
	{
		Vector3 tflowDir = new Vector3(flow.slideDirection.x, flow.slideDirection.y, 0.0f);
		// The slide direction is turned by the trigger's rotation, so a rotated trigger pushes
		// along its own axes.
		slideDir = flow.transform.TransformDirection(tflowDir);
		slideSpeed = flow.slideSpeed;
		activeFlow = flow;
		
		activeBall.setFloatingCurrent(slideDir, slideSpeed);
	}

	// IGravityGameDelegate
	public void ballEnteredGravity(ColorBall ball, TriggerSwitchGravity grav)
	{
        // Each gravity trigger takes effect only once until reset calls resetUses.
        if (grav.timesUsed > 0)
        {
            return;
        }

        Vector3 oldGravDir = gravityDir;
		Vector3 gravVec = new Vector3(grav.gravityDirection.x, grav.gravityDirection.y, 0.0f);
		gravityDir = grav.transform.TransformDirection(gravVec);

		gravVec = new Vector3(grav.slideDirection.x, grav.slideDirection.y, 0.0f);
		slideDir = grav.transform.TransformDirection(gravVec);
		gravityScale = grav.gravityScale;
		slideSpeed = grav.slideSpeed;
		activeBall.setFloatingCurrent(gravityDir, gravityScale, slideDir, slideSpeed);

		lastMoveToPos = grav.transform.position;
        activeBall.setRayAlign(lastMoveToPos, gravityDir);

        // Add pseudo inline physics effect
        float cosTheta = 0.9f;
        float dotProd = Vector3.Dot(oldGravDir, gravityDir);
        if (dotProd < cosTheta)
        {
            // Boost if direction change goes above a reasonable angle...
            activeBall.addInlineBoost();
        }

        updateBackgroundTargetAngle();
	}

	public override void itemCollected(Collectible item, ColorBall withBall, ColorPaddle withPaddle)
	{
        switch (item.type)
        {
            case Collectible.Type.Star:
                // A child item is stored as its parent, so continues work from the whole level
                // item.
                if (item.itemParent != null)
                {
                    lastCollectedItem = item.itemParent;
                }
                else
                {
                    lastCollectedItem = item;
                }

                // If the item was the start absolute, then track it in endless mode.
                if ((startItemSummer != null) && (GameModeModel.isEndless(AppModel.ActiveMode)))
                {
                    startItemSummer.gameObject.Deactivate();
                }
                break;
            case Collectible.Type.ColorSwitch:
                if (item.itemParent != null)
				{
					lastCollectedItem = item.itemParent;
				}
				else
				{
					lastCollectedItem = item;
				}

				// Safe color is tracked based on collected color switcher:
				lastSafeColor = activeBall.colorType;
				break;
			default:
				break;
        }
	}

	public override bool shouldContinue(GameSession game, LevelItem fromObstacle)
	{
        if (GameModeModel.isEndless(AppModel.ActiveMode))
        {
            // The endless-mode continue needs both the minimum score and a percentage of the top
            // score. With a top score of 200 and a target of 50, a score of 100 or more qualifies.
            if (game.score >= endlessContinueMinScore)
            {
                float lastTopEndlessScore = ProgressModel.Instance.getTopScore(AppModel.ActiveMode);
                if (game.score >= (lastTopEndlessScore * endlessContinueScoreTarget * 0.01f))
                {
                    return true;
                }
            }
        }
        else
        {
            float itemProg;
            if (lastCollectedItem != null)
            {
                itemProg = LevelLayoutModel.Instance.calculateItemProgress(lastCollectedItem);
            }
            else
            {
                itemProg = LevelLayoutModel.Instance.calculateItemProgress(fromObstacle);
            }

            if (game.score >= levelContinueMinScore)
            {
                // The continue target is a percentage compared against progress on a 0 to 1 scale.
                // A target of 40 needs progress of at least 0.4.
                if (itemProg >= (levelContinueScoreTarget * 0.01f))
                {
                    return true;
                }
            }
        }
		return false;
	}

	public override Vector3 getSafeLocation(LevelItem hitObstacle)
	{
		// Can optionally search between safestPos, hitObstacle.
		return LevelLayoutModel.Instance.getSafeLocation(lastSafePos, hitObstacle);
	}

	public override void continueGame(LevelItem hitObstacle)
	{
		// Initialize the base version
		base.continueGame(hitObstacle);
		
		// Adjust ball properties as needed on continue
		activeBall.setFloatingCurrent(gravityDir, gravityScale, slideDir, slideSpeed);
		activeBall.setResting();

		// Spawn ball and position camera at last obstacle position...
		LevelItem item = lastCollectedItem;

        // Falls back to the obstacle that was hit when nothing has been collected yet.
        if (item == null)
        {
			item = hitObstacle;
		}

		// Figure out the next checkpoint along the track...
		clearNearestSwitcher(item);

		gameCamera.setTrackingRay(lastMoveToPos, cameraDir);
	}

	public override bool tapStart(Vector2 inputPos)
	{
        if (activeBall == null)
        {
            return false;
        }

        Vector3 relBallPos = gameCamera.WorldToScreen(activeBall.getPosition());

        bool sideRight = (inputPos.x >= relBallPos.x);

        if(sideJumpUseScreenSpace)
        {
            // In screen-space mode the side depends on which half of the screen was tapped, not on
            // where the ball is.
            sideRight = (inputPos.x >= Screen.width * 0.5f);
        }
        else
        {
            sideRight = (inputPos.x >= relBallPos.x);
        }

        if (tapStartSided(sideRight) == false)
		{
			return false;
		}

		// Manage "last safe pos" as furthest (maximum) position...
		if (isNewPositionFurther(lastSafePos, activeBall.mTransform.position))
		{
			lastSafePos = activeBall.mTransform.position;
		}

		// Jump sound:
		audioModel.Play(audioModel.tapBall);
		return true;
	}

	private bool tapStartSided(bool sideRight)
	{
		if (activeBall == null || activeBall.addForceFloating(sideRight) == false)
		{
			return false;
		}

        // Call optional version with "no force" so we know it's there:
        spawnTapFX(activeBall);

        if(jumpFXDefault != null)
        {
            // Spawn object from pool if available:
            GameObject fxParent = null;

            if (fxParent == null)
            {
                fxParent = prefabPool.getInstance(jumpFXDefault);
            }

            // Spawn underwater FX:
            if (fxParent != null)
            {
                FollowTrackedObject ftObj = fxParent.GetComponent<FollowTrackedObject>();

                if(ftObj != null)
                {
                    // Already has follow, use it:
                    ftObj.setParent(activeBall.mRB, activeBall.getVelocity());
                }
                else
                {
                    // Default is to stay attached:
                    Transform newFXTrans = fxParent.transform;
                    newFXTrans.SetParent(activeBall.mTransform, false);
                    newFXTrans.localPosition = Vector3.zero;

                    Vector2 rotFwd = activeBall.getVelocity();

                    // Make sure that it's facing the move direction as much as possible...
                    Vector2 wUP = rotFwd.normalized;
                    // The angle runs from up to the velocity. Velocity (1, 0) gives -90, so the FX
                    // faces right.
                    float signedAngle = Vector2.SignedAngle(Vector2.up, wUP);
                    newFXTrans.localEulerAngles = new Vector3(0, 0, signedAngle);
                }
            }
        }

		return true;
	}

	private void Update()
	{
		updateBackgroundFX();
	}

	private void updateBackgroundTargetAngle()
	{
		// The values are clamped at ±1 because Acos is undefined outside [-1, 1]. Down maps to 0
		// and up maps to 180.
		if (gravityDir.y <= -1.0f)
		{
			backgroundFXAngleTarget = 0.0f;
		}
		else if (gravityDir.y >= 1.0f)
		{
			backgroundFXAngleTarget = 180.0f;
		}
		else
		{
			// Calculate the angle off of the up vector.
			backgroundFXAngleTarget = Mathf.Acos(-gravityDir.y) * Mathf.Rad2Deg;
		}
		
		// Gravity with a negative x mirrors the angle. Gravity (-1, 0) gives Acos(0) = 90, which
		// becomes -90.
		if (gravityDir.x < 0)
		{
			backgroundFXAngleTarget = -backgroundFXAngleTarget;
		}
	}

	private void updateBackgroundFX()
	{
		if (backgroundFXParent == null)
		{
			// No parameter object...
			return;
		}
		
		// Slowly adjust source to match target...
		float oldSource = backgroundFXParent.eulerAngles.z;
		// SmoothDampAngle takes the shortest way around the circle, reaching the target in about
		// backgroundFXAngleTime seconds.
		float newSource = Mathf.SmoothDampAngle(oldSource, backgroundFXAngleTarget, ref backgroundFXAngleSpeed, backgroundFXAngleTime);

		backgroundFXParent.eulerAngles = new Vector3(0, 0, newSource);
	}
}
