/*
 * Runs a level by handing mode-specific behavior to a GameModeController copy, chosen in Start as
 * the first listed controller whose supportsMode accepts AppModel.ActiveMode. Start wires tap or
 * drag input to this object, spawns the level and calls beginGame, which resets score, per-game
 * flags, collectibles and timers. Kills, obstacle hits and levelFailed pause input and the timer.
 * They then either offer a continue, which is free when ads are paid and otherwise gated on a
 * reward video, or fail the game. Every ending passes through confirmEndGame, which acts once per
 * game and leads to saving progress and a delayed summary. Pausing works through the Level and
 * Player channels of TimeModel together with the pause menu.
 */
using UnityEngine;
using System.Collections;
using Tether;
using System.Collections.Generic;

public class GameControllerColorSwitch : GameController, IGameControllerDelegate, ITapGameController, IDragDropGameController, ICollectibleDelegate {
	/// <summary>
	/// Set in Awake. OnDestroy clears it only while it still points to this object, so a newer
	/// controller's reference is not wiped.
	/// </summary>
	public static GameControllerColorSwitch instance = null;

	#region Audio
	[Header("Audio")]
    public ColorSwitchAudioModel audioModel;
	#endregion

	#region Game Items
	public GameSessionColorSwitch game = null;
	public ColorSwitchCamera gameCamera = null;
	public GameTimerView timerView = null;
	public GameSummaryViewColorSwitch gameSummaryView = null;
    public GameContinueViewColorSwitch gameContinueView = null;
    public AlertDialog pauseMenu = null;
    #endregion

    #region Game Mode
    public GameModeController activeMode = null;
	public GameModeController[] allModeControllers = null;
	#endregion

	#region Spawned Items
	public GameObject obstacleParent = null;
	private Transform startTransform = null;
	public Transform ballParent = null;

	private Collectible lastCollectedItem = null;
	#endregion

	#region Continue Settings
	public float continueDelay = 1f;
	[Header("Continue Settings")]
	public bool forceContinueOn = false;

	public GameObject[] debugFeatureParents = null;
	/// <summary>
	/// Handle returned by activeMode.gameContinued. It goes back to FX only through
	/// releaseContinueEffect.
	/// </summary>
	private GameObject continueEffect = null;

	/// <summary>
	/// Makes confirmEndGame act once per game. beginGame clears it, and while it is set canDrag
	/// returns false.
	/// </summary>
	private bool gameDone = false;
	/// <summary>
	/// Set when a continue is offered and cleared when the continue finishes or the game fails.
	/// appResumed reads it before refreshing the continue effect.
	/// </summary>
	private bool continueInProgress = false;
	/// <summary>
	/// Compared with activeMode.getContinueLimit(); beginGame resets it to zero.
	/// </summary>
	private int continueCount = 0;
	/// <summary>
	/// Zeroed in Start and incremented by each beginGame, so in-scene restarts add up. The total is
	/// sent with LevelComplete.
	/// </summary>
	private int attemptsCount = 0;

	private bool startedInvinc = false;
	#endregion

	/// <summary>
	/// Also warms up FX and enables the debug objects listed in debugFeatureParents.
	/// </summary>
	void Awake() {
		GameController.activeGameController = this;
		instance = this;

		FX.instance.warmup();

        SettingsModel.Instance.enableDebugFeatures(debugFeatureParents);
	}

	void OnDestroy() {
		if (instance == this) {
			instance = null;
		}
	}

