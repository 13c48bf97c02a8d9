using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Tether;

/// <summary>
/// Handles the player's input and creating the content of the game
/// </summary>
public class GameModeController : MonoBehaviour
{
	/// <summary>
	/// This points to the most recently initialised controller and is never cleared here.
	/// </summary>
	public static GameModeController activeGameMode;

	public AppModel.Mode[] supportedModes;

	public Transform UIParent;

	public enum InputControlStyle
	{
		Tap,
		Drag
	}

	protected IGameControllerDelegate gameDelegate;

	[Header("Interstitial ad cadence")]
	public int gamesUntilAdShown = 5;

	[Header("Input Controller")]
	public InputControlStyle inputStyle;

	[Header("Level Layout rules")]
	public LevelLayoutStyle layoutStyle;

	protected LevelLayoutDelegate layoutDelegate;

	protected LevelCompositionDelegate compositionDelegate;

	[Header("Custom color paletter for obstacles")]
	public Color[] modeColors;

	[Header("Custom ball")]
	public GameObject ballPrefab;
	public GameObject paddlePrefab;

	public GameObject[] obstacleCatalogPrefabs;

	[Header("Level titles")]
	public GameObject levelTitlePrefab;
	public float finishEffectDuration = 1.0f;

	[Header("VFX to spawn on load")]
	public GameObject[] fxPrefabs;

	[Header("Star Drop Schedule")]
	public StarScheduleEntry[] starSchedule;

	[Header("Mode Specific Effects")]
	public FinishEffectType finishEffect;
	public GameObject finishEffectPrefab;

	public CustomEffectParameters[] finishEffectParams;

    [HideInInspector]
    public ColorPaddle activePaddle;

	[HideInInspector]
	public ColorBall activeBall;

	protected ModeTitleView modeTitleStart;
	protected ModeTitleView modeTitleEnd;

	[HideInInspector]
	public List<ColorBall> activeBalls = new List<ColorBall>();
	protected PrefabPool tapFxPool;

	protected LevelItemStart startItem;
	protected LevelItemEnd endItem;
	protected ColorModel.Preset startColor = ColorModel.Preset.Random;
	protected ColorModel.Preset lastSafeColor;
	protected Vector3 lastSafePos;
    protected LevelItem lastCollectedItem;

	protected bool autoTapActive;
	[Header("Continue Settings")]
	public float endlessContinueMinScore = 5.0f;
	public float endlessContinueScoreTarget = 50.0f;
	public float levelContinueMinScore = 3.0f;
	public float levelContinueScoreTarget = 50.0f;
	public int continueTriesEndless = 1;
	public int continueTriesChallenge = 2;

    public bool showTitleStart = true;
    public bool showTitleEnd = true;

	protected bool gameActive;
	protected bool gameStarted;
	protected bool gameDone;

    protected ColorSwitchCamera gameCamera;

	void Awake()
	{
		tapFxPool = new PrefabPool (transform);
		activeBalls = new List<ColorBall>(4);
        init();
	}

	protected virtual void init()
	{
		if (AdModel.Instance != null)
		{
			AdModel.Instance.updateGamesToInterstitialForMode(gamesUntilAdShown);
		}
        activeGameMode = this;
    }

    protected Transform getUIParent(bool smartCanvas = false)
    {
        // The smart canvas is used only when requested and present. Otherwise the tagged UI parent
        // is looked up once and cached, and null is returned if none is tagged.
        if (smartCanvas && SmartCanvas.Instance != null)
        {
            return SmartCanvas.Instance.transform;
        }

        if (UIParent == null)
        {
            GameObject obj = GameObject.FindGameObjectWithTag("UI Parent");
            if (obj != null)
            {
                UIParent = obj.transform;
            }
        }
        return UIParent;
    }

    public GameObject getPaddlePrefab()
    {
        return paddlePrefab;
    }

    public virtual void spawnPaddle()
    {
        // The paddle is created once and then reused. With no prefab, the mode simply has no
        // paddle.
        if (activePaddle == null)
        {
            if (paddlePrefab == null)
            {
                return;
            }

            GameObject paddleObj = Instantiate(paddlePrefab);
            activePaddle = paddleObj.GetComponent<ColorPaddle>();
        }

        if (activePaddle != null)
        {
            activePaddle.gameObject.Activate();
            activePaddle.teleport(getPaddleStartPosition());
        }
    }

