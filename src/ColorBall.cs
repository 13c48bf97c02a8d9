/*
 * Drives a 2D ball through a small state machine. setState sets the Rigidbody2D's gravity scale
 * and velocity for each BallState, and FixedUpdate sends each physics step to that state's update.
 * At the end of every simulated FixedUpdate, the current position is saved in lastPosition, so the
 * sliding, rolling and bouncing updates can circle-cast the path swept since the previous step.
 * Public calls such as addForce, moveTo, slideTo, rollTo, setCustomGravity and setFloatingCurrent
 * enter states and seed their parameters. Update runs the invincibility and powerup timers. Ball
 * color flows from setColor or switchColor into the sprite, the tracked powerup sprite and,
 * through updateTrailColor, every trail.
 */
using UnityEngine;
using System;
using Tether;

/// <summary>
/// colorType decides how obstacles react: sliding reflects off ColorObstacles of other colors,
/// rolling can stick to ones of the same color, and bouncing can re-tap on matching or colorless
/// ones. The body stays unsimulated until addForce, addForceFloating, moveTo or startSimulation
/// turns it on.
/// </summary>
public class ColorBall : MonoBehaviour {
    /// <summary>
    /// setColorType replaces Kill, Random, None and Random3 with a ColorModel random pick, so after
    /// any setColor or switchColor this holds the picked preset rather than the random one.
    /// </summary>
    public ColorModel.Preset colorType;

    public SpriteRenderer sprite;
    public SpriteRenderer spriteShadow;
    public TrailRenderer modeTrail;
    public ParticleSystem modePS;
    /// <summary>
    /// When true, customize also sets the mode particle renderer's material texture to the new ball
    /// sprite's texture.
    /// </summary>
    public bool updateModeParticlesWithBallSprite = true;

    /// <summary>
    /// customize instantiates this from a ball item's trail prefab and parents it to the ball. The
    /// two arrays cache its child particle systems and trail renderers so updateTrailColor and
    /// disableTrail can reach them.
    /// </summary>
    public GameObject trail = null;
    private ParticleSystem[] trailParticles = null;
    private TrailRenderer[] trailTrails = null;

    /// <summary>
    /// setState notifies this after every state entry that is not an unforced same-state call,
    /// passing the previous and the new state.
    /// </summary>
    public IBallStateDelegate stateDelegate;
    public GameObject tapFx;

    /// <summary>
    /// Seconds left on a timed powerup. Update counts it down only while it is positive, so the
    /// default of -1, which is also trackPowerupObject's default limit, leaves the powerup untimed.
    /// </summary>
    private float powerupTimeRemain = -1;
    /// <summary>
    /// Controls whether setColor and switchColor also tint the tracked powerup sprite. Each call to
    /// trackPowerupObject sets it for that powerup.
    /// </summary>
    private bool recolorPowerup = true;

    /// <summary>
    /// FixedUpdate switches on this to pick the per-step update. Resting also serves as the
    /// fallback for any value without its own case.
    /// </summary>
    public enum BallState {
        Resting = 0,
        Ballistic = 1,
        MovingToPoint = 2,
        Sliding = 3,
        BallisticCustomGrav = 4,
        Floating = 5,
        Rolling = 6,
        Bouncing = 7,
    };

    public CircleCollider2D mCol;
    public Rigidbody2D mRB;
    /// <summary>
    /// tapForce is the upward speed a normal tap sets. tapForceBoosted replaces it once while a
    /// boost is pending. tapForceSmall is the minimum upward speed that addInlineBoost guarantees.
    /// In low-gravity mode, Start halves tapForce and tapForceBoosted.
    /// </summary>
    [Header("Tap Forces")]
    public float tapForce = 10;
    public float tapForceSmall = 5;
    public float tapForceBoosted = 20;
    public bool tapAdditive = true;
    public bool tapCancelFall = true;
    public ForceMode tapForceMode = ForceMode.VelocityChange;

    /// <summary>
    /// updateSideVel uses both values on sideVel: sideFriction removes speed linearly per second,
    /// and sideVelDecayTime is the SmoothDamp smoothing time applied afterwards.
    /// </summary>
    [Tooltip("The amount of time our sideways jump decays over")]
    public float sideVelDecayTime = 0.2f;
    public float sideFriction = 1;
    [Tooltip("The speed a sideways jump adds")]
    public float sideVelBoost = 5;
    /// <summary>
    /// combineSideVelAndSlideVel caps the combined horizontal speed at the larger of |side speed| +
    /// this cap and |current speed|.
    /// </summary>
    [Tooltip("The max speed a side jump can add to an active current")]
    public float sideVelWithCurrentCap = 2.0f;

    /// <summary>
    /// These multiply the body's gravity scale, or customGravityBase in custom-gravity and floating
    /// states. gravityUp applies while rising and gravityDown while falling. In low-gravity mode,
    /// Start scales both to 40%.
    /// </summary>
    [Header("Gravity Controls")]
    public float gravityUp = 3.6667f;

    public float gravityDown = 3.2f;

    [Header("Custom Gravity Direction")]
    public bool useCustomGravity;

    /// <summary>
    /// Direction gravity pulls in for BallisticCustomGrav and Floating. Taps push along its
    /// negative, and dot products against it split velocity into along-gravity and sideways parts.
    /// </summary>
    public Vector2 customGravityDir = Vector2.down;
    public Vector2 customGravitySlideDir = Vector2.right;
    public float customGravitySlideSpeed = 0;
    /// <summary>
    /// Awake overwrites this with the magnitude of the world's Physics2D gravity, so custom gravity
    /// starts at world strength before customGravityScale and the up/down multipliers apply.
    /// </summary>
    float customGravityBase = 9.8f;
    float customGravityScale = 1;
    /// <summary>
    /// Per-second distances used by updateRayAlignment. An offset below rayAlignMoveMin times dt
    /// counts as aligned, and the ball moves at most rayAlignSpeedMax times dt toward the ray each
    /// step.
    /// </summary>
    public float rayAlignMoveMin = 0.01f;
    public float rayAlignSpeedMax = 0.1f;
    /// <summary>
    /// Body position at the end of the last simulated FixedUpdate, or after a teleport or drag. The
    /// sliding, rolling and bouncing updates cast from here to the current position to find what
    /// the ball crossed.
    /// </summary>
    Vector2 lastPosition;
    Ray rayToAlign;
    bool alignToRay;

    /// <summary>
    /// spinCycle is the number of seconds per full turn. A value near zero stops the spin instead
    /// of dividing by it.
    /// </summary>
    [Header("Spin Controls")]
    public float spinCycle = 1.333f;

    public bool spinCCW = true;
    public bool blockSpin;

    /// <summary>
    /// pause saves the velocity here while simulating, and unpause restores it. teleport and
    /// startSimulation clear it.
    /// </summary>
    Vector2 velocityOnSleep = Vector2.zero;

    /// <summary>
    /// moveToSpeed is the top speed of moveTo. It is reached through moveToMode over
    /// moveToAccelerationTime, with time measured from entering the state, delay included. Once the
    /// ball is closer than moveToSafeDist, the move delegate is asked for a safe target.
    /// </summary>
    [Header("Forced Movement")]
    public float moveToSafeDist = 5;

    public float moveToSpeed = 10;
    public Tether.Anim.Modes moveToMode = Anim.Modes.EaseIn;
    float moveToDelay = 1.0f;
    public float moveToAccelerationTime = 1.0f;

    /// <summary>
    /// Cached transform. Start fills it from transform when it is unassigned.
    /// </summary>
    public Transform mTransform;

    /// <summary>
    /// After slideNoiseAfter seconds of sliding, reflections get slideNoisePct of noise. deadZoneY
    /// keeps travel at least that many degrees away from vertical, just as deadZoneX does for
    /// horizontal.
    /// </summary>
    [Header("Sliding Movement")]
    public bool forceSquaredSlideBounces = true;
    public float slideNoiseAfter = 3;
    public float slideNoisePct = 0.025f;
    [Tooltip("Prevent the ball from travelling at this flat an angle, measured where 0=moving horizontally.")]
    public float deadZoneX = 10;
    public float deadZoneY = 8;
    /// <summary>
    /// Countdown for a temporary slide speed. updateSlideVel falls back to step 0's speed when it
    /// runs out. speedResetTimeMax is the full span handed to Anim.getPct for decay progress.
    /// </summary>
    float speedResetTime = 1.0f;
    float speedResetTimeMax = 1.0f;
    [HideInInspector]
    public float slideSpeed = 8;
    /// <summary>
    /// Easing for lerping slideSpeed between slideSpeedDecayStart and slideSpeedDecayEnd as
    /// speedResetTime runs down. None keeps the speed flat for the whole countdown.
    /// </summary>
    Anim.Modes speedDecayMode;
    float slideSpeedDecayStart;
    float slideSpeedDecayEnd;
    [HideInInspector]
    public int slideSpeedStep;
    [HideInInspector]
    public IBallSpeedDelegate ballSpeedDelegate = null;
    /// <summary>
    /// Seconds spent sliding since the last resetSlideNoise. Noise applies to reflections once this
    /// reaches slideNoiseAfter.
    /// </summary>
    float slideNoiseTime;