	// Use this for initialization
	void Start () {
		// The session is static. An existing one is reused across scene loads, and a new one is
		// created only when none exists.
		if (GameSessionColorSwitch.ActiveGame == null){
			GameSessionColorSwitch.ActiveGame = new GameSessionColorSwitch ();
		}
		game = GameSessionColorSwitch.ActiveGame;
		Analytics.track("LevelStart", generateAnalyticsParams(), Analytics.AnalyticsLevel.Minimal);
		attemptsCount = 0;

		// setupMode must run first: the input lookup reads activeMode, and the level catalog used
		// by spawnLevel is set inside setupMode.
		setupMode ();
		setupInputController ();

		LevelLayoutModel.Instance.spawnLevel();

		TransitionView.HideBlocker ();

		timerView.warmup ();
		ColorBall startBall = ballParent.gameObject.GetComponentInChildren<ColorBall> ();
		if (startBall != null) {
			// hide green ball until all mode stuff is ready
			startBall.Deactivate();
		}

		setupStartItems ();
		setupModeTitles ();

		beginGame ();
	}

	/// <summary>
	/// Instantiates a copy of the first controller that supports the active mode and stops
	/// searching there. It then activates the copy, hands it this controller and the camera, and
	/// lets it prepare the timer view.
	/// </summary>
	private void setupMode() {
		activeMode = null;

		for (int i = 0; i < allModeControllers.Length; i++) {
			if (allModeControllers [i].supportsMode (AppModel.ActiveMode)) {
				GameObject newModeCont = Instantiate (allModeControllers [i].gameObject);
				activeMode = newModeCont.GetComponent<GameModeController> ();
				break;
			}
		}

		// With no match, this logs and falls back to a copy of the first listed controller.
		if (activeMode == null) {
			Debug.LogFormat ("Unable to load mode controller for mode {0}", AppModel.ActiveMode);
			activeMode = Instantiate (allModeControllers [0].gameObject).GetComponent<GameModeController> ();
		} 

		activeMode.gameObject.Activate ();
		activeMode.activate (this, gameCamera);
		activeMode.prepareTimer (timerView);

		// Only non-endless modes get a level catalog, taken from the ModeLevelCatalog on the mode
		// object.
		if (!GameModeModel.isEndless(AppModel.ActiveMode) && LevelLayoutModel.Instance != null){
			LevelLayoutModel.Instance.setLevelCatalog (activeMode.GetComponent<ModeLevelCatalog> ());
		}
	}

	/// <summary>
	/// A tap controller takes precedence; the drag controller is wired only when no tap controller
	/// exists. With neither, no delegate is set.
	/// </summary>
	private void setupInputController () {
		TapInputController input = activeMode.gameObject.GetComponent<TapInputController> ();

		if (input != null) {
			input.setDelegate (this);
		} else {
			DragDropInputController dragInput = activeMode.gameObject.GetComponent<DragDropInputController> ();

			if (dragInput != null) {
				dragInput.setDelegate (this);
			}
		}
	}

	/// <summary>
	/// This replaces the base Update. Escape pauses while time flows and resumes only while the
	/// pause menu is shown. Pausing is ignored while input is inactive.
	/// </summary>
	void Update(){
		if (timeFlowing) {
			DeviceMonitor.highFPS ();
			updateTimer ();
		}

		if (Input.GetKeyDown (KeyCode.Escape)){
			if (timeFlowing){
				requestPauseGame ();
			} else if (pauseMenu.shown) {
				requestUnpauseGame ();
			}
		}
	}

	private void setupModeTitles() {
		activeMode.updateModeTitles ();
	}

	private void setupStartItems () {
		activeMode.setupStartItem (obstacleParent);
	}

	private void spawnPaddle() {
		activeMode.spawnPaddle ();
	}

	private void spawnBall() {
		activeMode.trackBall (true);
	}

	/// <summary>
	/// Used only by restartGame, which calls beginGame straight after it.
	/// </summary>
	private void resetGame() {
		activeMode.resetBalls ();
        ColorModel.instance.randomize();
        LevelLayoutModel.Instance.Reset();
    }

