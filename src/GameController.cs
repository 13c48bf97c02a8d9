/*
 * Provides a MonoBehaviour base for game scenes that keeps a round clock, an input gate and
 * foreground state. The app pause callback records whether the clock and input were running, stops
 * both and saves. The resume callback restarts only what was running. The clock counts up, or down
 * from timeMax, but only after a start buffer drains; a countdown that reaches zero calls the
 * timeout hook and stops both clock and input. Subclasses override the virtual hooks for game
 * flow, collisions and device events.
 */
using UnityEngine;
using Tether;


/// <summary>
/// base class for all game controllers to handle common conveniences
/// </summary>
public class GameController : MonoBehaviour, IGameControllerDelegate {

	/// <summary>
	/// Set by Awake to the controller that woke most recently. GameControllerColorSwitch also sets
	/// it in its own Awake.
	/// </summary>
	public static GameController activeGameController = null;

    #region Audio
    public AudioPanel audioPanel = null;
    #endregion

    #region Time
    /// <summary>
    /// Seconds on the round clock. It rises from 0 when timeCountingUp is set, and otherwise falls
    /// from timeMax toward 0.
    /// </summary>
    protected float timeNow = 0;
    public bool timeFlowing = false;
    public bool timeResumeOnForeground = false;
    #endregion

    #region Input
    public float inputDelayTime = 0;
	public bool inputActive = false;
	public bool inputResumeOnForeground = false;
	#endregion

	#region Layout
	protected bool layoutTall = true;
	#endregion

    #region Round Time
    /// <summary>
    /// Seconds of flowing time that are absorbed before the clock moves. timerReset refills
    /// timeBuffer from timeBufferMax.
    /// </summary>
    protected float timeBufferMax = 3f;
    protected float timeBuffer = 3f;
    protected float timeMax = 300f;
    public bool timeCountingUp = true;
    #endregion

	void Awake() {
		activeGameController = this;
	}

	#region Pause / Resume
	/// <summary>
	/// Acts only on the first pause while in the foreground. The flags are copied before timerPause
	/// and inputPause clear them; otherwise appResumed would see both as stopped and never restart
	/// them.
	/// </summary>
	protected virtual void appPaused() {
		if (GameSession.appInForeground) {

            GameSession.appInForeground = false;
			inputResumeOnForeground = inputActive;
            timeResumeOnForeground = timeFlowing;

            timerPause ();
			inputPause ();

            Tether.TransitionView.saveIfNeeded();
        }
	}

	/// <summary>
	/// Restarts the clock and input only if they were running when the app left the foreground.
	/// </summary>
	protected virtual void appResumed() {
		if (!GameSession.appInForeground) {
			GameSession.appInForeground = true;

            if (timeResumeOnForeground)
            {
                timerStart();
            }
			if (inputResumeOnForeground) {
				inputStart ();
			}
		}
	}
	#endregion
	#region Input
	/// <summary>
	/// For example, inputDelay(0.5) called at 10 s after level load keeps this false until 10.5 s.
	/// </summary>
	public bool isInputActive ()
	{
		return (inputActive && Time.timeSinceLevelLoad >= inputDelayTime);
	}

	/// <summary>
	/// Stores an absolute time, so a later inputStart, which zeroes it, cancels any pending delay.
	/// </summary>
	protected virtual void inputDelay(float time)
	{
		inputDelayTime = time + Time.timeSinceLevelLoad;
	}

	protected virtual void inputPause ()
	{
		inputActive = false;
	}

	protected virtual void inputStart ()
	{
		inputDelayTime = 0.0f;
		inputActive = true;
    }

    public void requestInputDelay(float time)
    {
        inputDelay(time);
    }

    public void requestInputPause()
    {
        inputPause();
    }

    public void requestInputResume()
    {
        inputStart();
    }

    #endregion
    #region Timer

    protected virtual void timerPause()
    {
        timeFlowing = false;
    }

    protected virtual void timerStart()
    {
        timeFlowing = true;
    }

    protected virtual void setRoundTime(float newTimeMax)
    {
        timeMax = newTimeMax;
    }