    /// <summary>
    /// When set, rolling into a ColorObstacle of the ball's own color freezes the ball and parents
    /// it to that obstacle.
    /// </summary>
    public bool shouldStickToObstacles;
    public bool isStuckToObstacle;
    /// <summary>
    /// Contact normal stored with InverseTransformVector after parenting, so it turns with the
    /// obstacle. getStuckNormal converts it back to world space.
    /// </summary>
    Vector2 stuckNormal;
    [Header("Rolling Movement")]
    public float rollingSpeedMin = 0.5f;
    public float rollingDrag = 0.3f;

    [Header("Bouncing Movement")]
    public bool bounceOnColorObstacles;
    /// <summary>
    /// Direction used by sliding, rolling and the floating or custom-gravity current. The call that
    /// enters each state sets it.
    /// </summary>
    Vector2 slideDir;

    /// <summary>
    /// Eight-slot buffers for NonAlloc queries, so each cast considers at most eight hits.
    /// updateSlideVel alternates rayCastResults1 and rayCastResults2 as the current and previous
    /// step's hits.
    /// </summary>
    Collider2D[] hitCastResults;
    RaycastHit2D[] rayCastResults1;
    RaycastHit2D[] rayCastResults2;
    /// <summary>
    /// Number of valid entries in the previous sliding step's hit buffer.
    /// </summary>
    int resHitsLast = 0;
    int slideSteps = 0;
    /// <summary>
    /// Last ColorObstacle hit point and normal from a slide bounce. Only the selection gizmo reads
    /// them.
    /// </summary>
    Vector3 lastHitPos;
    Vector3 lastHitNorm;
    BallState state;
    /// <summary>
    /// addForce and addForceFloating enter this state before applying a tap.
    /// </summary>
    public BallState tapState = BallState.Ballistic;
    /// <summary>
    /// Every state entry resets this to zero. Only updateMoveTo advances it, to time the move delay
    /// and acceleration.
    /// </summary>
    float stateTime;

    /// <summary>
    /// Simulated physics steps left before canEnterTeleporter allows entry again.
    /// teleportAndContinue sets it to blockTeleportFrameMax, and FixedUpdate counts it down only
    /// while simulating.
    /// </summary>
    int blockTeleportFrames;
    [Header("Teleport settings")]
    int blockTeleportFrameMax = 2;
    /// <summary>
    /// Upper bound, in degrees, of the random turn that addTeleportNoiseToVel applies to the
    /// direction.
    /// </summary>
    public float teleportNoiseAngle = 10;

    /// <summary>
    /// Set by the first tap or moveTo, which also turns on simulation. pause(true) clears it so the
    /// next tap turns simulation on again.
    /// </summary>
    bool isActive;
    /// <summary>
    /// Set once the move delegate reports a safe target, so updateSafeDistance is not called again
    /// during the same move.
    /// </summary>
    bool moveToFoundSafe;
    BallState moveEndState;
    Vector3 moveToPos;
    Vector3 moveToDir;
    IBallMoveDelegate moveToDelegate;

    /// <summary>
    /// Seconds of invincibility left. setInvincible defaults to float.MaxValue, which lasts
    /// indefinitely.
    /// </summary>
    float invincibleTimer;
    IPowerupGameDelegate powerupDelegate;
    Collectible.Type powerupType;
    GameObject powerupObject;
    SpriteRenderer powerupSprite;
    [Header("Side jumps")]
    float sideVel = 0;
    float sideVelDecayVel = 0;
    bool boostActive;

    /// <summary>
    /// Runs before Start. It keeps the body unsimulated and Resting until a tap or move, allocates
    /// the query buffers, and records the world gravity strength.
    /// </summary>
    void Awake() {
        isActive = false;
        mRB.simulated = false;
        invincibleTimer = 0;
        // Forced because state already defaults to Resting (0). Without force, setState would
        // return early and skip zeroing gravity and velocity.
        setState(BallState.Resting, true);
        hitCastResults = new Collider2D[8];
        rayCastResults1 = new RaycastHit2D[8];
        rayCastResults2 = new RaycastHit2D[8];
        customGravityBase = Mathf.Abs(Physics2D.gravity.y);
    }

    /// <summary>
    /// Fills any unassigned component references from this GameObject and applies the color. Start
    /// runs once per object, so the low-gravity scaling below is never applied twice.
    /// </summary>
    void Start() {
        if (sprite == null) {
            sprite = gameObject.GetComponent<SpriteRenderer>();
        }

        if (mRB == null) {
            mRB = GetComponent<Rigidbody2D>();
        }

        if (mCol == null) {
            mCol = GetComponent<CircleCollider2D>();
        }

        if (mTransform == null) {
            mTransform = transform;
        }

        lastPosition = mRB.position;
        setColor(colorType);

        // Low-gravity mode scales both gravity multipliers to 40% and both tap speeds to 50%.
        // Example: tapForce 10 becomes 5 and gravityDown 3.2 becomes 1.28.
        if (SettingsModel.Instance.lowGravity) {
            gravityDown *= 0.4f;

            gravityUp *= 0.4f;

            tapForce *= 0.5f;

            tapForceBoosted *= 0.5f;
        }
    }

    /// <summary>
    /// Runs before Start on first enable. If colorType is still a random preset, the pick made here
    /// replaces it, so Start's setColor keeps that same color.
    /// </summary>
    void OnEnable() {
        setColor(colorType);
    }

    /// <summary>
    /// Shows the ball, ends invincibility and restores full opacity. setAlpha uses the preset
    /// color, which drops any alpha from invincibility mode.
    /// </summary>
    public void Activate() {
        gameObject.Activate();
        setInvincible(0);
        setAlpha(1.0f);
    }

    /// <summary>
    /// Ends invincibility and detaches any powerup before hiding, so the powerup is not hidden
    /// along with the ball's hierarchy.
    /// </summary>
    public void Deactivate() {
        setInvincible(0);
        clearPowerupObject();
        gameObject.Deactivate();
    }

    public BallState getState() {
        return state;
    }

    /// <summary>
    /// An unforced call for the current state changes nothing, and stateTime is not reset either.
    /// Otherwise the exit step for the old state runs, then the entry step sets gravity and
    /// velocity for the new one, then stateTime resets and the delegate is told. Sliding and
    /// Rolling have no entry step, so slideTo and rollTo set their velocity right after the call.
    /// </summary>
    bool setState(BallState newState, bool forced = false) {
        if (!forced && state == newState) {
            if (state == newState) {
                return true;
            } else {
                return false;
            }
        }
        var prev = state;
        switch (state) {
            case BallState.BallisticCustomGrav:
                alignToRay = false;
                break;
            case BallState.Bouncing:
                mRB.velocity = Vector2.zero;
                break;
        }
        switch (newState) {
            case BallState.MovingToPoint:
                mRB.gravityScale = 0;
                mRB.velocity = Vector2.zero;
                break;
            case BallState.Ballistic:
                mRB.gravityScale = gravityUp;
                break;
            case BallState.Floating:
                mRB.gravityScale = 0;
                // Only baseVel is cleared. updateFloatingState overwrites the body velocity from
                // baseVel plus the side speed and current on the next step.
                baseVel = Vector2.zero;
                break;
            case BallState.BallisticCustomGrav:
                mRB.gravityScale = 0;
                break;
            case BallState.Bouncing:
                mRB.gravityScale = gravityUp;
                break;
            case BallState.Resting:
                mRB.gravityScale = 0;
                mRB.velocity = Vector2.zero;
                baseVel = Vector2.zero;
                // Clearing and pausing the mode particles removes their trail while at rest.
                if (modePS != null && modePS.isPlaying) {
                    modePS.Clear();
                    modePS.Pause();
                }
                break;
        }
        state = newState;
        stateTime = 0;
        if (stateDelegate != null) {
            stateDelegate.ballChangedState(this, prev, state);
        }
        return true;
    }

    public Vector3 getPosition() {
        return mTransform.position;
    }

    /// <summary>
    /// World radius taken from the x scale only, which assumes uniform scaling.
    /// </summary>
    public float getSize() {
        return mTransform.localScale.x * mCol.radius;
    }

    public void setRandomColor() {
        setColor(ColorModel.random());
    }

    public void setRandom3Color() {
        setColor(ColorModel.random3());
    }

    /// <summary>
    /// Turns random-style presets into a concrete color so colorType can be compared with obstacle
    /// colors. Any other preset is stored as given.
    /// </summary>
    void setColorType(ColorModel.Preset which) {
        switch (which) {
            case ColorModel.Preset.Kill:
            case ColorModel.Preset.Random:
            case ColorModel.Preset.None:
                colorType = ColorModel.random();
                break;
            case ColorModel.Preset.Random3:
                colorType = ColorModel.random3();
                break;
            default:
                colorType = which;
                break;
        }
    }

    /// <summary>
    /// Keeps the sprite's current alpha. switchColor below takes the alpha of the ColorModel color
    /// instead. Invincibility mode forces half alpha in both.
    /// </summary>
    public void setColor(ColorModel.Preset which) {
        setColorType(which);
        Color newColor = ColorModel.getColor(colorType);
        if (sprite != null) {
            float alpha = sprite.color.a;
            sprite.color = Colors.alpha(newColor, alpha);
            if (SettingsModel.Instance.invincLevel == SettingsModel.InvincibleLevel.On) {
                sprite.color = Colors.alpha(sprite.color, 0.5f);
            }
        }
        if (recolorPowerup && powerupSprite != null) {
            powerupSprite.color = newColor;
        }
        updateTrailColor();
    }