	/// <summary>
	/// Resets everything shared, then starts the clock and input and unpauses the TimeModel
	/// channels. activeMode.beginGame runs last, after all of this state is reset.
	/// </summary>
	private void beginGame() {
		game.resetScore ();
		timerView.reset ();

		AdModel.Instance.trackGameStart ();

		timerStart ();
		inputStart ();
		unpauseLevel ();

		activeMode.reset ();

		gameDone = false;
		continueInProgress = false;
		continueCount = 0;
		attemptsCount ++;

		AudioSource modeMusic = activeMode.getModeMusic ();
		if (modeMusic != null){
			audioModel.PlayMusic (modeMusic, true);
		}

		Collectible.respawnAll ();

		TriggerBoostPower.resetAll ();

		activeMode.beginGame ();
	}

	/// <summary>
	/// Takes the same path as a fatal hit, but the continue point comes from
	/// activeMode.getItemToContinueFrom().
	/// </summary>
	public override void levelFailed() {

		inputPause ();
		timerPause ();
		AudioModel.TriggerImpact (AudioModel.Impact.Medium);

		LevelItem itemToContinueFrom = activeMode.getItemToContinueFrom ();
		if (shouldContinue (itemToContinueFrom)) {
			tryContinueGame (itemToContinueFrom);
		} else {
			failGame ();
		}
	}
	/// <summary>
	/// Only when activeMode.unTrackBall returns true does the hit become a loss: a full explosion,
	/// a flash, paused input and clock, then continue or fail. Otherwise it plays only the smaller
	/// explosion.
	/// </summary>
	public override void hitKill (ColorBall ball, GameObject killObject) {
		if (!activeMode.shouldKillTriggerDeath (ball, killObject)) {
			// don't fail if we don't want to trigger a death
			return;
		}

		audioModel.Play (activeMode.getModeHitObstacleSound (audioModel.hitObstacle));
		AudioModel.TriggerImpact (AudioModel.Impact.Medium);

		if (activeMode.unTrackBall (ball)) {
			FX.instance.spawnBallExplosion (ball.transform, true);
			TransitionView.showFlash (Colors.white (1.0f));
			inputPause ();
			timerPause ();

			LevelItem itemToContinueFrom = activeMode.getItemToContinueFrom ();
			if (shouldContinue (itemToContinueFrom)) {
				tryContinueGame (itemToContinueFrom);
			} else {
				failGame ();
			}
		} else {
			FX.instance.spawnBallExplosion (ball.transform, false);
		}
	}

	public override void hitObstacle(ColorBall ball, LevelItem obstacle) {
		// Hits are ignored for invincible or inactive balls, or when the mode says the obstacle
		// does not kill. Unlike hitKill, the continue point is the obstacle itself.
		if (ball.isInvincible () || !ball.gameObject.activeSelf || !activeMode.shouldObstacleKill (ball, obstacle)) {

			return;
		}

		AudioModel.TriggerImpact (AudioModel.Impact.Medium);

		audioModel.Play(activeMode.getModeHitObstacleSound(audioModel.hitObstacle));
		if (activeMode.unTrackBall (ball)) {
			FX.instance.spawnBallExplosion (ball.transform, true);
			TransitionView.showFlash (Colors.white (1.0f));
			inputPause ();
			timerPause ();

			if (shouldContinue (obstacle)) {
				tryContinueGame (obstacle);
			} else {
				failGame ();
			}
		} else {
			FX.instance.spawnBallExplosion (ball.transform, false);
		}
	}

	/// <summary>
	/// The checks run in order: the force flag, then the continue limit and ad availability, then
	/// the mode's own rule. For example, with a limit of 1 and one continue already used, this
	/// returns false.
	/// </summary>
	private bool shouldContinue(LevelItem fromObstacle) {
		if (forceContinueOn) {
			return true;
		}

		if (continueCount >= activeMode.getContinueLimit () || !AdModel.Instance.canShowAds ()) {
			return false;
		}

		return activeMode.shouldContinue (game, fromObstacle);
	}