    protected virtual void timerReset()
    {
        // The clock is reset to zero when counting up and to timeMax when counting down, and the
        // start buffer is refilled.
        timeNow = timeCountingUp ? 0 : timeMax;
        timeBuffer = timeBufferMax;
        inputDelayTime = 0.0f;
    }

    protected virtual void timeout()
    {
    }
    /// <summary>
    /// Example, counting up with 0.01 s of buffer left and a 0.05 s frame: the buffer becomes
    /// -0.04, timeNow first moves by -0.01, then the full frame adds 0.05, for a net gain of 0.04.
    /// </summary>
    protected virtual void updateTimer()
    {

        if (timeFlowing)
        {
            if (timeBuffer > 0)
            {
                timeBuffer -= Time.deltaTime;

                if (timeBuffer < 0)
                {
                    // This offsets the full frame applied below, so the clock moves by the
                    // overflow past the buffer alone.
                    timeNow += timeCountingUp ? -timeBuffer - Time.deltaTime : timeBuffer + Time.deltaTime;
                    timeBuffer = 0;
                }
            }

            if (timeBuffer <= 0)
            {
                if (timeCountingUp)
                    timeNow += Time.deltaTime;
                else
                {
                    timeNow -= Time.deltaTime;

                    if (timeNow <= 0)
                    {
                        timeNow = 0;
                        timeout();
                        timerPause();
                        inputPause();
                    }
                }
            }
        }
    }

    void Update()
    {
        if (timeFlowing)
        {
            updateTimer();
        }
    }

    #endregion
    #region Event Handling

    void OnApplicationPause(bool status)
	{
		if (status) {
			appPaused ();
		} else {
			appResumed ();
		}
	}

	/// <summary>
	/// Loads the saved audio settings first. If no panel was assigned, it looks for an object
	/// tagged "audio panel" and skips init when none is found.
	/// </summary>
	protected virtual void setupAudio ()
	{
        Tether.AudioModel.loadSettings();

        if (audioPanel == null)
        {
            GameObject panelObj = GameObject.FindGameObjectWithTag("audio panel");

            if (panelObj != null)
            {
                audioPanel = panelObj.GetComponent<AudioPanel>();
            }
        }

        if (audioPanel != null)
        {
            audioPanel.init(null, true);
        }
	}


	/// <summary>
	/// Subscribing here and unsubscribing in OnDisable means a disabled controller receives no
	/// device events.
	/// </summary>
	void OnEnable() {

		DeviceMonitor.onResolutionChanged += resolutionChanged;
		DeviceMonitor.onOrientationChanged += orientationChanged;

	}

	void OnDisable() {
		DeviceMonitor.onResolutionChanged -= resolutionChanged;
		DeviceMonitor.onOrientationChanged -= orientationChanged;
	}

	protected virtual void resolutionChanged(Vector2 resolution) {
	}

	protected virtual void orientationChanged(DeviceOrientation orientation) {
	}

	protected bool updateLayoutDirection() {
		return false;
	}

	protected virtual void setLayoutWide() {
		layoutTall = false;
	}

	protected virtual void setLayoutTall() {
		layoutTall = true;
	}
	#endregion

	/// <summary>
	/// The base version ignores returnToLevels and always loads the home scene.
	/// </summary>
	public virtual void exitGame(bool returnToLevels)
    {
        Tether.TransitionView.LoadScene(AppModel.HomeScene);
    }

	public virtual void restartGame ()
	{
	}

	public virtual void newGame ()
	{
	}

    public virtual void newSolvableGame()
    {
    }

    public virtual void saveGame ()
	{
	}

	public virtual void nextLevel ()
	{
	}

	public virtual void levelFailed() {}
	public virtual void levelComplete(float summaryDelayTime, TriggerEndGoal trigger) { }

	public virtual void hitObstacle(ColorBall ball, Tether.LevelItem obstacle) {}
	public virtual void hitKill (ColorBall ball, GameObject killObject) {}

    public virtual void ballSwitchedColor(ColorBall ball) { }

    public void rateApp()
    {
        MasterAudioModel.playButtonTap();

        string trackLink = AppModel.AppTrackingLink();
        Application.OpenURL(trackLink);
    }

    public void viewFacebook()
    {
        MasterAudioModel.playButtonTap();

        string trackLink = AppModel.FacebookPageURL();
        Application.OpenURL(trackLink);
    }
}