	public GameObject getBallPrefab()
	{
		return ballPrefab;
	}

	public virtual ColorBall spawnNewBall()
	{
		GameObject newBallObj = Instantiate(ballPrefab);
		// Layer 14 is assigned to every spawned ball, overriding whatever layer the prefab
		// carries.
		newBallObj.layer = LayerModel.BallsLayer;
		ColorBall newBall = newBallObj.GetComponentInChildren<ColorBall>();

		// Override the ball sprite.
		if (CustomBallModel.Instance != null)
		{
			CustomBallModel.Instance.customizeBall(newBall);
		}

		// Remember the active ball.
		if (!activeBalls.Contains(newBall))
		{
			activeBalls.Add(newBall);
		}
		newBall.Activate();

		if (newBall.tapFx != null)
		{
            // Four tap effects are pooled up front for each new ball.
            tapFxPool.warmup(newBall.tapFx, 4);
		}

		return newBall;
	}

	public virtual void trackBall(bool firstBall)
	{
		// Spawn a new ball, if not prepared before.
		if (activeBall == null)
		{
			activeBall = spawnNewBall();
		}
		else
		{
			activeBall.Activate();
		}

		stopAutoTap();

		if (firstBall)
		{
			lastCollectedItem = null;
			// lastSafePos is seeded with the start point the ball is teleported to below. Taps only
			// move it forward with isNewPositionFurther.
			lastSafePos = getBallStartPosition();
			// In endless this overwrites startColor with the layout's next color, so later calls
			// without look-ahead also return that color until setupStartItem runs again.
			lastSafeColor = getStartColorWithLookAhead();

			activeBall.setColor (lastSafeColor);
			activeBall.teleport( getBallStartPosition() );
		}
	}

    /// <summary>
    /// Removes a ball from the game.
    /// </summary>
    /// <returns>True if it was the last ball.</returns>
    /// <param name="ball">Ball.</param>
    public virtual bool unTrackBall(ColorBall ball)
    {
        bool lastBall = false;
        if (activeBalls.Contains(ball))
        {
            activeBalls.Remove(ball);
        }

        if (activeBall == ball)
        {
            // When the current ball is removed, the next survivor takes its place. The result is
            // true only if the removed ball was activeBall and none remain. Removing any other
            // ball returns false even when the list becomes empty.
            if (activeBalls.Count > 0)
            {
                activeBall = activeBalls[0];
            }
            else
            {
                // No ball left.
                lastBall = true;
            }
        }

        ball.Deactivate();
        return lastBall;
    }

    public virtual void resetBalls()
    {
        for (int i = 0; i < activeBalls.Count; i++)
        {
            activeBalls[i].Deactivate();
        }
        // activeBall is re-added after the clear, so it stays tracked but has just been
        // deactivated. A null activeBall ends up as a null entry.
        activeBalls.Clear();
        activeBalls.Add(activeBall);
    }

    public virtual void stopAutoTap()
    {
        autoTapActive = false;
    }

	public virtual void autoTapBall()
	{
        // Camera tracking is dropped so the auto-tapped ball can leave the view.
        gameCamera.trackObject(null);
		StartCoroutine(autoTapRepeat(activeBall));
	}

	public virtual IEnumerator autoTapRepeat( ColorBall ball )
	{
		float autoTapRepeatTime = 0.25f;

		WaitForSeconds tapWait = new WaitForSeconds(autoTapRepeatTime);

		autoTapActive = true;
		// The loop runs every 0.25 s until stopAutoTap clears the flag or the ball is destroyed.
		// Starting a second coroutine shares the same flag, so one stop ends both.
		while (autoTapActive)
		{
            if (ball != null)
            {
                ball.addForce();
            }
            else
            {
                break;
            }
			yield return tapWait;
		}
	}

	protected ColorModel.Preset getStartColorNoLookAhead()
	{
       switch(startColor)
       {
        case ColorModel.Preset.Random:
        case ColorModel.Preset.None:
        return ColorModel.random();

        case ColorModel.Preset.Random3:
        return ColorModel.random3();

        default:
            // Levels just take the color directly.
        return startColor;
       }
    }

