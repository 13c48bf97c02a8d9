/*
 * Turns the animated object about z between animMin.z and animMax.z over the animation cycle, on
 * stop-motion frames that aren't skipped. It uses its Rigidbody2D if it has one and otherwise its
 * local Euler angles; only the z components of the range are used.
 */
using UnityEngine;
using Tether;

public class ObstacleAnimRotate : ObstacleAnimBase
{
	[Header("Rotate-Specific Settings")]
	public Vector3 animMin = Vector3.zero;
	public Vector3 animMax = Vector3.zero;

    protected override float getHierarchyScoreBase()
    {
        return .75f;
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
            Vector3 rotateAngles = updateVectorLocalTime(animMin, animMax, cycleTimeOffset);
            if (mRB2D != null)
            {
                // MoveRotation sets the body's world angle, while the Transform path sets a local
                // one.
                mRB2D.MoveRotation(rotateAngles.z);
            }
            else if (mTransform != null)
            {
                mTransform.localEulerAngles = new Vector3(0f, 0f, rotateAngles.z);
            }
		}
	}
}
