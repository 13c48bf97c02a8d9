/*
 * Scales the object between animMin and animMax while playing. Update runs a ping-pong clock held
 * in this class, shifts it by animPeriodOffset, maps it through Anim.getPct with animCurve and
 * lerps the scale unclamped. This class has no play override, so play does not reset localTime or
 * animReverse, and a restart continues from where the clock was.
 */
using UnityEngine;

namespace Tether
{
public class AnimAutoScale : AnimAutoBase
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

	// Update is called once per frame
	void Update ()
	{
		if (!playing) { return; }

		updateTime ();
		updateScale ();
	}

	void updateTime ()
	{
		if (animReverse)
		{
			// Backward leg: crossing 0 bounces forward when looping, otherwise it stops.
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
					// E.g. period 1 and time 1.1 fold back to 0.9.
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

		// The offset is a fraction of the period: 0.5 of a period of 2 shifts by 1.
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

	void updateScale ()
	{
		float lerpTime = getOffsetTime ();
		var pct = Anim.getPct (lerpTime, animPeriod, animMode, animCurve);
		// Unclamped, so a curve value above 1 scales past animMax.
		var newVec = Vector3.LerpUnclamped (animMin, animMax, pct);
		mTransform.localScale = newVec;
	}
}
}