	protected virtual ColorModel.Preset getStartColorWithLookAhead()
	{
		// In endless mode, look ahead to get the first ball's color.
		if (!GameModeModel.isEndless(AppModel.ActiveMode))
		{
			// Not needed.
		}
		else if (LevelLayoutModel.Instance != null)
		{
			startColor = LevelLayoutModel.Instance.getNextColor(startItem);
		}
		return getStartColorNoLookAhead();
	}

	/// <summary>
	/// Returns True if this GameModeController supports the specified game mode.
	/// </summary>
	/// <param name="whichMode">The game mode to check.</param>
	public bool supportsMode(AppModel.Mode whichMode)
	{
		if (supportedModes != null)
		{
			for (int modeIdx = 0; modeIdx < supportedModes.Length; modeIdx++)
			{
				if (supportedModes[modeIdx] == whichMode)
				{
					return true;
				}
			}
		}
		return false;
	}

	public virtual void reset()
	{
		gameStarted = false;
		gameDone = false;
	}

    public virtual void activate(IGameControllerDelegate newDel, ColorSwitchCamera cam)
	{
		gameDelegate = newDel;
        gameCamera = cam;
        gameCamera.disableKill();
        gameCamera.enableBoundary(true);

        if (activeBalls == null)
        {
            activeBalls = new List<ColorBall>();
        }

		// Override the colors from the game mode.
		if (modeColors != null && modeColors.Length == 4)
		{
			ColorModel.instance.setColors(modeColors);
		}

		setupLayoutDelegate();
		setupCompositionDelegate();

		// The runtime layout model is preferred. The editor organizer gets only the layout
		// delegate, with no composition delegate or catalogs.
		if (LevelLayoutModel.Instance != null)
		{
			LevelLayoutModel.Instance.setLayoutDelegate(layoutDelegate);
			LevelLayoutModel.Instance.setCompositionDelegate(compositionDelegate);
			setupCatalogs();
		}
		else if (LevelEditorOrganizer.Instance != null)
		{
			LevelEditorOrganizer.Instance.setExternalLayoutDelegate(layoutDelegate);
		}

		spawnFXPrefabs();

		// Set the input style.
		switch (inputStyle)
		{
		case InputControlStyle.Drag:
			gameObject.AddComponent(typeof(DragDropInputController));
			break;
		// Unknown styles fall through to tap input. The component is added on every call, so
		// activating twice stacks input controllers.
		default:
		case InputControlStyle.Tap:
			gameObject.AddComponent(typeof(TapInputController));
			break;
		}
	}

	public virtual void spawnFXPrefabs()
	{
		if (fxPrefabs == null)
		{
			return;
		}
		foreach (GameObject fxP in fxPrefabs)
		{
			GameObject fx = Instantiate(fxP);
			fx.transform.SetParent (transform, false);
		}
	}

	public virtual void beginGame()
	{
		trackBall(true);

        // Keep the camera focused on the ball.
        gameCamera.moveToStart(getBallStartPosition());
        gameCamera.trackObject(activeBall.gameObject);

        gameActive = true;
		gameStarted = true;

		activeBall.startSimulation();
	}

	public virtual void endGame()
	{
		gameActive = false;
		gameDone = true;
	}

    protected virtual void setupCatalogs()
    {
        if (LevelLayoutModel.Instance == null)
        {
            return;
        }

        if (obstacleCatalogPrefabs != null)
        {
            LevelLayoutModel.Instance.addCatalogPrefabs(obstacleCatalogPrefabs);
        }
    }

    /// <summary>
    /// Sets up how obstacles are layed out in the game. Slowly working this out
    /// with multiple game modes.
    /// </summary>
	public virtual void setupLayoutDelegate()
	{
        layoutDelegate = new LevelLayoutDelegateStackVert();
    }

    public virtual void setupCompositionDelegate()
    {
        compositionDelegate = null;
    }

