using UnityEngine;
using UnityEngine.UI;
using Tether;
using System.Text;

/// <summary>
/// Heads-up display for the score: shows it as digit sprites up to 999 and as comma-separated text
/// above that, optionally rolls it like an odometer, and spawns pooled floating "+points" effects.
/// </summary>
public class GameTimerView : MonoBehaviour
{
	// Internal FXs
	public TimerAudioModel audioModel;

	// Parent prefabs
	public Camera camera3D;									// Cached reference to 3D camera
	public Camera cameraUI;									// Cached reference to UI camera
	public GameObject pauseBtn;								// The object representing the pause button
	public GameObject scoreParent;							// Parent for score displays
	public GameObject scoreTextParent;						// Parent for score display in text style
	public GameObject scoreSpriteParent;					// Parent for score display in sprite style
	public Text score;										// Score as text
	public Image[] scoreSprites;							// Score as sprite containers
	public Sprite[] digitSprites;							// Score sprite faces (0-9)
	public GameObject scoreAddPrefab;						// Score effect prefab
	public GameObject scoreAddSpritePrefab;					// Sprite-style effect prefab

    // Arrange in scene
    public Transform fxParent;
    public Transform spriteParent;
    
    /// <summary>
    /// displayScore trails currentScore while the odometer rolls; collectTarget is the value the
    /// roll stops at.
    /// </summary>
    protected float displayScore = 0f;						// Score currently shown to player
	protected float currentScore = 0f;						// Actual score
	protected bool collecting = false;						// Is odometer animation in progress?
	public bool animateScoreCollect = false;				// Set to TRUE to animate score collection; set to FALSE for snap-in score
	protected float collectTarget = 0f;						// Score we are collecting toward
	public  float lastEffectTime = 0f;						// Time last score effect was spawned
	private static float collectionRateMin = 50f;			// Min collection rate, in points/sec
	private static float collectionRateMax = 2000f;			// Max collection rate, in points/sec
	private float collectionRate = 50f;						// Will be calculated based on point distribution
	public  float minEffectTime = 0.15f;					// Display each score effect for a minimum amount of time before spawning the next

	// Score adder FX parameters
	public Anim.Modes scoreScaleMode = Anim.Modes.EaseOut;	// How score scales in
	public float scoreFloatDistMin = 100f;					// Arrangement #1: Min distance to float score plus can travel
	public float scoreFloatDistMax = 200f;					// Arrangement #1: Max distance to float score plus can travel
	public Anim.Modes scoreFloatMode = Anim.Modes.EaseOut;	// Arrangement #1: Method of interpolating position
	public float scoreSpriteFloatDistMin = 1f;				// Arrangement #2: Min distance to float score plus can travel
	public float scoreSpriteFloatDistMax = 2f;				// Arrangement #2: Max distance to float score plus can travel
	
	// Pooling
	protected Tether.PrefabPool prefabPool;					// For pooled object management
	public int poolSizeInfo = 2;							// Initial pool size for info/score delta effects
	public int poolSizeScoreAdd = 16;						// Initial pool size for score adder effects
	
	// Cached
	private StringBuilder sb = null;						// Cached string builder
	
	// Visibility
	public bool isHidden = false;
	
	// Signals
	private void Awake()
	{
		// Create pools
		if (this.prefabPool == null)
		{
			// Created here and again in warmup, because warmup may be called before Awake has run.
			this.prefabPool = new PrefabPool(this.transform);
		}
		this.sb = new StringBuilder();
	}
	public void reset()
	{
		// Reset score
		this.setScore(0f, false);
		
		// Show/hide score
		if (GameModeModel.Instance.ShowScore(AppModel.ActiveMode))
		{
			this.scoreParent.Activate();
		}
		else
		{
			this.scoreParent.Deactivate();
		}
	}
	public virtual void warmup()
	{
		// Ensure pools exist
		if (this.prefabPool == null)
		{
			this.prefabPool = new PrefabPool(this.transform);
		}

		// Warm pool contents
		if (this.scoreAddPrefab != null)
		{
			this.prefabPool.warmup(scoreAddPrefab, this.poolSizeScoreAdd);
		}
		if (this.scoreAddSpritePrefab != null)
		{
			this.prefabPool.warmup(scoreAddSpritePrefab, this.poolSizeScoreAdd);
		}
	}
	public void show()
	{
		// Reset visibility
		isHidden = false;
		
		// Configure visibility
		if (score != null)
		{
			if (GameModeModel.Instance.ShowScore(AppModel.ActiveMode))
			{
				scoreParent.Activate();
			}
			else
			{
				scoreParent.Deactivate();
			}
		}
	}
	public void hide()
	{
		// Reset visibility
		isHidden = true;
		
		// Configure visibility
		if (score != null)
		{
			scoreParent.Deactivate();
		}
	}
	void Start()
	{
		this.assignScore(0f);

		// Check screenshot mode
		if (SettingsModel.Instance.screenshotMode)
		{
			// Near-zero alpha (1/256) keeps the button in the scene but practically invisible for
			// screenshots.
			this.pauseBtn.setAlpha(0.00390625f);
		}
	}
	void Update()
	{
		// Check score collection
		if (this.collecting)
		{
			this.updateScoreCollection();
		}
	}