    /// <summary>
    /// After 1.5 s it shows the continue prompt. Accepting runs continueGame and cancelling calls
    /// failGame.
    /// </summary>
    private void tryFreeContinueGame(LevelItem obstacle)
    {
        StartCoroutine(Anim.delay(1.5f, delegate ()
        {

            // player has paid to remove ads, skip video ad logic entirely
            gameContinueView.show(delegate ()
            {
                StartCoroutine(continueGame(obstacle));
            }, delegate ()
            {
                // cancel continue
                failGame();
            });
        }));
    }

    /// <summary>
    /// Requests a reward video, then checks readiness 1.6 s later. If no video is ready, the game
    /// fails without a prompt. If the player accepts and watches, another video is requested and
    /// the continue runs; skipping the video or cancelling fails the game.
    /// </summary>
    private void tryAdContinueGame(LevelItem obstacle)
    {
        AdModel.Instance.loadRewardVideo();
        StartCoroutine(Anim.delay(1.6f, delegate ()
        {
            // check if we should show the continue game prompt because a video ad is loaded
            AdModel.Instance.rewardVideoReady(delegate (bool isReady)
            {
                if (isReady)
                {
                    gameContinueView.show(delegate ()
                    {

                        TransitionView.ShowRewardVideo("ContinueGame", delegate ()
                        {
                            // make another request
                            AdModel.Instance.loadRewardVideo();
                            StartCoroutine(continueGame(obstacle));

                        }, delegate ()
                        {
                            // didn't watch video
                            failGame();
                        });
                    }, delegate ()
                    {
                        // cancel continue
                        failGame();
                    });
                }
                else
                {
                    failGame();
                }
            });
        }));
    }

    /// <summary>
    /// The flag is set before either path starts, because both paths finish asynchronously through
    /// callbacks.
    /// </summary>
    private void tryContinueGame(LevelItem obstacle) {
		continueInProgress = true;
        if (AdModel.Instance.adsPaid)
        {
            tryFreeContinueGame(obstacle);
        }
        else
        {
            tryAdContinueGame(obstacle);
        }
    }

    /// <summary>
    /// Clears the field after releasing, so repeated calls release the effect at most once.
    /// </summary>
    private void releaseContinueEffect() {
		if (continueEffect != null) {
			FX.instance.releaseContinueEffect (continueEffect);
			continueEffect = null;
		}
	}

    /// <summary>
    /// Always ends as a loss with the default 1.3 s summary delay, after the mode has been told of
    /// the failure.
    /// </summary>
    private void failGame()
    {
        Analytics.track("LevelFail", generateAnalyticsParams(), Analytics.AnalyticsLevel.Normal);
        continueInProgress = false;
        activeMode.levelFailed();

        confirmEndGame(false, 1.3f);
    }

    /// <summary>
    /// Counts the continue before anything else, so the next shouldContinue check sees it. Input
    /// and the clock restart only after the implosion finishes and a new continue effect replaces
    /// the old one.
    /// </summary>
    private IEnumerator continueGame(LevelItem hitObstacle)
    {
        continueCount++;
        activeMode.continueGame(hitObstacle);

        audioModel.Play(audioModel.continueEffectStart);
        yield return FX.instance.spawnBallImplosion(activeMode.activeBall.mTransform.position);

        audioModel.Play(audioModel.continueReady);
        releaseContinueEffect();
        continueEffect = activeMode.gameContinued(false);

        continueInProgress = false;

        inputStart();
        timerStart();
        yield break;
	}

	/// <summary>
	/// Later calls in the same game return at once, so only the first win or loss earns stars and
	/// shows a summary. Stars and score are rounded with Mathf.RoundToInt: 2.5 gives 2 and 3.5
	/// gives 4.
	/// </summary>
	public void confirmEndGame(bool didWin, float delayTime = 1.3f) {
		if (gameDone){
			return;
		}

		gameDone = true;

		activeMode.endGame ();

		inputPause();
		timerPause();

		int starsCollected = Mathf.RoundToInt(game.stars);
		int score = Mathf.RoundToInt (game.score);

		Inventory.Instance.earn (Inventory.Currency.Stars, starsCollected);
		showSummary (didWin, starsCollected, score, delayTime);
	}

