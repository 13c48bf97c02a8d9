/*
 * Moves the animated object between animMin and animMax in its parent's local space over the
 * animation cycle, stepping only on stop-motion frames that aren't skipped. The position goes
 * through a Rigidbody2D, else a 3D Rigidbody, else the Transform, whichever is found first.
 */
using UnityEngine;
using Tether;

public class ObstacleAnimMove : ObstacleAnimBase
{
	[Header("Move-Specific Settings")]
	public Vector3 animMin = Vector3.zero;
	public Vector3 animMax = Vector3.one;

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
            Vector3 movePos = updateVectorLocalTime(animMin, animMax, cycleTimeOffset);
            
            if (mRB2D != null)
            {
                // Physics MovePosition takes world space, so the local point is converted through
                // the parent.
                mRB2D.MovePosition(mTransform.parent.TransformPoint(movePos));
            }
            else if (mRB != null)
            {
                mRB.MovePosition(mTransform.parent.TransformPoint(movePos));
            }
            else if (mTransform != null)
            {
                mTransform.localPosition = movePos;
            }
        }
	}
}
