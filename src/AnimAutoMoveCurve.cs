/*
 * Moves the object's local position in x and y between animMin and animMax, with z held at 0.
 * While playing, a ping-pong clock and a period offset feed Anim.getPct, which uses animCurveX for
 * x and animCurveY for y. The two results drive separate unclamped lerps each frame.
 */
using Tether;
using UnityEngine;

public class AnimAutoMoveCurve : AnimAutoBase
{
	public bool animReflected = true;
	public Anim.Modes animMode = Anim.Modes.Linear;
	public float animPeriod = 1;
	public float animPeriodOffset;

	public Vector3 animMin = Vector3.zero;
	public Vector3 animMax = Vector3.one;

	public AnimationCurve animCurveX;
	public AnimationCurve animCurveY;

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
		updateMove ();
	}

	void updateTime ()
	{
		if (animReverse)
		{
			// Backward leg in reflected mode: crossing 0 bounces forward when looping, otherwise
			// it stops.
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
				if (animReflected)
				{
					// Overshoot past the period is folded back, e.g. period 1 and time 1.2 become
					// 0.8.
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

	void updateMove ()
	{
		float lerpTime = getOffsetTime ();
		var pct = Anim.getPct (lerpTime, animPeriod, animMode, animCurveX);

		float pctY;
		// Without a y curve, y uses the same percentage as x, so the object moves along a straight
		// line between animMin and animMax.
		if(animCurveY == null)
		{
			pctY = pct;
		}
		else
		{
			pctY = Anim.getPct(lerpTime, animPeriod, animMode, animCurveY);
		}

		// LerpUnclamped lets curve values outside 0–1 push the position beyond animMin or animMax.
		var newVec = new Vector3 (Mathf.LerpUnclamped (animMin.x, animMax.x, pct),
		                          Mathf.LerpUnclamped (animMin.y, animMax.y, pctY),
		                          0);
		mTransform.localPosition = newVec;
	}

	float getOffsetTime ()
	{
		float result = localTime;

		// The offset is a fraction of animPeriod, e.g. 0.5 of a 2-second period shifts by 1.
		// Negative results from the backward leg are mirrored to positive.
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
}