	/// <summary>
	/// Progress is saved immediately. The summary appears only after delayTime, behind a blocker in
	/// the transition image's current color. In endless modes the top score is read after
	/// saveProgress has already passed this run's score to setTopScore.
	/// </summary>
	private void showSummary(bool didWin, int stars, int score, float delayTime) {
		saveProgress(didWin);

		if (GameModeModel.isEndless(AppModel.ActiveMode)){
			float topScore = ProgressModel.Instance.getTopScore(AppModel.ActiveMode);

			StartCoroutine(Anim.delay(delayTime, delegate () {
                TransitionView.ShowBlocker(TransitionView.Instance.image.color, delegate ()
                {
                    gameSummaryView.gameObject.SetActive(true);
					gameSummaryView.showEndless(this, stars, score, Mathf.RoundToInt(topScore));
                });
			}));
		} else {
			StartCoroutine(Anim.delay(delayTime, delegate () {

                TransitionView.ShowBlocker(TransitionView.Instance.image.color, delegate ()
                {
                    gameSummaryView.gameObject.SetActive(true);
					gameSummaryView.showLevel(this, stars, didWin);
                });
			}));
		}
	}

	/// <summary>
	/// Endless modes always submit the score. Other modes mark the level done only on a win. Play
	/// stats update in every case before a save is requested.
	/// </summary>
	private void saveProgress (bool gameComplete) {
		if (GameModeModel.isEndless(AppModel.ActiveMode)){

			ProgressModel.Instance.setTopScore(AppModel.ActiveMode, game.score);

		} else if (gameComplete){

			ProgressModel.Instance.setLevelDone(AppModel.ActiveMode, AppModel.ActiveDifficulty, AppModel.ActiveLevel);

		}

		updateGamePlayed ();
		updateTimePlayed ();
		AchieveStats.Instance.requestSave ();
	}

	private void updateGamePlayed() {
		AchieveStats.Instance.increment("GamePlayed", 1);
		AchieveStats.Instance.increment("TotalPoints", game.score);
	}

	private void updateTimePlayed() {
		// Both values come from Time.timeSinceLevelLoad, so the difference is the seconds since
		// the session's recorded start.
		float timePlayed = Time.timeSinceLevelLoad - game.gameStartTime;
		AchieveStats.Instance.increment("TimePlayed", timePlayed);
	}

	/// <summary>
	/// Needs a running game and a paddle. allowInputResume applies the same test.
	/// </summary>
	public bool canDrag() {
		return !gameDone && (activeMode != null && activeMode.activePaddle != null);
	}

	/// <summary>
	/// Requires the base input gate, including any input delay, and an unpaused Player channel.
	/// isTapInputActive uses the identical test.
	/// </summary>
	public bool isDragInputActive () {
		return isInputActive() && !TimeModel.Instance.isPaused(TimeModel.Channel.Player);
	}

	public bool allowInputResume () {
		return canDrag ();
	}

	/// <summary>
	/// The continue effect is released only once the mode accepts the drag.
	/// </summary>
	public bool startDrag (GameObject obj, Vector3 dragPos, Vector2 dragPos2D) {
		if (!isDragInputActive()) {
			return false;
		}

		if (!activeMode.dragStart (obj, dragPos, dragPos2D)) {
			return false;
		}

		releaseContinueEffect ();

		return true;
	}

	public bool updateDrag (GameObject obj, Vector3 dragPos, Vector2 dragPos2D) {
		if (!isDragInputActive()) {
			return false;
		}

		return activeMode.dragUpdate (obj, dragPos, dragPos2D);
	}

	/// <summary>
	/// When input is inactive, the end of a drag is dropped and the mode never sees it.
	/// </summary>
	public void stopDrag (GameObject obj, Vector3 dragPos, Vector2 dragPos2D) {
		if (!isDragInputActive()) {
			return;
		}

		activeMode.dragEnd (obj, dragPos, dragPos2D);
	}