    /// <summary>
    /// Ask for titles in game that show what mode and level the user is on.
    /// </summary>
	public virtual void updateModeTitles()
	{
        // Endless hides existing titles. Levels instantiate fresh titles on each call without
        // removing earlier ones.
        if (GameModeModel.isEndless(AppModel.ActiveMode))
        {
            // No titles in endless.
            if (modeTitleStart != null)
            {
                modeTitleStart.gameObject.Deactivate();
            }
            if (modeTitleEnd != null)
            {
                modeTitleEnd.gameObject.Deactivate();
            }
        }
        else if (levelTitlePrefab != null)
        {
            if (showTitleStart)
            {
                GameObject newTitle = Instantiate(levelTitlePrefab);
                modeTitleStart = newTitle.GetComponent<ModeTitleView>();
                modeTitleStart.show(AppModel.ModeName(AppModel.ActiveMode), AppModel.ActiveDisplayLevel);
                if (startItem != null)
                {
                    // The start item's own title is hidden so it isn't drawn twice under the
                    // spawned one.
                    startItem.hideTitle();
                    modeTitleStart.transform.position = startItem.getTitlePosition();
                }
            }
            else if (modeTitleStart != null)
            {
                modeTitleStart.gameObject.Deactivate();
            }

            if (showTitleEnd)
            {
                GameObject newTitle = Instantiate(levelTitlePrefab);
                modeTitleEnd = newTitle.GetComponent<ModeTitleView>();
                modeTitleEnd.show(AppModel.ModeName(AppModel.ActiveMode), AppModel.ActiveDisplayLevel);
                if (endItem != null)
                {
                    modeTitleEnd.transform.position = endItem.getTitlePosition();
                }
            }
            else if (modeTitleEnd != null)
            {
                modeTitleEnd.gameObject.Deactivate();
            }
        }
    }

    public virtual void setupStartItem(GameObject obstacleParent)
    {
        startItem = null;
        endItem = null;

        LevelItemStart[] startItems = obstacleParent.GetComponentsInChildren<LevelItemStart>();
        if (startItems != null)
        {
            foreach (LevelItemStart it in startItems)
            {
                startItem = it;
                // Do we need to force the next color as part of a start item for the mode?
                startColor = it.endlessForceSwitch;
                break;
            }
        }
        LevelItemEnd[] endItems = obstacleParent.GetComponentsInChildren<LevelItemEnd>();
        if (endItems != null)
        {
            foreach (LevelItemEnd it in endItems)
            {
                endItem = it;
                break;
            }
        }
    }

	public virtual Vector3 getBallStartPosition()
	{
        if (startItem != null)
        {
            return startItem.transform.TransformPoint(startItem.ballOffset);
        }
        else
        {
            return Vector3.zero;
        }
	}

    public virtual Vector3 getPaddleStartPosition()
    {
        if (startItem != null)
        {
            // The paddle starts at the ball's offset too. Without a start item, both fall back to
            // the world origin.
            return startItem.transform.TransformPoint(startItem.ballOffset);
        }
        else
        {
            return Vector3.zero;
        }
    }

    public virtual void prepareTimer( GameTimerView timerView )
    {
    }

    public virtual void itemSpawning(GameSessionColorSwitch game, Collectible item)
    {
    }

    /// <summary>
    /// Determines if an item may be collected given the ball and paddle collision.
    /// </summary>
    /// <returns><c>true</c>, if collect item was caned, <c>false</c> otherwise.</returns>
    /// <param name="item">Item.</param>
    /// <param name="withBall">With ball.</param>
    /// <param name="withPaddle">With paddle.</param>
    public virtual bool canCollectItem(GameSessionColorSwitch game, Collectible item, ColorBall withBall, ColorPaddle withPaddle)
    {
        // Only stars and color switches return true here. Every other type returns false whether
        // it meets the ball or the paddle.
        switch (item.type) {
            // Stars and toggle switch can be collected by bounce or paddle.
            case Collectible.Type.ColorSwitch:
            case Collectible.Type.Star:
                return true;
        default: // Most other components can be collected only by paddle.
            return false;
        }
    }

    /// <summary>
    /// Actually collects the item.
    /// </summary>
    /// <returns><c>true</c>, if item was collected, <c>false</c> otherwise.</returns>
    /// <param name="item">Item.</param>
    /// <param name="withBall">With ball.</param>
    /// <param name="withPaddle">With paddle.</param>
    public virtual bool collectItem(GameSessionColorSwitch game, Collectible item, ColorBall withBall, ColorPaddle withPaddle)
    {
        return true;
    }

