/*
 * Swings the object's local Euler angles between animMin and animMax. While playing, Update
 * advances a ping-pong clock and applies the period offset. Anim.getPct then maps that time
 * through animCurve, and the unclamped lerp of the two angle vectors is written to the transform.
 */
using Tether;
using UnityEngine;

public class AnimAutoRotate : AnimAutoBase
{
	public bool animReflected = true;
	public Anim.Modes animMode = Anim.Modes.Linear;
	public float animPeriod = 1;
	public float animPeriodOffset;

	public Vector3 animMin = Vector3.zero;
	public Vector3 animMax = Vector3.one;

	public AnimationCurve animCurve;

	bool animReverse;

	float localTime;

	public override void play ()
	{
		base.play ();
		localTime = 0;
		animReverse = false;
	}

	// Update is called once per frame
	void Update ()
	{
		if (!playing) { return; }

		updateTime ();
		updateRotate ();
	}

	void updateTime ()
	{
		// Backward leg: crossing 0 bounces forward if looping, otherwise it stops.
		if (animReverse)
		{
			localTime -= TimeModel.Instance.deltaTime (timeChannel);
			if (localTime <= 0)
			{
				if (looping)
				{
					localTime = -localTime;
					animReverse = false;
				}
				else
				{
					stop ();
				}
			}
		}
		else
		{
			localTime += TimeModel.Instance.deltaTime (timeChannel);
			if (localTime >= animPeriod)
			{
				// Folds overshoot back into the period, e.g. period 1 and time 1.3 become 0.7, and
				// turns the clock backward.
				if (animReflected)
				{
					localTime = animPeriod - (localTime - animPeriod);
					animReverse = true;
				}
				else if (!looping)
				{
					stop ();
				}
			}
		}
	}

	float getOffsetTime ()
	{
		float result = localTime;

		// With period 2 and offset 0.5, localTime 1.5 becomes 2.5, which folds to 1.5 when
		// reflected or wraps to 0.5 otherwise.
		float offsetTime = animPeriod * animPeriodOffset;

		if (animReverse)
		{
			result -= offsetTime;

			if (result <= 0)
			{
				result = -result;
			}
		}
		else
		{
			result += offsetTime;

			if (result >= animPeriod)
			{
				if (animReflected)
				{
					result = animPeriod - (result - animPeriod);
				}
				else
				{
					result = result % animPeriod;
				}
			}
		}

		return result;
	}

	void updateRotate ()
	{
		float lerpTime = getOffsetTime ();
		var pct = Anim.getPct (lerpTime, animPeriod, animMode, animCurve);
		// Angles are interpolated component by component, so animMax (0, 0, 360) turns a full
		// circle rather than taking the shortest path.
		mTransform.localEulerAngles = Vector3.LerpUnclamped (animMin, animMax, pct);
	}
}