	public bool canTap () {
		return true;
    }

	public bool isTapInputActive () {
		return isInputActive() && !TimeModel.Instance.isPaused(TimeModel.Channel.Player);
	}

    /// <summary>
    /// Ignores obj and dragPos and behaves like the overload below, which takes only inputPos.
    /// </summary>
    public bool tapStart (GameObject obj, Vector3 dragPos, Vector2 inputPos) {
		if (!isTapInputActive()) {
			return false;
		}

		if (activeMode.tapStart (inputPos)) {
			releaseContinueEffect ();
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
            releaseContinueEffect();
            return true;
        }

        return false;
    }

    /// <summary>
    /// After the base class stops the clock and input, the TimeModel channels get a background
    /// pause.
    /// </summary>
    protected override void appPaused() {
        base.appPaused();
		pauseLevel (true);
	}

	/// <summary>
	/// After the base class restores the clock and input, requestPauseGame shows the pause menu
	/// only if input came back active. The continue effect is rebuilt unless a continue is still in
	/// progress.
	/// </summary>
	protected override void appResumed() {
		base.appResumed();
		unpauseLevel (true);
        requestPauseGame();

        if (!continueInProgress) {
            releaseContinueEffect();
            continueEffect = activeMode.gameContinued(true);
        }
	}

    /// <summary>
    /// Does nothing while input is inactive, for example during a continue prompt or after
    /// confirmEndGame.
    /// </summary>
    public void requestPauseGame() {
        if (!isInputActive())
        {
            return;
        }

        audioModel.Play(audioModel.buttonTap);

        pauseLevel();
        inputPause();
        timerPause();
        pauseMenu.show(true);
    }

    /// <summary>
    /// The menu hides at once, but input, the clock and the level resume only 0.5 s later. The
    /// continue effect is released only if the ball came back from a continue.
    /// </summary>
    public void requestUnpauseGame() {
        audioModel.Play(audioModel.buttonTap);

        pauseMenu.hide(true);

		// only release the continue fx if the ball has been activated again (from a continue)
		if (activeMode.ballActiveFromContinue ()){
			releaseContinueEffect();
		}

        StartCoroutine(Anim.delay(0.5f, delegate () {
            inputStart();
            timerStart();
            unpauseLevel();
        }));
    }

    /// <summary>
    /// The background variants are used for app pause and resume; the plain ones are used for the
    /// menu and game flow. Both variants also pause or unpause the mode.
    /// </summary>
    private void pauseLevel(bool backgroundPause = false) {
        if (backgroundPause){
            TimeModel.Instance.backgroundPause(TimeModel.Channel.Level);
            TimeModel.Instance.backgroundPause(TimeModel.Channel.Player);
        } else {
            TimeModel.Instance.pause(TimeModel.Channel.Level);
            TimeModel.Instance.pause(TimeModel.Channel.Player);
        }
        activeMode.pause ();
    }

    private void unpauseLevel(bool backgroundResume = false) {
        if (backgroundResume) {
            TimeModel.Instance.backgroundResume(TimeModel.Channel.Level);
            TimeModel.Instance.backgroundResume(TimeModel.Channel.Player);
        } else {
            TimeModel.Instance.unpause(TimeModel.Channel.Level);
            TimeModel.Instance.unpause(TimeModel.Channel.Player);
        }
        activeMode.unpause();
    }

    private void togglePause()
    {
        if (TimeModel.Instance.isPaused(TimeModel.Channel.Level))
        {
            unpauseLevel();
        }
        else
        {
            pauseLevel();
        }
    }

