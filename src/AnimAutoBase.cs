using UnityEngine;
using Tether;

/// <summary>
/// Base of the self-running animations. They play from the start (playing is set by its
/// initialiser, since some subclasses hide Awake and Start), on the clock of timeChannel, with
/// controlSpeed as a speed factor whose sign reverses the direction.
/// </summary>
public class AnimAutoBase : MonoBehaviour {
	public bool playing = true;
	public bool looping = true;
	public TimeModel.Channel timeChannel = TimeModel.Channel.Level;
	public float controlSpeed = 1f;

	protected Transform mTransform;
	/// <summary>
	/// Channel time when the animation (re)started.
	/// </summary>
	protected float startTime;

	private void Awake() {
		mTransform = transform;
		startTime = TimeModel.Instance.timeSinceLoad(timeChannel);
	}

	public virtual void play() {
		playing = true;
		startTime = TimeModel.Instance.timeSinceLoad(timeChannel);
	}

	public virtual void stop() {
		playing = false;
	}

	public virtual void reset() {
		startTime = TimeModel.Instance.timeSinceLoad(timeChannel);
	}

	/// <summary>
	/// Seconds since startTime on timeChannel.
	/// </summary>
	protected float getTimeDelta() {
		return TimeModel.Instance.timeSinceLoad(timeChannel) - startTime;
	}

	/// <summary>
	/// Checks the base clock; without looping the animation stops after one cycle, or after there
	/// and back when reflected.
	/// </summary>
	protected void updateTime(float period, bool reflected) {
		if (!looping && getCycles(period) >= (reflected ? 2f : 1f)) {
			stop();
		}
	}

	/// <summary>
	/// min to max at the current point of the cycle, eased by mode; reflected runs back on every
	/// other cycle. periodOffset shifts the cycle by a fraction of the period. A negative
	/// controlSpeed swaps min and max. Only startTime, timeChannel and controlSpeed are read, so
	/// updateTime need not have run.
	/// </summary>
	protected Vector3 updateVector(float period, Anim.Modes mode, bool reflected, Vector3 min, Vector3 max, float periodOffset) {
		float t = getCycles(period) + periodOffset;
		float end = reflected ? 2f : 1f;
		if (!looping && t >= end) {
			t = end;
		}
		int iter = Mathf.FloorToInt(t);
		float frac = t - iter;
		if (!looping && !reflected && t >= 1f) {
			frac = 1f;
		} else if (reflected && (iter & 1) == 1) {
			frac = 1f - frac;
		}
		float pct = Anim.getPct(frac, 1f, mode);
		return controlSpeed < 0 ? Vector3.LerpUnclamped(max, min, pct) : Vector3.LerpUnclamped(min, max, pct);
	}

	private float getCycles(float period) {
		if (period <= Mathf.Epsilon) {
			return 0f;
		}
		return getTimeDelta() * Mathf.Abs(controlSpeed) / period;
	}
}
