/*
 * Scales the animated object's Transform between animMin and animMax over the animation cycle, on
 * stop-motion frames that aren't skipped. FixedUpdate goes through performManualUpdate rather than
 * performUpdate, so a subclass that overrides it also runs on automatic updates.
 */
using UnityEngine;
using Tether;

public class ObstacleAnimScale : ObstacleAnimBase
{
	[Header("Scale Animation")]
	public Vector3 animMin = Vector3.one;
	public Vector3 animMax = Vector3.one;

    protected override float getHierarchyScoreBase()
    {
        return .5f;
    }

    void FixedUpdate()
    {
        if (!manualUpdates)
        {
            performManualUpdate();
        }
    }

    public override void performManualUpdate()
    {
        performUpdate();
    }

    protected void performUpdate()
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
                mTransform.localScale = updateVectorLocalTime(animMin, animMax, cycleTimeOffset);
            }
        }
	}
}