    /// <summary>
    /// Owning DoubledStars doubles num, so a count of 3 adds 6 stars. Score grows by 1 per
    /// collection whatever num is. Effects play only when playFX is set and num is positive.
    /// </summary>
    public void collectStar (Collectible item, int num, bool playFX = true) {
		Vector3 itemPos = item.transform.position;

		// check if this star coll should have multipled stars
		bool extraStars = Inventory.Instance.checkItemOwned(IAPItem.DoubledStars.ToString());

		if (extraStars){
			num *= 2;
		}

		if (!GameModeModel.isEndless(AppModel.ActiveMode) && item.levelFlag != ProgressModel.LevelStatus.Locked) {
            ProgressModel.Instance.setLevelFlag(AppModel.ActiveMode, AppModel.ActiveDifficulty, AppModel.ActiveLevel, item.levelFlag);
		}

		game.score += 1;
		game.stars += num;
		timerView.setScore (game.score, true);
		timerView.spawnScoreDeltaEffect (num, itemPos);

		if (playFX && num > 0) {
			FX.instance.spawnStars(item);
			audioModel.Play(audioModel.collectStar);
		}
	}

	/// <summary>
	/// Passes the item's colors, the next switcher's colors (or null when there is none) and the
	/// ball's current color to ColorModel to pick the next color.
	/// </summary>
	public void collectSwitcher (Collectible item, bool playFX = true) {
		Collectible newSwitch = LevelLayoutModel.Instance.getNextSwitcher(item);
		ColorModel.Preset nextColorType;
		if (newSwitch == null) {
			nextColorType = ColorModel.instance.getRandomType(item.colorTypes, null, activeMode.activeBall.colorType);
		} else {
			nextColorType = ColorModel.instance.getRandomType(item.colorTypes, newSwitch.colorTypes, activeMode.activeBall.colorType);
		}

		switchColor(nextColorType, playFX);
	}

    /// <summary>
    /// Layout items with the new color are updated before the ball changes color.
    /// </summary>
    public void switchColor(ColorModel.Preset colorType, bool playFX = true)
    {
        if (LevelLayoutModel.Instance != null) {
			LevelLayoutModel.Instance.blockItemsWithColor(colorType);
		}

		activeMode.activeBall.switchColor(colorType);

		if (playFX)
			audioModel.Play(audioModel.collectSwitch);
	}

    public override void ballSwitchedColor(ColorBall ball)
    {
        audioModel.Play(audioModel.collectSwitch);
    }


    public void itemSpawning (Collectible item) {
		activeMode.itemSpawning (game, item);
	}

	/// <summary>
	/// Nothing happens unless the mode allows the collection. The mode's collectItem decides
	/// whether effects play and supplies the count. Every type is consumed, stars and switchers get
	/// their extra handling, and the mode is told last.
	/// </summary>
	public void collectItem (Collectible item, ColorBall withBall, ColorPaddle withPaddle) {
		if (activeMode.canCollectItem (game, item, withBall, withPaddle)) {
			bool playFX = activeMode.collectItem (game, item, withBall, withPaddle);

			int itemCount = activeMode.getCollectibleCount (item);
			switch (item.type) {
			case Collectible.Type.Star:
				item.consumeItem ();
				collectStar (item, itemCount, playFX);
				break;
			case Collectible.Type.ColorSwitch:
				item.consumeItem ();
				collectSwitcher (item, playFX);
				break;
			default:
				item.consumeItem ();
				break;
			}

			activeMode.itemCollected (item, withBall, withPaddle);
		}
    }

	/// <summary>
	/// Both branches load the last scene. Returning to levels from mode select first requests a
	/// jump to the current level.
	/// </summary>
	public override void exitGame(bool returnToLevels) {
		audioModel.Play(audioModel.buttonTap);
        unpauseLevel();

		Analytics.track("LevelExit", generateAnalyticsParams(), Analytics.AnalyticsLevel.Minimal);

		if (returnToLevels) {
            if (TransitionView.lastSceneName == AppModel.ModeSelectScene)
            {
                GameModeSelectController.requestJumpTo(AppModel.ActiveMode, AppModel.ActiveLevel);
            }

            TransitionView.LoadLastScene ();
		} else {
			TransitionView.LoadLastScene ();
		}
	}