    public void switchColor(ColorModel.Preset which) {
        setColorType(which);
        Color newColor = ColorModel.getColor(colorType);

        if (sprite != null) {
            sprite.color = newColor;
            if (SettingsModel.Instance.invincLevel == SettingsModel.InvincibleLevel.On) {
                sprite.color = Colors.alpha(sprite.color, 0.5f);
            }
        }
        if (recolorPowerup && powerupSprite != null) {
            powerupSprite.color = newColor;
        }
        updateTrailColor();
    }

    /// <summary>
    /// Returns the live sprite color, including alpha from setAlpha or invincibility mode. Without
    /// a sprite, it falls back to the preset color.
    /// </summary>
    public Color getColor() {
        if (sprite != null) {
            return sprite.color;
        }
        return ColorModel.getColor(colorType);
    }

    public void setAlpha(float alpha) {
        if (sprite != null) {
            sprite.color = Colors.alpha(ColorModel.getColor(colorType), alpha);
        }
    }

    /// <summary>
    /// Copies the sprite color into every color key of the mode trail gradient, leaving the alpha
    /// keys as they were, and into the start color of the mode and custom trail particle systems.
    /// The gradient and the start-color struct are edited and then assigned back through their
    /// setters so the change takes effect.
    /// </summary>
    public void updateTrailColor() {
        if (modeTrail != null) {
            Gradient gradient = modeTrail.colorGradient;
            GradientColorKey[] colorKeys = gradient.colorKeys;
            for (int i = 0; i < colorKeys.Length; i++) {
                colorKeys[i].color = sprite.color;
            }
            gradient.SetKeys(colorKeys, gradient.alphaKeys);
            modeTrail.colorGradient = gradient;
        }
        if(modePS != null) {
            var main = modePS.main;
            var grad = main.startColor;
            grad.color = sprite.color;
            main.startColor = grad;
        }
        if (trailParticles != null && trailParticles.Length > 0) {
            for (int i = 0; i < trailParticles.Length; ++i) {
                var main = trailParticles[i].main;
                var grad = main.startColor;
                grad.color = sprite.color;
                main.startColor = grad;
            }
        }
    }

    /// <summary>
    /// Applies a ball skin: sprite and shadow art, the tap effect prefab and the mode particle
    /// texture. Any previous trail instance is destroyed and replaced by a new one from the prefab,
    /// centred on the ball. The trail caches are refreshed so later recolors and clears reach the
    /// new trail's children.
    /// </summary>
    public void customize(CustomBallModel.BallItem ballItem) {
        var ballSprite = ballItem.sprite;
        var trailPrefab = ballItem.trailPrefab;
        tapFx = ballItem.tapFxPrefab;

        sprite.sprite = ballSprite;
        if (spriteShadow != null) {
            spriteShadow.sprite = ballSprite;
        }

        if (modePS != null && updateModeParticlesWithBallSprite) {
            var psr = modePS.GetComponent<ParticleSystemRenderer>();
            if (psr != null) {
                // Reading material on a renderer gives it its own material instance, so only this
                // ball's particles change texture.
                psr.material.mainTexture = ballSprite.texture;
            }
        }

        if (trail != null) {
            Destroy(trail);
            trail = null;
            trailParticles = null;
            trailTrails = null;
        }
        if (trailPrefab != null) {
            trail = Instantiate(trailPrefab);
            var trailTransform = trail.transform;
            trailTransform.SetParent(mTransform, false);
            trailTransform.localPosition = Vector3.zero;

            trailParticles = trail.GetComponentsInChildren<ParticleSystem>();
            trailTrails = trail.GetComponentsInChildren<TrailRenderer>();
        }
    }

    public void setInvincible(float time = float.MaxValue) {
        invincibleTimer = time;
    }