    /// <summary>
    /// Called just after an item is collected, for subclass specific actions.
    /// </summary>
    /// <param name="item">Item.</param>
    public virtual void itemCollected(Collectible item, ColorBall withBall, ColorPaddle withPaddle)
    {
        switch (item.type)
        {
            case Collectible.Type.Star:
            {
                // Collected a star.
                lastCollectedItem = item;
            }
            break;
            case Collectible.Type.ColorSwitch:
            {
                // Switched color.
                lastCollectedItem = item;
                // The safe color is read from the ball after collection, so this must run after
                // the switch has recoloured the ball.
                lastSafeColor = activeBall.colorType;
                lastSafePos = item.transform.position;
            }
            break;
        }
    }

    public virtual GameObject applyStarSchedule()
    {
        // Entries are checked in array order and each eligible one rolls separately, so earlier
        // entries take priority. Each dropChancePct is a percentage from 0 to 100. A null
        // starSchedule throws here.
        foreach (StarScheduleEntry entry in starSchedule)
        {
            if (AppModel.ActiveLevel >= entry.levelThreshold)
            {
                if (RandomModel.Value() * 100.0f < entry.dropChancePct)
                {
                    return entry.prefab;
                }
            }
        }

        return null;
    }

    public virtual int getCollectibleCount(Collectible item)
    {
        return item.getCollectCount();
    }

    public virtual bool isNewPositionFurther( Vector3 oldPos, Vector3 newPos )
    {
        return newPos.y > oldPos.y;
    }

    /// <summary>
    /// Generic input tap to add a force or move forward to ball.
    /// </summary>
    /// <param name="inputPos">Input position.</param>
	public virtual bool tapStart(GameObject obj, Vector3 dragPos, Vector2 inputPos)
	{
        return tapStart(inputPos);
    }

    public virtual bool tapStart(Vector2 inputPos)
    {
        if (activeBall != null && activeBall.addForce())
        {
            spawnTapFX(activeBall);
            // Y grows upward in this mode, so the safe point only ever advances. Taps that fail to
            // apply force leave it unchanged.
            if (isNewPositionFurther(lastSafePos, activeBall.mTransform.position))
            {
                lastSafePos = activeBall.mTransform.position;
            }
            return true;
        }
        return false;
    }

	public virtual void spawnTapFX(ColorBall ball)
	{
		if (ball.tapFx != null)
		{
			GameObject newFX = tapFxPool.getInstance (ball.tapFx);
			if (newFX != null)
			{
                // Put the "trail" in the ball, leaving ball velocity in its existing momentum over time.
                FollowTrackedObject fto = newFX.GetComponent<FollowTrackedObject>();
                if (fto != null)
                {
                    fto.setParent(ball.mRB, ball.getVelocity());
                }
                else
                {
                    newFX.transform.position = ball.transform.position;
                }
            }
		}
	}

	public virtual bool dragStart(GameObject obj, Vector3 dragPos, Vector2 dragPos2D)
	{
		return true;
	}

	public virtual bool dragUpdate(GameObject obj, Vector3 dragPos, Vector2 dragPos2D)
	{
		return true;
	}

	public virtual bool dragEnd(GameObject obj, Vector3 dragPos, Vector2 dragPos2D)
	{
		return true;
	}

	public virtual Vector3 getSafeLocation(LevelItem hitObstacle)
	{
		return LevelLayoutModel.Instance.getSafeLocation(lastSafePos, hitObstacle);
	}

	/// <summary>
	/// Determines how many times the player can continue the level in the same mode. 
	/// In endless or challenge, it grants more continues than normal challenge levels.
	/// </summary>
	/// <returns>The continue limit.</returns>
	public virtual int getContinueLimit()
	{
		// The fields used are continueTriesEndless for endless and continueTriesChallenge for
		// every other mode.
		if (GameModeModel.isEndless(AppModel.ActiveMode))
		{
			return continueTriesEndless;
		}
		return continueTriesChallenge;
	}