	/// <summary>
	/// Restarts inside the loaded scene without reloading it, so attemptsCount keeps growing.
	/// </summary>
	public override void restartGame() {
		audioModel.Play(audioModel.buttonTap);

		Analytics.track("LevelRetry", generateAnalyticsParams(), Analytics.AnalyticsLevel.Normal);

		resetGame ();
		beginGame ();
	}

	public override void newGame () {
		nextLevel ();
    }

    /// <summary>
    /// Example: with 10 levels in the group, finishing level 9 makes ActiveLevel 10. If later
    /// levels exist, difficulty goes up by one and the level resets to 0 while the display level
    /// keeps counting. If none exist, both increments are undone and the mode is reported complete.
    /// The game then returns to the last scene instead of reloading.
    /// </summary>
    public override void nextLevel()
    {
		audioModel.Play(audioModel.buttonTap);

		AppModel.ActiveLevel++;
		AppModel.ActiveDisplayLevel++;

		// check if the level is a valid level
		int numLevelsInGroup = GameModeModel.Instance.getLevelsForGroup(AppModel.ActiveMode,AppModel.ActiveDifficulty);
		if (AppModel.ActiveLevel >= numLevelsInGroup) {
			int levelsAfter = GameModeModel.Instance.getLevelsAfter (AppModel.ActiveMode, AppModel.ActiveDifficulty, AppModel.ActiveLevel);

			if (levelsAfter <= 0){
				// not a valid level, go back to the previous scene
				AppModel.ActiveLevel--;
				AppModel.ActiveDisplayLevel--;

				unpauseLevel();

				Analytics.track("ModeComplete", generateAnalyticsParams(), Analytics.AnalyticsLevel.Minimal);
				GameModeSelectController.requestJumpTo (AppModel.ActiveMode, AppModel.ActiveLevel);
				TransitionView.LoadLastScene ();

				return;
			} else {
				// jump to next difficulty
				AppModel.ActiveDifficulty = (GameModeModel.LevelDifficulty) ((int) AppModel.ActiveDifficulty + 1);
				AppModel.ActiveLevel = 0;
			}

			// fall through to load the new game
		}

		TransitionView.LoadScene (AppModel.GameScene);
    }

    /// <summary>
    /// The pass-through delayTime becomes the summary delay. The Attempts value sent here counts
    /// the beginGame calls since Start.
    /// </summary>
    public override void levelComplete(float delayTime, TriggerEndGoal trigger)
    {
        inputPause();
        timerPause();
		AudioModel.TriggerImpact (AudioModel.Impact.Medium);
		activeMode.autoTapBall ();

		Dictionary<string, object> parms = generateAnalyticsParams ();
		parms["Attempts"] = attemptsCount;
		Analytics.track("LevelComplete", parms, Analytics.AnalyticsLevel.Minimal);

		audioModel.Play (activeMode.getModeFinishSound(audioModel.gameDoneComplete));

		confirmEndGame(true, delayTime);
    }

	public void viewStore() {
        audioModel.Play(audioModel.buttonTap);
        unpauseLevel();

		Analytics.track("GameViewStore", generateAnalyticsParams(), Analytics.AnalyticsLevel.Minimal);
		TransitionView.LoadScene(AppModel.StoreScene);
	}

	/// <summary>
	/// Reads game.score, so it needs the session that Start assigns.
	/// </summary>
	public Dictionary<string, object> generateAnalyticsParams () {
		Dictionary<string, object> parms = new Dictionary<string, object> ();

		parms ["Mode"] = AppModel.ActiveMode.ToString ();
		parms ["Diff"] = AppModel.ActiveDifficulty;
		parms ["Level"] = AppModel.ActiveLevel;
		parms ["Endless"] = GameModeModel.isEndless(AppModel.ActiveMode);
		parms ["Score"] = Mathf.RoundToInt(game.score);

		return parms;
	}
}