    /// <summary>
    /// Attaches a powerup object to the ball, replacing any tracked one, at the local origin with
    /// unit scale. With a positive limitPowerupTime, Update counts it down and reports
    /// powerupTimedOut. When recoloring, every child sprite takes the ball color at full alpha, and
    /// the first one becomes powerupSprite for later color changes.
    /// </summary>
    public void trackPowerupObject(IPowerupGameDelegate newDel, Collectible.Type newType, GameObject obj, bool shouldRecolorPowerup, float limitPowerupTime = -1) {
        if (powerupObject != null) {
            clearPowerupObject();
        }
        powerupDelegate = newDel;
        powerupType = newType;
        powerupObject = obj;
        powerupObject.transform.SetParent(mTransform, false);
        powerupObject.transform.localPosition = Vector3.zero;
        powerupObject.transform.localScale = Vector3.one;

        powerupTimeRemain = limitPowerupTime;
        recolorPowerup = shouldRecolorPowerup;
        if (recolorPowerup) {
            Color newColor = Colors.alpha(sprite.color,1);
            var sprs = obj.GetComponentsInChildren<SpriteRenderer>();
            if (sprs != null && sprs.Length > 0) {
                powerupSprite = sprs[0];
                for (int i = 0; i < sprs.Length; ++i) {
                    if (sprs[i] != null ) {
                        sprs[i].color = newColor;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Unparents and deactivates the tracked object without notifying the powerup delegate.
    /// </summary>
    public void clearPowerupObject() {
        if (powerupObject != null) {
            powerupObject.transform.SetParent(null);
            powerupObject.Deactivate();
            powerupObject = null;
            powerupSprite = null;
        }
    }

    /// <summary>
    /// Zeroes the timer and reapplies the color so the invincibility-mode alpha rule is checked
    /// again.
    /// </summary>
    public void stopInvincible() {
        invincibleTimer = 0;
        setColor(colorType);
    }

    /// <summary>
    /// Screenshot mode and the global invincibility setting make the ball invincible regardless of
    /// the timer.
    /// </summary>
    public bool isInvincible() {
        if (SettingsModel.Instance.screenshotMode ||
            SettingsModel.Instance.invincLevel == SettingsModel.InvincibleLevel.On) {
            return true;
        }
        return invincibleTimer > 0;
    }

    /// <summary>
    /// Update calls this only while isInvincible is true. It counts down with the player channel's
    /// frame delta and calls stopInvincible once the timer reaches zero.
    /// </summary>
    void updateInvincible() {
        invincibleTimer -= TimeModel.Instance.deltaTime(TimeModel.Channel.Player);
        if (invincibleTimer <= 0) {
            stopInvincible();
        }
    }

    public bool isBoostActive() {
        return boostActive;
    }

    public void addBoost() {
        boostActive = true;
    }

    public void clearBoost() {
        boostActive = false;
    }

    /// <summary>
    /// Handles a tap. Taps are ignored while moving to a point. Otherwise simulation starts on
    /// first use, tapState is entered, and that state's impulse is applied. It returns false for
    /// states with no tap response here (Resting, Sliding, MovingToPoint, Rolling), but the state
    /// change has already happened.
    /// </summary>
    public bool addForce() {
        if (state == BallState.MovingToPoint) {
            return false;
        }
        if (!isActive) {
            isActive = true;
            mRB.simulated = true;
        }

        if (!setState(tapState)) {
            return false;
        }
        switch (state) {
            case BallState.Ballistic:
                addForceBallistic();
                return true;
            case BallState.BallisticCustomGrav:
                addForceCustomGrav();
                return true;
            case BallState.Floating:
                // A plain tap in Floating sets the side speed to zero.
                addForceSided(0);
                return true;
            case BallState.Bouncing:
                addForceBallistic();
                return true;
        }
        return false;
    }

    /// <summary>
    /// Like addForce, but always applies a sided floating tap, pushing right or left by
    /// sideVelBoost, whatever tapState entered.
    /// </summary>
    public bool addForceFloating(bool sideRight) {
        if (state == BallState.MovingToPoint) {
            return false;
        }
        if (!isActive) {
            isActive = true;
            mRB.simulated = true;
        }

        if (!setState(tapState)) {
            return false;
        }
        addForceSided(sideRight ? 1 : -1);

        return true;
    }

    /// <summary>
    /// Replaces the whole velocity with straight up at tap speed, discarding horizontal motion and
    /// fall speed. Example: tapForce 10 gives (0, 10). A pending boost is used up here.
    /// </summary>
    void addForceBallistic() {
        float force = tapForce;
        if (boostActive) {
            boostActive = false;
            force = tapForceBoosted;
        }

        mRB.velocity = Vector2.up * force;
    }

    /// <summary>
    /// Cancels motion along gravity, keeps sideways motion and adds tap speed against gravity.
    /// Example: gravity (0,-1), velocity (3,-5), tapForce 10: dot is 5, the perpendicular part is
    /// (3,0), and the result is (3,10).
    /// </summary>
    void addForceCustomGrav() {
        // Get the current velocity in the direction of gravity
        float dot = Vector3.Dot(customGravityDir, mRB.velocity);

        // Get the current velocity perpendicular to gravity
        Vector2 perpVel = mRB.velocity - customGravityDir * dot;

        // Override velocity, ignoring the previous velocity in the direction of gravity
        mRB.velocity = perpVel;

        // this. is needed because the local tapForce declared below hides the field name
        // throughout this method.
        float mag = this.tapForce;
        if (boostActive) {
            boostActive = false;
            mag = tapForceBoosted;
        }

        // Add impulse to ball in the negative direction of gravity
        var tapForce = -mag * customGravityDir;
        mRB.velocity = mRB.velocity + tapForce;
    }

    /// <summary>
    /// Sets the floating base velocity to tap speed against gravity and the side speed to
    /// sideVelBoost times -1, 0 or 1. Example: sideVelBoost 5 pushing right gives sideVel 5.
    /// updateFloatingState then decays the side speed and pulls baseVel back along gravity.
    /// </summary>
    void addForceSided(float sideScale) {
        sideVel = sideVelBoost * sideScale;
        float mag = tapForce;
        if (boostActive) {
            boostActive = false;
            mag = tapForceBoosted;
        }
        baseVel = -mag * customGravityDir;
    }

    /// <summary>
    /// Tops up the upward speed to at least tapForceSmall without slowing a faster climb. Example:
    /// tapForceSmall 5 with an upward component of 2 adds 3 along up; a component of 7 adds
    /// nothing.
    /// </summary>
    public void addInlineBoost() {
        if (state != BallState.BallisticCustomGrav) {
            return;
        }
        var upDir = -customGravityDir;
        var dot = Vector2.Dot(upDir, mRB.velocity);

        if (dot < tapForceSmall) {
            mRB.velocity += (tapForceSmall - dot) * upDir;
        }
    }

    public bool dragStart(Vector2 inputPos) {
        return dragUpdate(inputPos);
    }

    public void dragEnd(Vector2 inputPos) {
        dragUpdate(inputPos);
    }

    /// <summary>
    /// While bouncing, sets horizontal velocity so the ball would reach the pointer's x in one
    /// fixed step. Example: 0.5 units away with a 0.02 s step gives 25 units/s. Other states ignore
    /// drags but still report true.
    /// </summary>
    public bool dragUpdate(Vector2 inputPos) {
        if (state != BallState.Bouncing) {
            // only support movement while bouncing
            return true;
        }

        lastPosition = mRB.position;
        var target = ColorSwitchCamera.instance.worldPos(inputPos);
        float horizDiff = target.x - lastPosition.x;
        float delta = TimeModel.Instance.fixedDeltaTime(TimeModel.Channel.Player);
        // Skips the division when the player channel's fixed step is zero, as it is while that
        // channel is stopped.
        if (delta > Mathf.Epsilon) {
            var vel = mRB.velocity;
            vel.x = horizDiff / TimeModel.Instance.fixedDeltaTime(TimeModel.Channel.Player);
            mRB.velocity = vel;
        }
        return true;
    }

    /// <summary>
    /// Hard relocation. It stops coroutines, forces Resting, and releases any stuck obstacle while
    /// leaving the body unsimulated. It also clears trails, the slide noise time and the speed
    /// step. lastPosition moves with the ball, so the next casts do not sweep across the jump.
    /// </summary>
    public void teleport(Vector3 pos) {
        StopAllCoroutines();
        setState(BallState.Resting, true);
        if (isStuckToObstacle) {
            isStuckToObstacle = false;
            mTransform.SetParent(null, true);
            mRB.bodyType = RigidbodyType2D.Dynamic;
            mRB.simulated = false;
        }
        mTransform.position = pos;
        lastPosition = new Vector2(pos.x, pos.y);
        velocityOnSleep = Vector2.zero;
        disableTrail();
        resetSlideNoise();
        setSlideSpeedStep(0);
    }

    public bool canEnterTeleporter() {
        return blockTeleportFrames <= 0;
    }

    // Reset last position so that it does not look like we traveled a long
    //   distance on the next physics step, so we don't "go through" any obstacles
    public void teleportAndContinue(Vector3 pos, Vector3? withVel = null) {
        // Blocks teleporter entry for blockTeleportFrameMax simulated steps. With withVel, the
        // current speed is kept but pointed along withVel; a zero withVel normalizes to zero and
        // stops the ball.
        blockTeleportFrames = blockTeleportFrameMax;
        mTransform.position = pos;
        lastPosition = new Vector2(pos.x, pos.y);
        if (withVel != null) {
            Vector2 vel = new Vector2(withVel.Value.x, withVel.Value.y);
            var mag = mRB.velocity.magnitude;
            mRB.velocity = vel.normalized * mag;
        }
        disableTrail();
    }

    /// <summary>
    /// A one-argument call resolves to this overload rather than the one with an optional withVel,
    /// so the one-argument form always adds direction noise.
    /// </summary>
    public void teleportAndContinue(Vector3 pos) {
        blockTeleportFrames = blockTeleportFrameMax;
        mTransform.position = pos;
        lastPosition = new Vector2(pos.x, pos.y);
        addTeleportNoiseToVel();
        disableTrail();
    }

    /// <summary>
    /// Heading theta is measured in degrees clockwise from +y (acos of y, signed by x), and (sin,
    /// cos) rebuilds the direction. Example: velocity (1,0) gives theta 90; the sides branch adds
    /// an offset of 10, giving (0.985, -0.174) at the same speed.
    /// </summary>
    void addTeleportNoiseToVel() {
        Vector2 vel = mRB.velocity.normalized;
        float theta = Mathf.Acos(vel.y) * Constants.Rad2Deg;
        if (vel.x < 0) {
            theta = -theta;
        }

        // The offset is drawn in degrees, and every branch below converts theta to radians before
        // the direction is rebuilt.
        float angleOffset = RandomModel.Range(0, teleportNoiseAngle);
        // Offset angle so that the movement flips from bounce to wall, 
        //   giving the illusion that we teleported instead of hit a wall.
        if (Mathf.Abs(vel.x) < Mathf.Abs(vel.y)) {
            // Bounce off top or bottom
            if (vel.x < 0) {
                theta = Constants.Deg2Rad * (theta - angleOffset);
            } else {
                theta = Constants.Deg2Rad * (theta + angleOffset);
            }
        } else {
            // Bounce off sides
            if (vel.y < 0) {
                theta = Constants.Deg2Rad * (theta - angleOffset);
            } else {
                theta = Constants.Deg2Rad * (theta + angleOffset);
            }
        }

        Vector2 newVel = new Vector2(Mathf.Sin(theta), Mathf.Cos(theta));
        mRB.velocity = newVel * mRB.velocity.magnitude;
    }

    /// <summary>
    /// Recolors first so the trail starts in the ball color. It uses the particle system when asked
    /// and one exists, and otherwise enables the line trail.
    /// </summary>
    public void enableModeTrail(bool preferParticles) {
        updateTrailColor();
        if (preferParticles && modePS != null) {
            if (!modePS.isPlaying) {
                modePS.gameObject.Activate();
                modePS.Play();
            }
        } else if (modeTrail != null) {
            modeTrail.enabled = true;
        }
    }

    /// <summary>
    /// Empties every trail and hides the mode particles. The line trail is cleared but stays
    /// enabled.
    /// </summary>
    public void disableTrail() {
        if (modeTrail != null) {
            modeTrail.Clear();
        }
        if (modePS != null) {
            modePS.Clear();
            if (modePS.gameObject.activeSelf) { modePS.gameObject.Deactivate(); }
        }
        if (trailParticles != null) {
            foreach (var ps in trailParticles) {
                ps.Clear();
            }
        }
        if (trailTrails != null) {
            foreach (var tt in trailTrails) {
                tt.Clear();
            }
        }
    }

    /// <summary>
    /// Starts a delayed, accelerating move to pos. A call made mid-move retargets the move but
    /// keeps the end state chosen by the first call. stateTime is not reset, so the new delay
    /// counts from the first call. The delegate and the trail option apply either way.
    /// </summary>
    public void moveTo(IBallMoveDelegate del, Vector3 pos, float delay, 
                       BallState endState = BallState.Ballistic, bool enableTrail = false) {
        BallState tempState = moveEndState;
        if (state != BallState.MovingToPoint) {
            tempState = endState;
        }
        if (setState(BallState.MovingToPoint)) {
            if (!isActive) {
                isActive = true;
                mRB.simulated = true;
            }
            moveToFoundSafe = false;
            moveToPos = pos;
            moveToDir = (pos - mTransform.position).normalized;
            moveToDelay = delay;
            moveEndState = tempState;
        }
        moveToDelegate = del;
        if (enableTrail) {
            enableModeTrail(true);
        }
    }

    /// <summary>
    /// Waits until stateTime passes the delay, then moves with MovePosition at moveToSpeed scaled
    /// by the eased progress. Example: moveToSpeed 10, progress 0.5 and dt 0.02 move the ball 0.1
    /// units this step.
    /// </summary>
    void updateMoveTo() {
        float dt = TimeModel.Instance.fixedDeltaTime(TimeModel.Channel.Player);
        stateTime += dt;
        if (stateTime < moveToDelay) {
            return;
        }
        // Gravity scale is zero in this state. Zeroing velocity leaves MovePosition as the only
        // motion.
        mRB.velocity = Vector2.zero;
        float pct = Mathf.Clamp01(Anim.getPct(stateTime, moveToAccelerationTime, moveToMode));
        float scaleSped = moveToSpeed * pct;
        var moveDist = scaleSped * dt;

        var rbpos = mRB.position;
        var currPos = new Vector3(rbpos.x, rbpos.y, mTransform.position.z);

        // Either move to target speed, or move the precise distance toward the target (in case
        // we'd go past it on this physics step)
        var diff = (moveToPos - currPos);
        float magDiff = diff.magnitude;
        if (magDiff > moveDist) {
            currPos += diff.normalized * moveDist;
            mRB.MovePosition(new Vector2(currPos.x, currPos.y));

            // Safety if changing zones or waiting for location to be safe to avoid overlapping anything
            if (!moveToFoundSafe && magDiff < moveToSafeDist) {
                // The delegate may shift moveToPos. A shifted target behind the original travel
                // direction (dot of 0 or less) means the ball is already past it, so the move ends
                // here.
                moveToFoundSafe = moveToDelegate.updateSafeDistance(this, ref moveToPos);
                if (moveToFoundSafe) {
                    var newDiff = moveToPos - currPos;
                    var dot = Vector3.Dot(newDiff, moveToDir);

                    if (dot <= 0) {
                        finishMoveTo();
                    }
                }
            }
        } else {
            // A negative dotEnd means the ball is already beyond the target along the original
            // direction, so the move finishes without snapping back.
            float dotEnd = Vector3.Dot(moveToDir, diff);
            if (dotEnd >= 0) {
                mRB.MovePosition(new Vector2(moveToPos.x, moveToPos.y));
            }
            finishMoveTo();
        }
    }

    /// <summary>
    /// Enters the saved end state before notifying, so the delegate already sees the ball in that
    /// state.
    /// </summary>
    void finishMoveTo() {
        setState(moveEndState);
        if (moveToDelegate != null) {
            moveToDelegate.moveComplete(this);
        }
    }

    /// <summary>
    /// Chooses the gravity scale each step: gravityDown while falling, and gravityUp while rising
    /// or at zero vertical speed. Screenshot mode makes falls nearly weightless at 1% of
    /// gravityDown.
    /// </summary>
    void updateBallisticState() {
        if (mRB.velocity.y < 0) {
            if (SettingsModel.Instance.screenshotMode) {
                mRB.gravityScale = gravityDown * 0.01f;
            } else {
                mRB.gravityScale = gravityDown;
            }
        } else {
            mRB.gravityScale = gravityUp;
        }
    }

    /// <summary>
    /// Replaces jump and gravity tuning outright. These values are not scaled again for low
    /// gravity.
    /// </summary>
    public void setCustomJumpParams(float newJumpUp, float newJumpSide, float newJumpSideDecay, float newJumpSideFriction, float newGravUp, float newGravDown) {
        gravityUp = newGravUp;
        gravityDown = newGravDown;

        tapForce = newJumpUp;
        sideVelBoost = newJumpSide;
        sideVelDecayTime = newJumpSideDecay;
        sideFriction = newJumpSideFriction;
    }

    /// <summary>
    /// Enters BallisticCustomGrav and swaps gravity. With redirectVel, the speed along the old
    /// gravity carries over along the new direction and any perpendicular part is dropped. Example:
    /// old gravity down, velocity (4,-6), new direction right: dot 6 gives (6,0).
    /// </summary>
    public void setCustomGravity(Vector3 gravDir, float newGravScale, Vector2 newSlideDir, float newSlideSpeed, bool redirectVel = true) {
        if (!setState(BallState.BallisticCustomGrav)) {
            return;
        }
        float dot = Vector2.Dot(mRB.velocity, customGravityDir);
        customGravityDir = gravDir;
        customGravityScale = newGravScale;
        slideDir = newSlideDir;
        slideSpeed = newSlideSpeed;
        mRB.gravityScale = 0;
        if (redirectVel) {
            mRB.velocity = customGravityDir * dot;
        } else {
            mRB.velocity = Vector2.zero;
        }
    }

    public void clearFloatingCurrent() {
        slideSpeed = 0;
    }

    /// <summary>
    /// Enters Floating with a new current and keeps the previous gravity direction and scale.
    /// </summary>
    public void setFloatingCurrent(Vector2 newSlideDir, float newSlideSpeed) {
        if (!setState(BallState.Floating)) {
            return;
        }
        slideDir = newSlideDir;
        slideSpeed = newSlideSpeed;
    }

    /// <summary>
    /// Enters Floating like the overload above, and also replaces the gravity direction and scale.
    /// </summary>
    public void setFloatingCurrent(Vector3 gravDir, float newGravScale, Vector2 newSlideDir, float newSlideSpeed) {
        if (!setState(BallState.Floating)) {
            return;
        }
        customGravityDir = gravDir;
        customGravityScale = newGravScale;
        slideDir = newSlideDir;
        slideSpeed = newSlideSpeed;
    }

    /// <summary>
    /// Ray normalizes dir, which the projection in updateRayAlignment relies on. Leaving
    /// BallisticCustomGrav clears the alignment.
    /// </summary>
    public void setRayAlign(Vector3 pos, Vector3 dir) {
        alignToRay = true;
        rayToAlign = new Ray(pos, dir);
    }

    /// <summary>
    /// Projects the ball onto the ray to get the perpendicular offset. Example: ray up through the
    /// origin, ball at (0.5,2), rayAlignSpeedMax 0.1, dt 0.02: the offset is (-0.5,0), larger than
    /// 0.002, so the ball steps 0.002 left to x 0.498.
    /// </summary>
    void updateRayAlignment() {
        var mbpos = mRB.position;
        var mbPos3 = new Vector3(mbpos.x, mbpos.y, 0);
        var diff = rayToAlign.origin - mbPos3;
        var dot = Vector3.Dot(diff, rayToAlign.direction);
        var closestPoint = diff - (rayToAlign.direction * dot);
        var mag = closestPoint.magnitude;
        var minAlign = rayAlignMoveMin * TimeModel.Instance.fixedDeltaTime(TimeModel.Channel.Player);
        if (mag  < minAlign) {
            alignToRay = false;
        } else {
            var minSpeedAlign = rayAlignSpeedMax * TimeModel.Instance.fixedDeltaTime(TimeModel.Channel.Player);
            if (mag < minSpeedAlign) {
                mRB.position = mRB.position + new Vector2(closestPoint.x, closestPoint.y);
                alignToRay = false;
            } else {
                var moveDir = new Vector2(closestPoint.x, closestPoint.y);
                moveDir.Normalize();
                mRB.position = mRB.position + (moveDir * minSpeedAlign);
            }
        }
    }

    // Sideways exponential decay
    Vector2 updateSideVel() {
        // Friction first pulls sideVel toward zero without crossing it, then SmoothDamp eases it
        // further. Example: sideVel 5, sideFriction 1, dt 0.02 gives 4.98 before smoothing.
        float dt = TimeModel.Instance.deltaTime(TimeModel.Channel.Player);
        if (sideVel > 0) {
            sideVel -= sideFriction * dt;
            if (sideVel < 0) {
                sideVel = 0;
            }
        } else {
            sideVel += sideFriction * dt;
            if (sideVel > 0) {
                sideVel = 0;
            }
        }

        sideVel = Mathf.SmoothDamp(sideVel, 0, ref sideVelDecayVel, sideVelDecayTime, float.MaxValue, dt);

        return sideVel * Vector2.right;
    }

    /// <summary>
    /// Adds the side and current velocities, then caps the result's x; y is untouched. Example:
    /// side 5, current 3, cap 2 gives a limit of max(7,3)=7, so the sum 8 is clamped to 7. Side -5
    /// with current 3 sums to -2, which is within the limit.
    /// </summary>
    Vector2 combineSideVelAndSlideVel(Vector2 sideVel, Vector2 slideVel) {
        var newSideVel = sideVel + slideVel;
        float maxSideVel = Mathf.Max(Mathf.Abs(sideVel.x) + sideVelWithCurrentCap, Mathf.Abs(slideVel.x));
        if (Mathf.Abs(newSideVel.x) > maxSideVel) {
            if (newSideVel.x > 0) {
                newSideVel.x = maxSideVel;
            } else {
                newSideVel.x = -maxSideVel;
            }
        }
        return newSideVel;
    }

    /// <summary>
    /// In Floating, rebuilds the velocity from the same parts updateFloatingState uses, without
    /// advancing sideVel's decay. Every other state returns the body velocity.
    /// </summary>
    public Vector2 getVelocity() {
        if (state == BallState.Floating) {
            var newBaseVel = baseVel;
            newBaseVel += combineSideVelAndSlideVel(sideVel * Vector2.right, slideDir * slideSpeed);
            return newBaseVel;
        }
        return mRB.velocity;
    }

    /// <summary>
    /// Floating velocity from taps and custom gravity only. Side speed and the current are added on
    /// top each step and are never stored here.
    /// </summary>
    Vector2 baseVel;

    /// <summary>
    /// Adds custom gravity to baseVel, using gravityDown once baseVel points along gravity and
    /// gravityUp otherwise. The body velocity is then set to baseVel plus the capped side speed and
    /// current. Example: base 9.8, scale 1, gravityDown 3.2 and dt 0.02 add about 0.627 along
    /// gravity.
    /// </summary>
    void updateFloatingState() {
        float dt = TimeModel.Instance.fixedDeltaTime(TimeModel.Channel.Player);
        float dot = Vector2.Dot(customGravityDir, baseVel);
        float mult = dot > 0 ? gravityDown : gravityUp;
        float gravStat = customGravityBase * customGravityScale * mult;
        baseVel += customGravityDir * gravStat * dt;
        var newVel = baseVel;
        var initSideVel = updateSideVel();
        var initSlideVel = slideDir * slideSpeed;
        newVel += combineSideVelAndSlideVel(initSideVel, initSlideVel);
        mRB.velocity = newVel;
    }

    /// <summary>
    /// Enters Bouncing from rest and taps at once. addForce enters tapState first, so Bouncing
    /// persists only when tapState is Bouncing.
    /// </summary>
    public void startBouncing() {
        setState(BallState.Bouncing);
        mRB.velocity = Vector2.zero;
        addForce();
    }

    /// <summary>
    /// Sets up or down gravity. While falling, it casts the path moved since the last step. Hitting
    /// a level item collider, or a matching or colorless ColorObstacle when enabled, triggers a
    /// tap; several hits in one step tap several times.
    /// </summary>
    void updateStateBouncing() {
        var newVel = mRB.velocity;
        // Horizontal velocity lasts only one physics step: once the x position has changed since
        // the last step, x velocity is zeroed.
        if (!Mathf.Approximately(lastPosition.x, mRB.position.x)) {
            newVel.x = 0;
            mRB.velocity = newVel;
        }

        if (newVel.y >= 0) {
            mRB.gravityScale = gravityUp;
        } else {
            mRB.gravityScale = gravityDown;
            var moveDist = mRB.position - lastPosition;
            float dist = moveDist.magnitude;
            Vector2 moveDir;
            if (dist < Mathf.Epsilon) {
                // This shouldn't happen, but if it does, just assume we're falling straight down
                moveDir = Vector2.down;
            } else {
                moveDir = moveDist / dist;
            }
            float ballRadius = mCol.radius * mTransform.localScale.x;
            var mask = LayerModel.MaskIn(LayerModel.Presets.Obstacles);
            var numHits = Physics2D.CircleCastNonAlloc(lastPosition, ballRadius, moveDir, rayCastResults1, dist, mask);
            if (numHits > 0) {
                for (int i = 0; i < numHits; ++i) {
                    RaycastHit2D hit = rayCastResults1[i];
                    Collider2D col = hit.collider;
                    LevelItemCollider li = col.GetComponent<LevelItemCollider>();
                    if (li != null) {
                        addForce();
                    } else if (bounceOnColorObstacles) {
                        ColorObstacle ob = col.GetComponent<ColorObstacle>();
                        if (ob != null) {
                            if (ob.colorType == ColorModel.Preset.None || ob.colorType == colorType) {
                                addForce();
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Aligns to the ray if set, decays side speed and adds custom gravity with the falling or
    /// rising multiplier. When a current is set, the velocity component along slideDir is then
    /// snapped to slideSpeed.
    /// </summary>
    void updateBallisticCustomGravState() {
        if (alignToRay) {
            updateRayAlignment();
        }
        if (!Mathf.Approximately(sideVel, 0)) {
            updateSideVel();
        }
        // Positive when moving along gravity, which counts as falling in the custom frame.
        float vel = Vector2.Dot(mRB.velocity, customGravityDir);
        float mult = 1;
        if (vel > 0) {
            if (SettingsModel.Instance.screenshotMode) {
                mult = gravityDown * 0.01f;
            } else {
                mult = gravityDown;
            }
        } else {
            mult = gravityUp;
        }
        float gravity = customGravityBase * customGravityScale * mult;
        mRB.velocity +=  customGravityDir * gravity * TimeModel.Instance.fixedDeltaTime(TimeModel.Channel.Player);

        // Snap to slide speed
        if (Mathf.Abs(slideSpeed) > Mathf.Epsilon) {
            // Example: slideDir (1,0), velocity (3,-2), slideSpeed 5: 3 is removed, then 5 is
            // added, giving (5,-2). Differences within 0.01 are left alone.
            var horizontalScale = Vector2.Dot(mRB.velocity, slideDir);
            var delta = horizontalScale - slideSpeed;
            if (Mathf.Abs(delta) > 0.01f) {
                // Get rid of velocity along the slide direction
                mRB.velocity -= horizontalScale * slideDir;

                // Set horizontal velocity
                mRB.velocity = mRB.velocity + (slideSpeed * slideDir);
            }
        }
    }

    /// <summary>
    /// Sets a flat speed that lasts maxTime. The decay endpoints are not touched because mode None
    /// skips the lerp.
    /// </summary>
    public void setSlideSpeedDown(float speed, float maxTime) {
        speedResetTime = maxTime;
        slideSpeed = speed;
        speedDecayMode = Anim.Modes.None;
    }

    /// <summary>
    /// Starts at speedHigh and eases toward speedBase as the countdown runs; updateSlideVel then
    /// drops to step 0's speed. Lerp(end, start, pct) means a pct of 1 gives speedHigh and 0 gives
    /// speedBase.
    /// </summary>
    public void setSlideSpeedUp(float speedBase, float speedHigh, float maxTime, Anim.Modes decayMode, bool trailOn = false) {
        speedResetTimeMax = maxTime;
        speedResetTime = maxTime;
        slideSpeed = speedHigh;
        slideSpeedDecayStart = speedHigh;
        slideSpeedDecayEnd = speedBase;
        speedDecayMode = decayMode;
        if (trailOn) {
            enableModeTrail(true);
        } else {
            disableTrail();
        }
    }

    /// <summary>
    /// With a speed delegate, the step is clamped and its speed applied. A positive step arms the
    /// reset countdown with maxTime; the default of -1 arms none, and step 0 leaves the countdown
    /// as it is. Without a delegate, only the step number is stored.
    /// </summary>
    public void setSlideSpeedStep(int newStep, float maxTime = -1, bool trailOn = false) {
        speedDecayMode = Anim.Modes.None;
        if (ballSpeedDelegate != null) {
            if (newStep > 0) {
                speedResetTime = maxTime;
            }
            slideSpeedStep = ballSpeedDelegate.limitSpeedSteps(newStep);
            setSlideSpeed(ballSpeedDelegate.getSpeedForStep(slideSpeedStep));
        } else {
            slideSpeedStep = newStep;
        }
        if (trailOn) {
            enableModeTrail(true);
        }
    }

    public void setSlideSpeed(float newSpeed) {
        slideSpeed = newSpeed;
    }

    /// <summary>
    /// Enters Sliding and launches along dir at slideSpeed. A non-unit dir matters only until the
    /// next step, when updateSlideMovement rescales the speed.
    /// </summary>
    public void slideTo(Vector3 dir) {
        if (!setState(BallState.Sliding)) {
            return;
        }
        slideDir = dir;
        mRB.velocity = dir * slideSpeed;
    }

    /// <summary>
    /// Each step, the speed is rescaled to slideSpeed, restarting along slideDir if the ball has
    /// stopped. Example: speed 6 with slideSpeed 8 scales velocity by 8/6. The direction is then
    /// kept out of the dead zones.
    /// </summary>
    void updateSlideMovement() {
        // Adjust speed to be consistent
        var mag = mRB.velocity.magnitude;
        if (Mathf.Abs(mag - slideSpeed) > Mathf.Epsilon) {
            if (mag <= Mathf.Epsilon) {
                mRB.velocity = slideDir * slideSpeed;
            } else {
                mRB.velocity *= slideSpeed / mag;
            }
        }

        constrainVelAxes();
    }

    // Encourages the bounce angle to avoid shallow bounces
    void constrainVelAxes() {
        // Travel within deadZoneX degrees of horizontal is replaced by a direction exactly
        // deadZoneX off horizontal, keeping its signs. Example: deadZoneX 10 gives sin 0.174, so
        // (0.99, 0.1) becomes (0.985, 0.174) times slideSpeed.
        Vector2 dir = mRB.velocity.normalized;
        float critX = Mathf.Sin(Constants.Deg2Rad * deadZoneX);
        if (Mathf.Abs(dir.y) < critX) {
            Vector2 y = new Vector2(Mathf.Cos(Constants.Deg2Rad * deadZoneX), critX);
            if (dir.x < 0) {
                y.x = -y.x;
            }

            if (dir.y < 0) {
                y.y = -y.y;
            }

            mRB.velocity = y * slideSpeed;
        } else {
            // Near-vertical travel is tilted to exactly deadZoneY off vertical. Its sideways sign
            // points away from the closest obstacle or boundary within twice the collider radius,
            // or follows the current x sign when nothing is near.
            float critY = Mathf.Sin(Constants.Deg2Rad * deadZoneY);
            if (Mathf.Abs(dir.x) < critY) {
                Vector2 x = new Vector2(critY, Mathf.Cos(Constants.Deg2Rad * deadZoneY));

                int mask = LayerModel.MaskIn(LayerModel.Presets.Boundary) | LayerModel.MaskIn(LayerModel.Presets.Obstacles);
                int numRes = Physics2D.OverlapCircleNonAlloc(mRB.position, mCol.radius * 2, hitCastResults, mask);
                if (numRes > 0) {
                    // Just look at the closest thing
                    int minID = 0;
                    if (numRes > 1) {
                        float minDist = float.MaxValue;
                        for (int i = 0; i < numRes; ++i) {
                            // Gap between the two colliders, used to pick the closest of up to
                            // eight overlaps.
                            ColliderDistance2D d = hitCastResults[i].Distance(mCol);
                            if (minDist > d.distance) {
                                minDist = d.distance;
                                minID = i;
                            }
                        }
                    }
                    Vector3 hitCenter = hitCastResults[minID].bounds.center;
                    
                    // x.x starts positive, so the direction turns left only when the closest
                    // collider's center lies to the right.
                    if (hitCenter.x > mRB.position.x && x.x > 0) {
                        x.x = -x.x;
                    } else if (hitCenter.x < mRB.position.x && x.x < 0) {
                        x.x = -x.x;
                    }
                } else if (dir.x < 0) {
                    x.x = -x.x;
                }

                if (dir.y < 0) {
                    x.y = -x.y;
                }

                mRB.velocity = x * slideSpeed;
            }
        }
    }

    public void resetSlideNoise() {
        slideNoiseTime = 0;
    }

    /// <summary>
    /// Advances the noise and speed timers, then casts the path moved since the last step and
    /// bounces off what it crossed. Forced-bounce obstacles set the direction and block further
    /// reflection. Level item colliders and ColorObstacles of another color reflect at most once
    /// per step, since checkObstacles turns false after the first reflection.
    /// </summary>
    void updateSlideVel() {
        slideNoiseTime += TimeModel.Instance.fixedDeltaTime(TimeModel.Channel.Player);
        bool addNoise = slideNoiseTime >= slideNoiseAfter;
        if (speedResetTime > 0) {
            speedResetTime -= TimeModel.Instance.fixedDeltaTime(TimeModel.Channel.Player);
            if (speedDecayMode != Anim.Modes.None) {
                float pct = Anim.getPct(speedResetTime, speedResetTimeMax, speedDecayMode);
                slideSpeed = Mathf.Lerp(slideSpeedDecayEnd, slideSpeedDecayStart, pct);
            }
            // When the countdown ends, the trail is cleared and the speed returns to step 0's
            // value from the delegate.
            if (speedResetTime <= 0) {
                disableTrail();
                slideSpeedStep = 0;
                setSlideSpeed(ballSpeedDelegate.getSpeedForStep(0));
            }
        }

        bool checkObstacles = true;
        bool checkDeadZone = true;

        // Direction comes from the actual displacement this step, falling back to velocity when
        // the ball has not moved.
        Vector2 pos = mRB.position - lastPosition;
        float mag = pos.magnitude;
        Vector2 dir = mRB.velocity.normalized;
        if (mag < Mathf.Epsilon) {
            dir = mRB.velocity.normalized;
        } else {
            dir = pos / mag;
        }
        float vel = mRB.velocity.magnitude;

        float ballRadius = mCol.radius * mTransform.localScale.x;
        var mask = LayerModel.MaskIn(LayerModel.Presets.Obstacles) | LayerModel.MaskIn(LayerModel.Presets.Boundary);

        RaycastHit2D[] res, last;
        // Two hit buffers alternate by step parity so the previous step's hits stay readable in
        // "last" while this step fills "res"; resHitsLast counts only the entries in "last" that
        // are valid.
        if ((slideSteps++ & 1) == 0) {
            res = rayCastResults2;
            last = rayCastResults1;
        } else {
            res = rayCastResults1;
            last = rayCastResults2;
        }
        // Cast from lastPosition over the distance moved, so the hits are what the ball swept
        // through since the last step.
        int numHits = Physics2D.CircleCastNonAlloc(lastPosition, ballRadius, dir, res, mag, mask);
        if (numHits > 0) {
            for (int i = 0; i < numHits; ++i) {
                // Check against last results, if we have them
                // If we're being pushed exactly down into the spot as matching last position, then
                // the ball will go wild. We're preventing this by ignoring a hit if it is a contact
                // from the previous frame
                bool shouldReflect = true;
                for (int j = 0; j < resHitsLast; ++j) {
                    if (res[i].collider == last[j].collider) {
                        shouldReflect = false;
                        break;
                    }
                }

                RaycastHit2D hit = res[i];
                Collider2D col = hit.collider;

                if (checkDeadZone || checkObstacles) {
                    ObstacleForcedBounce fb = col.GetComponent<ObstacleForcedBounce>();
                    if (fb != null) {
                        checkObstacles = false;
                        checkDeadZone = false;
                        // Keeps the current speed but takes the direction from the obstacle, after
                        // dead-zone correction.
                        mRB.velocity = vel * getSafeBounceDir(mRB.velocity, fb.getBounceDir(dir));
                    }
                }

                LevelItemCollider li = col.GetComponent<LevelItemCollider>();
                if (li != null) {
                    // shouldReflect only gates the brick's hit trigger; reflection itself depends
                    // on checkObstacles.
                    checkObstacles = bounceOffItemCollider(li, hit, col, ballRadius, checkObstacles, addNoise, shouldReflect);
                } else {
                    ColorObstacle ob = col.GetComponent<ColorObstacle>();
                    if (ob != null && ob.colorType != colorType) {
                        checkObstacles = bounceOffCollider(hit, col, ballRadius, checkObstacles, addNoise);
                    }
                }
            }
        }
        // Records how many entries of res are valid for the next step's comparison.
        resHitsLast = numHits;
    }

    /// <summary>
    /// Keeps a proposed bounce direction out of the dead zones. Near horizontal, x keeps the
    /// bounce's sign and y takes the old velocity's sign. Near vertical, x takes the old velocity's
    /// sign and y the bounce's. Any other bounce is returned unchanged.
    /// </summary>
    Vector2 getSafeBounceDir(Vector2 oldVel, Vector3 bounceDir) {
        // Prevent shallow bounce angle
        float critX = Mathf.Sin(Constants.Deg2Rad * deadZoneX);
        if (Mathf.Abs(bounceDir.y) < critX) {
            Vector2 y = new Vector2(Mathf.Cos(Constants.Deg2Rad * deadZoneX), critX);
            if (bounceDir.x < 0) {
                y.x = -y.x;
            }
            if (oldVel.y < 0) {
                y.y = -y.y;
            }
            return y;
        }

        // Prevent shallow bounce angle
        float critY = Mathf.Sin(Constants.Deg2Rad * deadZoneY);
        if (Mathf.Abs(bounceDir.x) < critY) {
            Vector2 x = new Vector2(critY, Mathf.Cos(Constants.Deg2Rad * deadZoneY));
            if (oldVel.x < 0) {
                x.x = -x.x;
            }
            if (bounceDir.y < 0) {
                x.y = -x.y;
            }
            return x;
        }
        return new Vector2(bounceDir.x, bounceDir.y);
    }

    /// <summary>
    /// A brick reflects while reflection is still allowed and the brick is a boundary or the ball
    /// is not invincible. Its hit trigger fires only for a collider that was not hit last step. Any
    /// other level item reflects unless its endlessForceSwitch matches the ball's color. Returns
    /// whether later hits this step may still reflect.
    /// </summary>
    bool bounceOffItemCollider(LevelItemCollider li, RaycastHit2D hit, Collider2D col, float ballRadius, bool reflectVel, bool applyNoise, bool newHit) {
        var obj = li.parent as LevelItemBrick;
        if (obj != null) {
            if (reflectVel) {
                if (obj.isBoundary || !isInvincible()) {
                    reflectVel = false;
                    Vector3 hitNorm = hit.normal;

                    // Snaps the normal to the box's dominant face axis by removing the minor
                    // component. Example: normal (0.9, 0.436) on an unrotated box has dotRight 0.9
                    // greater than dotUp, so it becomes (1,0).
                    if (forceSquaredSlideBounces && col is BoxCollider2D) {
                        float dotRight = Vector3.Dot(hit.normal, col.transform.right);
                        float dotUp = Vector3.Dot(hit.normal, col.transform.up);

                        if (Mathf.Abs(dotRight) > Mathf.Abs(dotUp)) {
                            hitNorm = (hitNorm - col.transform.up * dotUp).normalized;
                        } else {
                            hitNorm = (hitNorm - col.transform.right * dotRight).normalized;
                        }
                    }

                    if (applyNoise) {
                        mRB.velocity = mRB.velocity.ReflectWithNoise(hitNorm, slideNoisePct);
                    } else {
                        mRB.velocity = mRB.velocity.ReflectSafe(hitNorm);
                    }
                    moveOutOfHitIfItHelps(hit, ballRadius);
                }
            }
            if (newHit) {
                obj.ballHitTrigger(this);
            }
        } else if (reflectVel && li.parent.endlessForceSwitch != colorType) {
                reflectVel = false;
                Vector3 hitNorm = hit.normal;

                if (forceSquaredSlideBounces && col is BoxCollider2D) {
                    float dotRight = Vector3.Dot(hit.normal, col.transform.right);
                    float dotUp = Vector3.Dot(hit.normal, col.transform.up);

                    if (Mathf.Abs(dotRight) > Mathf.Abs(dotUp)) {
                        hitNorm = (hitNorm - col.transform.up * dotUp).normalized;
                    } else {
                        hitNorm = (hitNorm - col.transform.right * dotRight).normalized;
                    }
                }

            if (applyNoise) {
                mRB.velocity = mRB.velocity.ReflectWithNoise(hitNorm, slideNoisePct);
            } else {
                mRB.velocity = mRB.velocity.ReflectSafe(hitNorm);
            }
            moveOutOfHitIfItHelps(hit, ballRadius);
        }
        return reflectVel;
    }

    /// <summary>
    /// Reflects off a ColorObstacle's normal and records the hit for the gizmo. Always returns
    /// false, so nothing else reflects this step.
    /// </summary>
    bool bounceOffCollider(RaycastHit2D hit, Collider2D col, float ballRadius, bool reflectVel, bool applyNoise) {
        if (!reflectVel) {
            return false;
        }
        Vector2 oldVel = mRB.velocity;
        if (applyNoise) {
            mRB.velocity = mRB.velocity.ReflectWithNoise(hit.normal, slideNoisePct);
        } else {
            mRB.velocity = mRB.velocity.ReflectSafe(hit.normal);
        }

        moveOutOfHitIfItHelps(hit, ballRadius);
        lastHitPos = hit.point;
        lastHitNorm = hit.normal;

        return false;
    }

    /// <summary>
    /// If the reflected velocity heads away from the surface, the ball is seated one radius off the
    /// hit point only when its center lies behind the hit plane. If it still heads into the
    /// surface, the ball is always seated there. Returns true only in the first case.
    /// </summary>
    bool moveOutOfHitIfItHelps(RaycastHit2D hit, float ballRadius) {
        float dot = Vector3.Dot(hit.normal, mRB.velocity);
        if (dot > 0) {
            float hitDot = Vector3.Dot(hit.normal, hit.point);
            float currentDot = Vector3.Dot(hit.normal, mRB.position);
            if (hitDot > currentDot) {
                mRB.position = hit.point + (hit.normal * ballRadius);
                return true;
            }
        } else {
            mRB.position = hit.point + (hit.normal * ballRadius);
        }
        return false;
    }

    public void stopRolling() {
        setState(BallState.Resting);
    }

    /// <summary>
    /// Enters Rolling along dir with rollingDrag. A stuck ball is first unparented and restored to
    /// a simulated dynamic body. lastPosition is reset so the first cast does not sweep from the
    /// old spot.
    /// </summary>
    public void rollTo(Vector3 dir, float speed) {
        if (!setState(BallState.Rolling)) {
            return;
        }
        if (isStuckToObstacle) {
            mTransform.SetParent(null, true);
            lastPosition = mTransform.position;
            isStuckToObstacle = false;
            mRB.bodyType = RigidbodyType2D.Dynamic;
            mRB.simulated = true;
        }
        slideDir = dir;
        mRB.velocity = dir * speed;
        mRB.drag = rollingDrag;
    }

    /// <summary>
    /// Stops and rests once speed drops to rollingSpeedMin or below. Otherwise, if sticking is
    /// enabled, it casts the step's path, and each same-colored hit re-sticks the ball, so the last
    /// such hit in the buffer decides the final spot.
    /// </summary>
    private void updateRollingMovement() {
        var vel = mRB.velocity;
        var rbpos = mRB.position;
        
        var mag = vel.magnitude;
        if (mag <= rollingSpeedMin) {
            mRB.velocity = Vector2.zero;
            setState(BallState.Resting);
        } else if (shouldStickToObstacles) {
            Vector2 pos = rbpos - lastPosition;
            float dist = pos.magnitude;
            Vector2 dir;
            if (dist < Mathf.Epsilon) {
                // This shouldn't happen, but if it does, just use the ball's direction
                dir = mRB.velocity.normalized;
            } else {
                dir = pos / dist;
            }

            float ballRadius = mCol.radius * mTransform.localScale.x;
            var mask = LayerModel.MaskIn(LayerModel.Presets.Obstacles) | LayerModel.MaskIn(LayerModel.Presets.Boundary);
            var numHits = Physics2D.CircleCastNonAlloc(lastPosition, ballRadius, dir, rayCastResults1, dist, mask);
            if (numHits > 0) {
                for (int i = 0; i < numHits; ++i) {
                    RaycastHit2D hit = rayCastResults1[i];
                    Collider2D col = hit.collider;
                    ColorObstacle ob = col.GetComponent<ColorObstacle>();
                    if (ob != null && ob.colorType == colorType) {
                        stickToObstacle(hit, ob);
                        setState(BallState.Resting);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Makes the body kinematic and unsimulated and parents it to the obstacle, keeping its world
    /// pose. It then seats the ball one radius out from the hit point. FixedUpdate returns early
    /// while unsimulated, so the ball just rides along with the obstacle.
    /// </summary>
    void stickToObstacle(RaycastHit2D hit, ColorObstacle ob) {
        float ballRadius = mCol.radius * mTransform.localScale.x;
        mRB.velocity = Vector2.zero;
        mRB.bodyType = RigidbodyType2D.Kinematic;
        mRB.simulated = false;
        mTransform.SetParent(ob.transform, true);
        mTransform.position = hit.point + (hit.normal * ballRadius);

        stuckNormal = mTransform.InverseTransformVector(hit.normal);
        isStuckToObstacle = true;
    }

    public Vector2 getStuckNormal() {
        return mTransform.TransformVector(stuckNormal);
    }

    /// <summary>
    /// Resting needs no per-step work.
    /// </summary>
    private void updateRestState() {
    }

    public void setResting() {
        setState(BallState.Resting);
    }

    /// <summary>
    /// Saves velocity only while simulating, so a second pause keeps the first saved value. With
    /// deactivate, the next tap turns simulation on again.
    /// </summary>
    public void pause(bool deactivate = false) {
        if (mRB.simulated) {
            velocityOnSleep = mRB.velocity;
        }
        mRB.Sleep();
        mRB.simulated = false;
        if (deactivate) {
            isActive = false;
        }
    }

    /// <summary>
    /// Restores the saved velocity only when coming from an unsimulated body.
    /// </summary>
    public void unpause() {
        if (!mRB.simulated) {
            mRB.velocity = velocityOnSleep;
        }
        mRB.WakeUp();
        mRB.simulated = true;
    }

    public void startSimulation() {
        mRB.WakeUp();
        isActive = true;
        mRB.simulated = true;
        velocityOnSleep = Vector2.zero;
    }

    /// <summary>
    /// Update calls this while time remains. The step that takes the time below zero reports the
    /// timeout to the delegate and detaches the object.
    /// </summary>
    void updatePowerup() {
        powerupTimeRemain -= TimeModel.Instance.deltaTime(TimeModel.Channel.Player);
        if (powerupTimeRemain < 0) {
            powerupDelegate.powerupTimedOut(this, powerupType, powerupObject);
            clearPowerupObject();
        }
    }

    /// <summary>
    /// Timers use the player channel's frame delta, separate from the physics work in FixedUpdate.
    /// </summary>
    void Update() {
        if (isInvincible()) {
            updateInvincible();
        }
        if (powerupTimeRemain > 0) {
            updatePowerup();
        }
    }

    /// <summary>
    /// Sets angular velocity from spinCycle every step unless blocked. A clockwise spin uses the
    /// negative rate.
    /// </summary>
    void updateSpin() {
        if (blockSpin) {
            return;
        }
        if (Mathf.Abs(spinCycle) < Mathf.Epsilon) {
            mRB.angularVelocity = 0;
        } else if (spinCCW) {
            // A cycle of 1.333 s gives about 270 degrees per second; counter-clockwise uses a
            // positive sign.
            mRB.angularVelocity = 360f / (spinCycle);
        } else {
            mRB.angularVelocity = -360f / (spinCycle);
        }
    }

    /// <summary>
    /// Blocks updateSpin and zeroes the rotation on both the transform and the body.
    /// </summary>
    public void stopSpin() {
        blockSpin = true;
        mTransform.eulerAngles = Vector3.zero;
        mRB.rotation = 0;
        mRB.angularVelocity = 0;
    }
    public void resumeSpin() {
        blockSpin = false;
    }

    /// <summary>
    /// Counts down the teleport block by one per simulated physics step.
    /// </summary>
    void updateTeleport() {
        if (blockTeleportFrames > 0) {
            blockTeleportFrames -= 1;
        }
    }

    /// <summary>
    /// Nothing runs while unsimulated, so paused or stuck balls keep their lastPosition and
    /// teleport block. Spin and the teleport countdown update before the state step.
    /// </summary>
    void FixedUpdate() {
        if (!mRB.simulated) {
            return;
        }

        updateSpin();
        updateTeleport();
        switch (state) {
            case BallState.Rolling:
                updateRollingMovement();
                break;
            case BallState.Sliding:
                updateSlideMovement();
                updateSlideVel();
                break;
            case BallState.MovingToPoint:
                updateMoveTo();
                break;
            case BallState.Ballistic:
                updateBallisticState();
                break;
            case BallState.BallisticCustomGrav:
                updateBallisticCustomGravState();
                break;
            case BallState.Floating:
                updateFloatingState();
                break;
            case BallState.Bouncing:
                updateStateBouncing();
                break;
            case BallState.Resting:
            default:
                updateRestState();
                break;
        }
        // Written after the state update, so the next step's casts cover exactly the motion the
        // physics step adds.
        lastPosition = mRB.position;
    }

    /// <summary>
    /// Editor view: the velocity vector drawn from the ball, and the normal at the last
    /// ColorObstacle hit.
    /// </summary>
    void OnDrawGizmosSelected() {
        Gizmos.color = Colors.switchBlue();
        Vector3 pos = mTransform.position;
        Vector3 endPt = pos + new Vector3(mRB.velocity.x, mRB.velocity.y, 0);
        Gizmos.DrawLine(pos, endPt);
        Gizmos.color = Colors.switchPurple();
        Gizmos.DrawLine(lastHitPos, lastHitPos + lastHitNorm);
    }
}