	public virtual bool shouldContinue(GameSession game, LevelItem fromObstacle)
	{
		// ProgressModel and LevelLayoutModel instances are dereferenced without null checks, so
		// both must exist when a continue is evaluated.
		if (GameModeModel.isEndless(AppModel.ActiveMode))
		{
			float topScore = ProgressModel.Instance.getTopScore(AppModel.ActiveMode);
            // Both tests must pass. The score needs at least endlessContinueMinScore and also
            // endlessContinueScoreTarget percent of the mode's top score. With defaults 5 and 50
            // and a top score of 40, the bar is max(5, 20) = 20. With no top score yet (0) only
            // the minimum applies.
            if (game.score >= endlessContinueMinScore && game.score >= topScore * endlessContinueScoreTarget * 0.01f)
			{
				return true;
			}
		}
		else
		{
			// In challenge mode, you will likely have to invest more time to achieve even close to top score.
			// You should be able to continue after any significant progress after you have died.
            float progress = LevelLayoutModel.Instance.calculateItemProgress(fromObstacle);
            // Progress is compared as a fraction, so levelContinueScoreTarget 50 means 0.5. With
            // defaults, a score of 3 and half the level's item progress are both required.
            if (game.score >= levelContinueMinScore && progress >= levelContinueScoreTarget * 0.01f)
            {
				return true;
			}
		}
		return false;
	}

    /// <summary>
    /// This is part of the continue process, it places the current 
    /// active ball into an active state. Since the continue may happen
    /// indirectly from background via powerup, it may be different.
    /// </summary>
    public virtual void continueGame( LevelItem hitObstacle )
    {
        // Reset all on zero: both for endless and level mode.
        LevelItem.resetAllOnContinue();

        // Only applicable to single ball, or ball logic that multi-ball implements.
        if (!activeBalls.Contains(activeBall))
        {
            activeBalls.Add(activeBall);
        }

        // The safe spot is derived from lastSafePos, which only moves forward on taps and jumps to
        // each collected color switch. A continue therefore never places the ball behind the last
        // switch the player passed.
        Vector3 safeLoc = LevelLayoutModel.Instance.getSafeLocation(lastSafePos, hitObstacle);

        // Put ball at last location where score was incremented.
        activeBall.setColor (lastSafeColor);
        activeBall.teleport(safeLoc);
        gameCamera.trackObject(activeBall.gameObject);
        // Tracking alone would pan toward the new position. Snapping keeps the camera from
        // sweeping past obstacles after the teleport.
        gameCamera.snapToPosition(activeBall.mTransform.position);
    }

    /// <summary>
    /// Called when game has given it's participants what they need to continue.
    /// </summary>
    public virtual GameObject gameContinued(bool backgroundContinue)
    {
        // The ball is re-enabled but left paused. The returned effect is spawned on the ball's
        // transform.
        activeBall.Activate();
        activeBall.pause(true);
        return FX.instance.spawnContinueEffect(activeBall.transform);
    }

    /// <summary>
    /// True if the ball is in play, false if it is deactivated. This exists in case
    /// the ball becomes de-activated in continue and is answered in subclasses.
    /// </summary>
    /// <returns></returns>
    public virtual bool ballActiveFromContinue()
    {
        return false;
    }

    public LevelItem getItemToContinueFrom()
    {
        return lastCollectedItem;
    }

    public virtual bool shouldObstacleKill(ColorBall ball, LevelItem obstacle)
    {
        return true;
    }

    public virtual bool shouldKillTriggerDeath(ColorBall ball, GameObject killObject)
    {
        return true;
    }

    public virtual void levelFailed()
    {
    }

    public virtual void pause()
    {
        for (int i = 0; i < activeBalls.Count; i++)
        {
            activeBalls[i].pause(false);
        }
    }

    public virtual void unpause()
    {
        // Balls stay paused while the player time channel is still paused elsewhere.
        if (!TimeModel.Instance.isPaused(TimeModel.Channel.Player))
        {
            for (int i = 0; i < activeBalls.Count; i++)
            {
                activeBalls[i].unpause();
            }
        }
    }

    public virtual AudioSource getModeMusic()
    {
        // Default is game uses the global mode music.
        return null;
    }

    /// <summary>
    /// Gets the mode finish sound.
    /// </summary>
    /// <returns>The mode finish sound.</returns>
    /// <param name="defaultSound">Default sound.</param>
    public virtual AudioSource getModeFinishSound(AudioSource defaultSound)
    {
        return defaultSound;
    }

    public virtual AudioSource getModeHitObstacleSound(AudioSource defaultSound)
    {
        return defaultSound;
    }
}
