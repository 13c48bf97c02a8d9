/*
 * Runs a restarting round of the color game: it registers itself as the active GameController and
 * static instance, enables the GameModeController that supports AppModel.ActiveMode, and hands
 * itself to that controller's tap or drag input component. beginGame resets collectibles, boosts,
 * level items and the mode. Losing the last tracked ball, finishing or failing leads to
 * restartGame, which stops input and timer, resets balls and begins again one second later. Input
 * and collectible callbacks pass through gates on input activity and the Player time channel
 * before reaching activeMode. Pausing always stops the Level and Player channels together.
 */
using Tether;
using UnityEngine;

public class TestControllerColorSwitch : GameController,
        IGameControllerDelegate, ITapGameController, IDragDropGameController, ICollectibleDelegate
{
    /// <summary>
    /// Cleared in OnDestroy only while it still points here, so a later instance is not wiped.
    /// </summary>
    public static TestControllerColorSwitch instance = null;

    public ColorSwitchAudioModel audioModel;
    public ColorSwitchCamera    gameCamera;


    public AlertDialog      pauseMenu;
    public GameTimerView    timerView;
    public BallTestController ballTester;
    public GameObject       obstacleParent;

    public GameModeController   activeMode;
    public GameModeController[] allModeControllers;
    public Transform            ballParent;

    /// <summary>
    /// Set by confirmEndGame and cleared by beginGame; it blocks repeated end handling and disables
    /// dragging in between.
    /// </summary>
    private bool gameDone;


    void Awake()
    {
        // Set in Awake, which Unity runs before any Start, so other objects can find this
        // controller from their own Start.
        GameController.activeGameController = this;
        instance = this;

        FX.instance.warmup();

        // AUDIO PANEL:
        if (audioPanel != null)
        {
            // audioPanel is inherited from GameController.
            audioPanel.init(null);
        }
    }

    void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }


    void Start()
    {
        // Disable default sample game Ball...
        ColorPaddle f_paddle = ballParent.gameObject.GetComponentInChildren<ColorPaddle>();
        if (f_paddle != null)
        {
            f_paddle.gameObject.Deactivate();
        }
        ColorBall f_ball = ballParent.gameObject.GetComponentInChildren<ColorBall>();
        if (f_ball != null)
        {
            f_ball.Deactivate();
        }

        // setupMode must run first, since setupInputController and setupStartItem read activeMode.
        setupMode();
        setupInputController();
        
        activeMode.setupStartItem(obstacleParent);

        beginGame();
    }

    private void setupMode()
    {
        // Load correct mode controller...
        for (int i = 0; i < allModeControllers.Length; ++i)
        {
            // Every controller is deactivated first so that only the chosen one ends up active.
            allModeControllers[i].gameObject.Deactivate();
        }
        activeMode = null;
        for (int i = 0; i < allModeControllers.Length; ++i)
        {
            // The first match in array order wins.
            if (allModeControllers[i].supportsMode(AppModel.ActiveMode))
            {
                activeMode = allModeControllers[i];
                break;
            }
        }
        if (activeMode == null)
        {
            Debug.LogFormat("Unable to load mode controller for mode {0}", AppModel.ActiveMode);
            // Falls back to element 0, so the array needs at least one entry.
            activeMode = allModeControllers[0];
        }

        // Setup active controller...
        activeMode.gameObject.Activate();
        activeMode.activate(this, gameCamera);
        activeMode.prepareTimer(timerView);

        // Colors refresh through the layout model when one exists, otherwise through LevelItem
        // directly.
        if (LevelLayoutModel.Instance != null)
        {
            LevelLayoutModel.Instance.updateColors();
        }
        else
        {
            LevelItem.updateAllColors();
        }
    }

    private void setupInputController()
    {
        // Find correct input controller type
        TapInputController f_tap = activeMode.gameObject.GetComponent<TapInputController>();
        // A tap controller takes precedence: if the mode object carries both, the drag controller
        // never gets this delegate, and with neither no input is wired.
        if (f_tap != null)
        {
            f_tap.setDelegate(this);
            return;
        }

        DragDropInputController f_drag = activeMode.gameObject.GetComponent<DragDropInputController>();
        if (f_drag != null)
        {
            f_drag.setDelegate(this);
        }
    }
    
    void Update()
    {
        if (timeFlowing)
        {
            // Trigger high-fps mode (for smooth animation):
            DeviceMonitor.highFPS();
            
            // Update Timer:
            updateTimer();
        }
    }

    private void beginGame()
    {
        // Cleared before anything restarts, so end requests of the new round are accepted.
        gameDone = false;

        // Start Timers and Input Controllers:
        timerStart();
        inputStart();

        // Input and timers start before the level time channels unpause; the resets follow, and
        // activeMode.beginGame comes last.
        unpauseLevel();

        // Reset timer clock:
        activeMode.reset();

        // Respawn pickup items:
        Collectible.respawnAll();

        // Reset TimeFlip:
        TriggerBoostPower.resetAll();

        // Reset level items
        LevelItem.resetAll();

        // Start Game...
        activeMode.beginGame();

        if (ballTester != null)
        {
            // Runs after the mode's beginGame so the tester receives this round's ball.
            ballTester.setBall(activeMode.activeBall);
        }
    }

    public override void hitObstacle(ColorBall ball, LevelItem obstacle)
    {
        // Invincible or already inactive balls are ignored, and the mode can still veto the kill.
        if (ball.isInvincible() || !ball.gameObject.activeSelf)
        {
            return;
        }
        if (!activeMode.shouldObstacleKill(ball, obstacle))
        {
            return;
        }

        audioModel.Play(audioModel.hitObstacle);
        AudioModel.TriggerImpact(AudioModel.Impact.Medium);
        if (activeMode.unTrackBall(ball))
        {
            // If level goes to zero, fail...
            FX.instance.spawnBallExplosion(ball.transform, true);
            // This path calls restartGame directly rather than confirmEndGame, so gameDone stays
            // false.
            activeMode.levelFailed();
            activeMode.endGame();
            TransitionView.showFlash(Colors.white());

            // Restart sample game:
            restartGame();
        }
        else
        {
            // Blow up this ball...
            FX.instance.spawnBallExplosion(ball.transform, false);
        }
    }

    /// <summary>
    /// Same outcome as hitObstacle but without the invincibility, active or mode checks.
    /// </summary>
    public override void hitKill(ColorBall ball, GameObject killObject)
    {
        audioModel.Play(audioModel.hitObstacle);
        AudioModel.TriggerImpact(AudioModel.Impact.Medium);

        if (activeMode.unTrackBall(ball))
        {
            // If level goes to zero, fail...
            FX.instance.spawnBallExplosion(ball.transform, true);
            activeMode.levelFailed();
            activeMode.endGame();
            TransitionView.showFlash(Colors.white());

            // Restart sample game:
            restartGame();
        }
        else
        {
            // Blow up this ball...
            FX.instance.spawnBallExplosion(ball.transform, false);
        }
    }

    public void confirmEndGame(int reasonCode)
    {
        // A second end request before beginGame is ignored, e.g. a completion and a failure in the
        // same round restart only once.
        if (gameDone)
        {
            return;
        }
        gameDone = true;

        restartGame();
    }



    //----------------------------------------------------------------
    //  IDragDropGameController Members
    //----------------------------------------------------------------
    public bool canDrag()
    {
        // Dragging needs a paddle in the active mode.
        return !gameDone && activeMode.activePaddle != null;
    }

    public bool isDragInputActive()
    {
        // pauseLevel pauses the Player channel, so drags stop while the game is paused.
        return isInputActive() && !TimeModel.Instance.isPaused(TimeModel.Channel.Player);
    }

    public bool allowInputResume()
    {
        return canDrag();
    }

    public bool startDrag(GameObject obj, Vector3 dragPos, Vector2 dragPos2D)
    {
        if (!isDragInputActive())
        {
            return false;
        }
        if (!activeMode.dragStart(obj, dragPos, dragPos2D))
        {
            return false;
        }
        return true;
    }

    public bool updateDrag(GameObject obj, Vector3 dragPos, Vector2 dragPos2D)
    {
        if (!isDragInputActive())
        {
            return false;
        }
        return activeMode.dragUpdate(obj, dragPos, dragPos2D);
    }
    
    public void stopDrag(GameObject obj, Vector3 dragPos, Vector2 dragPos2D)
    {
        // A drag ending while input is inactive never reaches dragEnd.
        if (!isDragInputActive())
        {
            return;
        }
        activeMode.dragEnd(obj, dragPos, dragPos2D);
    }



    //----------------------------------------------------------------
    //  ITapGameController Members
    //----------------------------------------------------------------
    public bool canTap()
    {
        return true;
    }

    public bool isTapInputActive()
    {
        return isInputActive() && !TimeModel.Instance.isPaused(TimeModel.Channel.Player);
    }

    /// <summary>
    /// Both overloads behave alike; this one passes only inputPos on, and the tester hears of the
    /// tap only when the mode accepts it.
    /// </summary>
    public bool tapStart(GameObject obj, Vector3 dragPos, Vector2 inputPos)
    {
        if (!isTapInputActive())
        {
            return false;
        }
        if (activeMode.tapStart(inputPos))
        {
            if (ballTester != null)
            {
                ballTester.tapBall(activeMode.activeBall);
            }
            return true;
        }
        return false;
    }

    public bool tapStart(Vector2 inputPos)
    {
        if (!isTapInputActive())
        {
            return false;
        }
        if (activeMode.tapStart(inputPos))
        {
            if (ballTester != null)
            {
                ballTester.tapBall(activeMode.activeBall);
            }
            return true;
        }
        return false;
    }



    //----------------------------------------------------------------
    //  Pause Data/Methods:
    //----------------------------------------------------------------
    protected override void appPaused()
    {
        // Application pause and resume use the background variants on both channels and leave
        // input and timers untouched.
        base.appPaused();
        pauseLevel(true);
    }

    protected override void appResumed()
    {
        base.appResumed();
        unpauseLevel(true);
    }

    public void requestPauseGame()
    {
        // Ignored while input is inactive; inputPause below then also blocks a second request
        // until unpause.
        if (!isInputActive())
        {
            return;
        }
        audioModel.Play(audioModel.buttonTap);

        pauseLevel();
        inputPause();
        timerPause();
        pauseMenu.show();
    }

    public void requestUnpauseGame()
    {
        // Has no guard, so it restarts input and timers whether or not the game was paused.
        inputStart();
        timerStart();
        unpauseLevel();
        pauseMenu.hide();
    }

    /// <summary>
    /// Both time channels stop before the mode is told, and unpauseLevel mirrors this.
    /// </summary>
    private void pauseLevel(bool backgroundPause = false)
    {
        if (backgroundPause)
        {
            TimeModel.Instance.backgroundPause(TimeModel.Channel.Level);
            TimeModel.Instance.backgroundPause(TimeModel.Channel.Player);
        }
        else
        {
            TimeModel.Instance.pause(TimeModel.Channel.Level);
            TimeModel.Instance.pause(TimeModel.Channel.Player);
        }
        activeMode.pause();
    }

    private void unpauseLevel(bool backgroundResume = false)
    {
        if (backgroundResume)
        {
            TimeModel.Instance.backgroundResume(TimeModel.Channel.Level);
            TimeModel.Instance.backgroundResume(TimeModel.Channel.Player);
        }
        else
        {
            TimeModel.Instance.unpause(TimeModel.Channel.Level);
            TimeModel.Instance.unpause(TimeModel.Channel.Player);
        }
        activeMode.unpause();
    }

    private void togglePause()
    {
        // The toggle reads only the Level channel.
        if (TimeModel.Instance.isPaused(TimeModel.Channel.Level))
        {
            unpauseLevel();
        }
        else
        {
            pauseLevel();
        }
    }

    private void stepPause()
    {
        unpauseLevel();
    }



    //------------------------------------------------------------------
    //  ICollectibleDelegate Members:
    //------------------------------------------------------------------
    public void collectStar(Collectible item, int num, bool playFX = true)
    {
        if (playFX)
        {
            FX.instance.spawnStars(item);
            audioModel.Play(audioModel.collectStar);
        }
    }

    public void collectSwitcher(Collectible item, bool playFX = true)
    {
        // Select a color randomly from our list of switchers...
        Collectible nextSwitcher = null;
        // With a layout, the next switcher's colors are passed too, so the new color is chosen
        // against both switchers and the ball's current color.
        if (LevelLayoutModel.Instance != null)
        {
            nextSwitcher = LevelLayoutModel.Instance.getNextSwitcher(item);
        }
        ColorModel.Preset nextType;
        if (nextSwitcher == null)
        {
            nextType = ColorModel.instance.getRandomType(item.colorTypes, null, activeMode.activeBall.colorType);
        }
        else
        {
            nextType = ColorModel.instance.getRandomType(item.colorTypes, nextSwitcher.colorTypes, activeMode.activeBall.colorType);
        }
        switchColor(nextType, playFX);
    }

    public void switchColor(ColorModel.Preset colorType, bool playFX)
    {
        if (LevelLayoutModel.Instance != null)
        {
            // Layout items in the new color are blocked before the ball takes that color.
            LevelLayoutModel.Instance.blockItemsWithColor(colorType);
        }
        activeMode.activeBall.switchColor(colorType);
        if (playFX)
        {
            audioModel.Play(audioModel.collectSwitch);
        }
    }

    public override void ballSwitchedColor(ColorBall ball)
    {
        audioModel.Play(audioModel.collectSwitch);
    }

    public void itemSpawning(Collectible item)
    {
        // Only forwards once a mode is set.
        if (activeMode != null)
        {
            activeMode.itemSpawning(null, item);
        }
    }

    public void collectItem(Collectible item, ColorBall withBall, ColorPaddle withPaddle)
    {
        // The mode can veto collection, and its collectItem result decides whether effects and
        // sounds play.
        if (!activeMode.canCollectItem(null, item, withBall, withPaddle))
        {
            return;
        }

        bool playAudio = activeMode.collectItem(null, item, withBall, withPaddle);

        // Every type is consumed; stars and switchers also run their effects.
        switch (item.type)
        {
        case Collectible.Type.Star:
            {
                item.consumeItem();
                collectStar(item, 1, playAudio);
                break;
            }
        case Collectible.Type.ColorSwitch:
            {
                item.consumeItem();
                collectSwitcher(item, playAudio);
                break;
            }
        default:
            {
                item.consumeItem();
                break;
            }
        }

        // The mode hears of the collection only after the item's effect has run.
        activeMode.itemCollected(item, withBall, withPaddle);
    }



    //----------------------------------------------------------------
    //  Exit/Return
    //----------------------------------------------------------------
    public override void exitGame(bool returnToLevels)
    {
        // UNPAUSE:
        unpauseLevel();

        // The time channels are unpaused before the base exit runs.
        base.exitGame(returnToLevels);
    }

    public override void restartGame()
    {
        // Input and timer stop at once; the reset and beginGame wait one second in a coroutine on
        // this object.
        inputPause();
        timerPause();

        activeMode.resetBalls();
        StartCoroutine(Anim.delay(1.0f, () =>
        {
            // Restart the level layout if there is one...
            if (LevelLayoutModel.Instance != null)
            {
                // The layout resets before beginGame resets items and restarts the mode.
                LevelLayoutModel.Instance.Reset();
            }
            beginGame();
        }));
    }



    //----------------------------------------------------------------
    //  Scoring and Win/Lost Methods
    //----------------------------------------------------------------
    public override void levelComplete(float delayTime, TriggerEndGoal trigger)
    {
        // Completion and failure both go through confirmEndGame and so end in a restart.
        confirmEndGame(1);
    }

    public override void levelFailed()
    {
        confirmEndGame(0);
    }
}
