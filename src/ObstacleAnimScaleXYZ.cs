/*
 * Scales the animated object's Transform with a separate curve for each axis: x uses the shared
 * animationCurve and y and z use their own curves. Each axis is blended between the matching
 * components of animMin and animMax. updateScalarLocalTime applies the same cycle-position and
 * reflection steps to a single curve.
 */
using UnityEngine;
using Tether;

public class ObstacleAnimScaleXYZ : ObstacleAnimBase
{
	[Header("Y and Z Scale Curves")]
	public AnimationCurve animCurveY;
	public AnimationCurve animCurveZ;
	/// <summary>
	/// Assigned from Vector2.one, so the default z is 0.
	/// </summary>
	public Vector3 animMin = Vector2.one;
	public Vector3 animMax = Vector2.one;

    protected override float getHierarchyScoreBase()
    {
        return .5f;
    }

	void FixedUpdate()
	{
		if (!manualUpdates)
		{
			performUpdate();
		}
	}

	public override void performManualUpdate()
	{
		performUpdate();
	}

	void performUpdate()
	{
        	if (!enabled) { return; }
        	advanceLocalTime();

	        if (stopMotionSkipFrameRemain > 0)
	        {
	        	stopMotionSkipFrameRemain--;
	        	return;
		}
        	stopMotionSkipFrameRemain = stopMotionSkipFrame;

        	if (inRange)
        	{
	        	if (mTransform != null)
	        	{
				float scaleX = updateScalarLocalTime(animationCurve, animMin.x, animMax.x, cycleTimeOffset);
				float scaleY = updateScalarLocalTime(animCurveY, animMin.y, animMax.y, cycleTimeOffset);
				float scaleZ = updateScalarLocalTime(animCurveZ, animMin.z, animMax.z, cycleTimeOffset);
				mTransform.localScale = new Vector3(scaleX, scaleY, scaleZ);
		    	}
		}
	}

	protected float updateScalarLocalTime(AnimationCurve curve, float minVal, float maxVal, float periodOffset = 0f)
    	{
        	float localPeriod = this.curLocalTime + periodOffset;
        	// Looping wraps to [0, 1) and non-looping clamps just below 1; e.g. localPeriod 2.3
        	// gives 0.3 when looping and 0.9999 when not.
        	float cycleTime = looping ? Mathf.Abs(localPeriod % 1f) : Mathf.Clamp(localPeriod, 0f, 1f - .0001f);
		float pct;

		if (animReflected)
		{
			int halfEvens = Mathf.FloorToInt(localPeriod / 1f);
			bool isOddAnim = (halfEvens & 1) == 1;
			pct = isOddAnim ? Anim.getPct((1f - cycleTime), 1f, animMode, curve) : Anim.getPct(cycleTime, 1f, animMode, curve);
		}
		else
		{
			pct = Anim.getPct(cycleTime, 1f, animMode, curve);
		}
        
        // LerpUnclamped lets curve values outside 0..1 overshoot the range; e.g. min 1, max 2 and
        // pct 1.2 give 2.2.
        return Mathf.LerpUnclamped(minVal, maxVal, pct);
    }
}