	// Score handling
	private void assignScore(float newScore)
	{
		// Assign score value, but do not trigger any visuals or sound
		this.currentScore = newScore;
		this.displayScore = newScore;
		this.collectTarget = newScore;

		// Update score at current scoring type
		if (SettingsModel.Instance.screenshotMode)
		{
			this.scoreParent.Deactivate();
			this.scoreSpriteParent.Deactivate();
		}
		else
		{
			// Rounding happens before the digit split, so 12.6 shows as 13.
			this.assignSpriteScore(Mathf.RoundToInt(this.displayScore));
		}

		// Reset score collection animation
		this.stopCollecting();
	}
	private void assignSpriteScore(int newScore)
	{
		// Falls back to text when there are no sprite slots or the score needs four or more
		// digits, because only three sprite slots are ever written.
		if ((this.scoreSprites.Length < 1) ||
		    (newScore > 999))
		{
			// Use text style
			this.scoreTextParent.Activate();
			this.scoreSpriteParent.Deactivate();
			this.score.text = Formatter.commaSep(newScore);
		}
		else
		{
			// Use sprite style
			this.scoreTextParent.Deactivate();
			this.scoreSpriteParent.Activate();

			// Splits into digits, e.g. 407 gives hundreds 4, tens 0, ones 7.
			int remainder = newScore;
			// A negative score gives negative digits here, which would index outside digitSprites.
			int hundreds = (remainder/100);
			remainder -= (hundreds*100);
			int tens = (remainder/10);
			remainder -= (tens*10);
			int ones = remainder;
			
			// Update score sprites
			if (hundreds > 0)
			{
				// Use three sprites
				this.scoreSprites[0].sprite = this.digitSprites[hundreds];
				this.scoreSprites[1].sprite = this.digitSprites[tens];
				this.scoreSprites[2].sprite = this.digitSprites[ones];
			}
			else
			{
				// Use 2 or 1 sprites
				this.scoreSprites[2].sprite = null;
				if (tens > 0)
				{
					// Use 2
					this.scoreSprites[0].sprite = this.digitSprites[tens];
					this.scoreSprites[1].sprite = this.digitSprites[ones];
				}
				else
				{
					// Use 1
					this.scoreSprites[1].sprite = null;
					this.scoreSprites[0].sprite = this.digitSprites[ones];
				}
			}
		}
	}
	/// <summary>
	/// Returns the change that was applied, or 0 when the change is below Mathf.Epsilon and nothing
	/// is updated.
	/// </summary>
	public float setScore(float newScore, bool animated)
	{
		// Return early for insignificant score changes
		if (Mathf.Abs(this.currentScore - newScore) < Mathf.Epsilon)
		{
			return 0f;
		}
		
		// Determine score delta
		float delta = newScore - this.currentScore;

		// Animate as desired
		if (animated)
		{
			if (this.animateScoreCollect)
			{
				// Must run before currentScore is overwritten; collectTarget advances by delta, so
				// several quick calls stack onto a roll that is already in progress.
				this.startCollecting(delta);

				// Update the score immediately
				this.currentScore = newScore;
			}
			else
			{
				this.assignScore(newScore);
			}
		}
		else
		{
			this.assignScore(newScore);
		}
		
		// Return the amount the score changed by
		return delta;
	}
	public void spawnScoreDeltaEffect(float delta, Vector3 fromPos)
	{
		// Determine text
		int intDelta = Mathf.RoundToInt(delta);
		if (intDelta == 0)
		{
			return;
		}

		// Only these values have a prebuilt sprite in ScoreAddSpriteView.show; any other value
		// falls back to a text effect.
		switch (intDelta)
		{
			case 200:
			case 100:
			case 50:
			case 40:
			case 25:
			case 20:
			case 10:
			case 5:
			case 4:
			case 3:
			case 2:
			case 1:
				{
					this.spawnSpriteDeltaEffect(intDelta, fromPos);
				}
				break;
			default:
				{
					string text = ((intDelta > 0) ? "+" : "") + Mathf.RoundToInt(delta).ToString();
					this.spawnDeltaEffect(text, fromPos);
				}
				break;
		}
	}
	protected void spawnSpriteDeltaEffect(int score, Vector3 startPos)
	{
		// Highfps mode
		DeviceMonitor.highFPS();

		// Spawn from pool
		GameObject go = this.prefabPool.getInstance(this.scoreAddSpritePrefab);
		// When show rejects the value, the instance goes back to the pool and a text effect is
		// used instead.
		ScoreAddSpriteView scoreView = go.GetComponent<ScoreAddSpriteView>();
		if ((scoreView != null) && scoreView.show(score))
		{
			Transform xform = go.transform;
			// worldPositionStays false keeps the prefab's local layout under spriteParent;
			// startPos is then applied as a local position.
			xform.SetParent(this.spriteParent, false);

			// Determine destination and time
			Vector3 endPos = startPos;
			endPos += (Vector3.up * Mathf.Lerp(this.scoreSpriteFloatDistMin, this.scoreSpriteFloatDistMax, UnityEngine.Random.value));

			// Calculate fade values
			const float fadeTime = 1f;
			float alphaFade = 0.1f;
			float alphaMax = 1f - alphaFade;
			
			// In order to prevent a pileup of score deltas onscreen when many enemies are destroyed in quick succession,
			// this will set a minimum delay before starting our timer (which governs when we can un-pool the Effect_ScoreAdd)
			// When a much longer delay is determined, lastEffectTime will be offset farther and the next effect will delay further
			float delay = 0f;
			// Example: minEffectTime 0.15, previous effect 0.05s ago gives a delay of 0.10, and
			// lastEffectTime moves 0.10 into the future, so a third effect in the same frame waits
			// 0.25.
			float time = Time.timeSinceLevelLoad - this.lastEffectTime;
			this.lastEffectTime = Time.timeSinceLevelLoad;
			if (this.minEffectTime > time)
			{
				delay = this.minEffectTime - time;
				this.lastEffectTime += delay;
			}
			
			// Animate effect
			StartCoroutine(Anim.interp(fadeTime, delay, Anim.Modes.Linear, new System.Action<float>((pct) =>
				{
					// Animate
					xform.localScale = Vector3.one * Anim.getPct(pct, 1f, this.scoreScaleMode);
					xform.localPosition = Vector3.Lerp(startPos, endPos, Anim.getPct(pct, 1f, this.scoreFloatMode));
					
					// Animate alpha
					if (pct < alphaFade)
					{
						scoreView.setAlpha(Mathf.Clamp01(pct / alphaFade));
					}
					else if (pct > alphaMax)
					{
						scoreView.setAlpha(1f - (pct - alphaMax) / alphaFade);
					}
					else
					{
						scoreView.setAlpha(1f);
					}
				}),
				// On end, reset position of source object and return to pool
				new System.Action<float>((pct) =>
				{
					// Hide visuals
					scoreView.setAlpha(0f);
				}),
				
				// Final callback: return to pool
				new System.Action(() =>
				{
					// Move back to pool
					go.Deactivate();
				}))
			);
		}
		else
		{
			// Have to use regular score, which means we also have to return this instance to pool
            go.Deactivate();
			
			// @note the SET of hardcoded sprite scores is currently ONE through FIVE + 10/20/25/40/50/100/200, so we should never end up here...
			this.spawnDeltaEffect("+" + Formatter.commaSep(score), startPos);
		}
	}
	/// <summary>
	/// Floats a text effect upward by a random distance between scoreFloatDistMin and
	/// scoreFloatDistMax, scales and fades it, then deactivates it so the pool can reuse it.
	/// </summary>
	protected void animateDeltaEffectFloatUp(GameObject go, Graphic got, float delay, Vector3 fromPos)
	{
		// Determine destination and time
		Vector3 start = fromPos;
		Vector3 end = start;
		end += (Vector3.up * Mathf.Lerp(this.scoreFloatDistMin, this.scoreFloatDistMax, UnityEngine.Random.value));

		// Calculate fade values
		const float fadeTime = 1f;
		float alphaFade = 0.1f;
		float alphaMax = 1f - alphaFade;

		// Get local transform
		Transform xform = go.transform;
		
		// Animate effect
		StartCoroutine(Anim.interp(fadeTime, delay, Anim.Modes.Linear, new System.Action<float>((pct) =>
			{
				// Animate
				xform.localScale = Vector3.one * Anim.getPct(pct, 1f, this.scoreScaleMode);
				xform.localPosition = Vector3.Lerp(start, end, Anim.getPct(pct, 1f, this.scoreFloatMode));

				// Animate alpha
				if (pct < alphaFade)
				{
					// got may be null when the prefab has no Text, and this line would then throw.
					got.color = Colors.white(Mathf.Clamp01(pct / alphaFade));
				}
				else if (pct > alphaMax)
				{
					got.color = Colors.white(1f - (pct - alphaMax) / alphaFade);
				}
				else
				{
				    got.color = Colors.white(1f);
				}
			}),
			// On end, reset position of source object and return to pool
			new System.Action<float>((pct) =>
			{
				// Reset
				got.color = Colors.white(0f);
			}),
			
			// Final callback: return to pool
			new System.Action(() =>
			{
				// Move back to pool
				go.SetActive(false);
			}))
		);
	}
	protected void spawnDeltaEffect(string content, Vector3 fromPos)
	{
		// Highfps mode
		DeviceMonitor.highFPS();

		// Spawn from pool
		GameObject go = this.prefabPool.getInstance(this.scoreAddPrefab);
		Transform xform = go.transform;
		// Unlike the sprite path, this keeps world position on reparent, then resets local scale
		// and position right after.
		xform.SetParent(this.fxParent);
		xform.localScale = Vector3.one;
		xform.localPosition = Vector3.zero;

		// Configure score
		Text t = go.GetComponent<Text>();
		if (t != null)
		{
			t.text = content;
		}

		// In order to prevent a pileup of score deltas onscreen when many enemies are destroyed in quick succession,
		// this will set a minimum delay before starting our timer (which governs when we can un-pool the Effect_ScoreAdd)
		// When a much longer delay is determined, lastEffectTime will be offset farther and the next effect will delay further
		float delay = 0f;
		float time = Time.timeSinceLevelLoad - this.lastEffectTime;
		this.lastEffectTime = Time.timeSinceLevelLoad;
		if (this.minEffectTime > time)
		{
			delay = this.minEffectTime - time;
			this.lastEffectTime += delay;
		}
		
		// Start animating
		this.animateDeltaEffectFloatUp(go, t, delay, fromPos);
	}
	/// <summary>
	/// Sets the odometer speed from the size of the jump, e.g. delta 1025 gives (1025-50)/1950 =
	/// 0.5, which is a rate of 1025 points/sec; anything below 50 rolls at 50 and anything above
	/// 2000 at 2000.
	/// </summary>
	protected void startCollecting(float delta)
	{
		// Scale odometer speed to delta amount
		float deltaPct = 0f;
		float distToMax = Mathf.Abs(delta);
		if (distToMax < GameTimerView.collectionRateMin)
		{
			// Avoid a slowdown when the next collection target is super close
			deltaPct = 0f;
		}
		else if (distToMax > GameTimerView.collectionRateMax)
		{
			deltaPct = 1f;
		}
		else
		{
			deltaPct = (distToMax - GameTimerView.collectionRateMin) / (GameTimerView.collectionRateMax - GameTimerView.collectionRateMin);
		}
		this.collectionRate = Mathf.Lerp(GameTimerView.collectionRateMin, GameTimerView.collectionRateMax, deltaPct);

		// Flag as collecting
		this.collectTarget += delta;
		this.collecting = true;
	}
	private void stopCollecting()
	{
		// Clean up
		this.displayScore = this.collectTarget;
		this.collecting = false;
	}
	protected void updateScoreCollection()
	{
		// Determine distance for this frame
		float frameDist = this.collectionRate * Time.deltaTime;
		float delta = this.collectTarget - this.displayScore;

		// Fire rolling animation
		if (delta < 0f)
		{
			this.displayScore -= frameDist;
			// Overshooting the target ends the roll, and stopCollecting snaps displayScore back to
			// collectTarget.
			if (this.displayScore < this.collectTarget)
			{
				// Done
				this.stopCollecting();
			}
		}
		else if (delta > 0f)
		{
			this.displayScore += frameDist;
			if (this.displayScore > this.collectTarget)
			{
				// Done
				this.stopCollecting();
			}
		}
		else
		{
			// Done
			this.stopCollecting();
		}

		// Update display
		this.assignSpriteScore(Mathf.RoundToInt(this.displayScore));
	}
}
