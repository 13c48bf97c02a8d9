/*
 * Spins the animated object about z at a rate set by the local time scale, optionally modulated by
 * animationCurve, and keeps its own angle in localAngle. A Rigidbody2D body gets both an angular
 * velocity and a rotation that adds the parent's world angle; otherwise the local Euler angles are
 * set. init and OnEnable restore the starting pose. The range and trigger overrides stop the body
 * when it leaves range and reapply the tracked angle when it comes back.
 */
using UnityEngine;
using Tether;

public class ObstacleAnimSpin : ObstacleAnimBase
{
    /// <summary>
    /// Accumulated local z angle in degrees, kept within (-360, 360) by the modulo after each step.
    /// </summary>
    private float localAngle;
    private Vector3 startAngles;
    private Vector3 startPos;

    protected override void init()
    {
        base.init();
        startAngles = mTransform.localEulerAngles;
        startPos = mTransform.localPosition;
        localAngle = mTransform.localEulerAngles.z;

        if (mRB2D != null)
        {
            mRB2D.rotation = getRotationFromLocalAngle();
        }
    }

    void OnEnable()
    {
        startTime = TimeModel.Instance.timeSinceLoad(timeChannel); // re-establish correct start _after_ load.
        mTransform.localEulerAngles = startAngles;
        mTransform.localPosition = startPos;
        localAngle = startAngles.z;

        // This also zeroes any x and y rotation that the starting pose had.
        mTransform.localEulerAngles = new Vector3(0f, 0f, localAngle);

        if (mRB2D != null)
        {
            mRB2D.rotation = getRotationFromLocalAngle();
        }
    }

    public override void setInRange()
    {
        if (!waitToTrigger && !inRange)
        {
            inRange = true;
            // Applies the angle that kept growing out of range, because performUpdate advances
            // localAngle before it checks inRange.
            mTransform.localEulerAngles = new Vector3(0f, 0f, localAngle);
            
            if (cullingSphereReset)
            {
                reset();
            }
        }
    }

    public override void setOutOfRange()
    {
        if (inRange)
        {
            inRange = false;
            if (mRB2D != null)
            {
                // Clears the last angular velocity once updates no longer drive the body.
                mRB2D.angularVelocity = 0f;
            }
        }
    }

    public override void doTrigger()
    {
        reset();
        inRange = true;
        mTransform.localEulerAngles = new Vector3(0f, 0f, localAngle);
    }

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

    private void performUpdate()
    {
        if (!enabled)
        {
            return;
        }
        
        // spin is in degrees per second, a full turn times the time scale; e.g. a scale of 0.5
        // gives 180, so a 0.02 s step adds 3.6 degrees.
        float adjustedSpeed = computeLocalTimeScale();

        float delta = TimeModel.Instance.fixedDeltaTime(timeChannel);
        float spin;
        if (TimeModel.Instance.isPaused(timeChannel))
        {
            spin = 0;
        }
        else if (this.animationCurve != null && this.animationCurve.length >= 2)
        {
            spin = 360 * adjustedSpeed * this.animationCurve.Evaluate(TimeModel.Instance.fixedTimeSinceLoad(timeChannel));
        }
        else
        {
            spin = 360 * adjustedSpeed;
        }

        localAngle += spin * delta;
        localAngle = localAngle % 360f;

        // Skipped stop-motion frames still advance localAngle but zero the angular velocity, so
        // the next drawn frame jumps to the accumulated angle.
        if (stopMotionSkipFrameRemain > 0)
        {
            stopMotionSkipFrameRemain--;
            if (mRB2D != null)
            {
                mRB2D.angularVelocity = 0;
            }
            return;
        }
        stopMotionSkipFrameRemain = stopMotionSkipFrame;

        if (inRange)
        {
            if (mRB2D != null)
            {
                mRB2D.angularVelocity = spin;
                // A Rigidbody2D rotation is in world space, so the parent's world z angle is
                // added; e.g. parent 30 and localAngle 45 give 75.
                mRB2D.rotation = getRotationFromLocalAngle();
            }
            else if (mTransform != null)
            {
                mTransform.localEulerAngles = new Vector3(0f, 0f, localAngle);
            }
        }
    }

    private float getRotationFromLocalAngle()
    {
        float parentAngle = mTransform.parent != null ? mTransform.parent.eulerAngles.z : 0f;
        return parentAngle + localAngle;
    }
}
