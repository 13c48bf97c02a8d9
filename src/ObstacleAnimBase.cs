using UnityEngine;
using Tether;

/// <summary>
/// Base of the obstacle animations. Time runs in cycles: curLocalTime grows by controlSpeed /
/// cycleTime per second of timeChannel (negative speeds run backwards), where cycleTime comes
/// from the cycle-time range of the difficulty, picked within by the item's random value. A
/// LevelItem drives them in manual-update mode; out of range they stop moving. init runs from
/// the base Awake (subclasses declare no Awake).
/// </summary>
public class ObstacleAnimBase : MonoBehaviour, ISpeedControl, IRangeControl {
	public enum Difficulty {
		Easy,
		Medium,
		Hard
	}

	[Header("Cycle time in seconds per difficulty (x to y)")]
	public Vector2 cycleTimeEasy = Vector2.one;
	public Vector2 cycleTimeMed = Vector2.one;
	public Vector2 cycleTimeHard = Vector2.one;

	[Header("Animation")]
	public TimeModel.Channel timeChannel = TimeModel.Channel.Level;
	public Anim.Modes animMode = Anim.Modes.Linear;
	public AnimationCurve animationCurve;
	public bool looping = true;
	public bool animReflected = false;
	[Tooltip("Shift of the cycle, as a fraction of a cycle")]
	public float cycleTimeOffset = 0f;
	[Tooltip("Local time, in cycles, when the animation starts")]
	public float startingOffset = 0f;
	[Tooltip("Steps skipped between visible updates, for a stop-motion look")]
	public int stopMotionSkipFrame = 0;

	[Header("Triggering and culling")]
	[Tooltip("Stay still until an ObstacleAnimTrigger fires")]
	public bool waitToTrigger = false;
	[Tooltip("Reset when coming back into range")]
	public bool cullingSphereReset = false;

	[HideInInspector]
	public bool manualUpdates = false;
	[HideInInspector]
	public bool inRange = true;

	protected float curLocalTime;
	protected float cycleLocalTime;
	protected float startTime;		// set by some subclasses; not read
	protected float controlSpeed = 1f;
	protected float cycleTime = 1f;
	protected int stopMotionSkipFrameRemain;
	protected Difficulty instDifficulty = Difficulty.Easy;
	protected float instRandom;

	protected Transform mTransform;
	protected Rigidbody2D mRB2D;
	protected Rigidbody mRB;
	private Transform levelItemTransform;

	private void Awake() {
		init();
	}

	protected virtual void init() {
		mTransform = transform;
		mRB2D = GetComponent<Rigidbody2D>();
		mRB = GetComponent<Rigidbody>();
		inRange = !waitToTrigger;
		curLocalTime = startingOffset;
		cycleLocalTime = 0f;
		updateCycleTime();
	}

	public void setDifficulty(Difficulty d) {
		instDifficulty = d;
	}

	public void setRandom(float r) {
		instRandom = r;
	}

	/// <summary>
	/// Picks cycleTime for the current difficulty and random value.
	/// </summary>
	public virtual void updateCycleTime() {
		Vector2 range;
		switch (instDifficulty) {
		case Difficulty.Hard:
			range = cycleTimeHard;
			break;
		case Difficulty.Medium:
			range = cycleTimeMed;
			break;
		default:
			range = cycleTimeEasy;
			break;
		}
		cycleTime = Mathf.Lerp(range.x, range.y, instRandom);
	}

	// ISpeedControl

	public void enableManualUpdate(Transform itemTransform) {
		manualUpdates = true;
		levelItemTransform = itemTransform;
	}

	/// <summary>
	/// Depth below the LevelItem plus getHierarchyScoreBase, so parents update before children.
	/// </summary>
	public float getHierarchyScore() {
		int depth = 0;
		for (Transform t = transform; t != null && t != levelItemTransform; t = t.parent) {
			depth++;
		}
		return depth + getHierarchyScoreBase();
	}

	protected virtual float getHierarchyScoreBase() {
		return 0f;
	}

	public virtual void performManualUpdate() {
	}

	public virtual void resetFromContinue() {
	}

	/// <summary>
	/// Back to the start of the animation; may run before Awake (ObstacleAnimTrigger resets from
	/// its OnEnable).
	/// </summary>
	public virtual void reset() {
		curLocalTime = startingOffset;
		cycleLocalTime = 0f;
		stopMotionSkipFrameRemain = 0;
		if (waitToTrigger) {
			inRange = false;
		}
	}

	public void setSpeed(float speed) {
		controlSpeed = speed;
	}

	// IRangeControl

	public virtual void setInRange() {
		if (!waitToTrigger) {
			inRange = true;
		}
	}

	public virtual void setOutOfRange() {
		inRange = false;
	}

	/// <summary>
	/// Fired by an ObstacleAnimTrigger: start the animation from its beginning.
	/// </summary>
	public virtual void doTrigger() {
		reset();
		inRange = true;
	}

	// Helpers for subclasses

	/// <summary>
	/// Cycles per second on the local clock.
	/// </summary>
	protected float computeLocalTimeScale() {
		if (Mathf.Abs(cycleTime) <= Mathf.Epsilon) {
			return 0f;
		}
		return controlSpeed / cycleTime;
	}

	/// <summary>
	/// Advances curLocalTime (cycles) and cycleLocalTime (seconds) by one physics step.
	/// </summary>
	protected void advanceLocalTime() {
		float dt = TimeModel.Instance.fixedDeltaTime(timeChannel);
		curLocalTime += dt * computeLocalTimeScale();
		cycleLocalTime += dt * controlSpeed;
	}

	/// <summary>
	/// min to max at the eased point of the cycle (curLocalTime + offset), using animMode,
	/// animationCurve, looping and animReflected.
	/// </summary>
	protected Vector3 updateVectorLocalTime(Vector3 min, Vector3 max, float offset) {
		float localPeriod = curLocalTime + offset;
		float time = looping ? Mathf.Abs(localPeriod % 1f) : Mathf.Clamp(localPeriod, 0f, 1f - .0001f);
		float pct;
		if (animReflected && (Mathf.FloorToInt(localPeriod) & 1) == 1) {
			pct = Anim.getPct(1f - time, 1f, animMode, animationCurve);
		} else {
			pct = Anim.getPct(time, 1f, animMode, animationCurve);
		}
		return Vector3.LerpUnclamped(min, max, pct);
	}

	/// <summary>
	/// min to max at time in 0 to 2: reflected runs forward over 0-1 and back over 1-2, otherwise
	/// each unit repeats.
	/// </summary>
	protected Vector3 updateVectorWithTime(float time, Anim.Modes mode, bool reflected, Vector3 min, Vector3 max) {
		float t = time % 2f;
		if (t < 0f) {
			t += 2f;
		}
		float frac;
		if (reflected) {
			frac = t <= 1f ? t : 2f - t;
		} else {
			frac = t % 1f;
		}
		return Vector3.LerpUnclamped(min, max, Anim.getPct(frac, 1f, mode, animationCurve));
	}
}
