/*
 * Places each child of this object along a Bezier spline every fixed step, either spread evenly
 * over the whole spline or spaced a fixed distance apart, with all of them shifted by the current
 * local animation time. init caches each child's transform, sprite, rigidbody and trail renderers
 * in parallel arrays indexed by child order. updatePath advances time and honours the stop-motion
 * skip count, then updatePathSpline computes a spline parameter per child and moveChild applies
 * it. Children with a Rigidbody2D are moved through physics and the others by local position, and
 * their trails are cleared when a step is a jump rather than a small move.
 */
using UnityEngine;
using Tether;

public class ObstacleAnimBezierSpline : ObstacleAnimBase
{
    [Header("Splines")]
    public BezierSpline spline;

    public bool fillPath = true;
    public bool moveUniform = true; // Linear distance between spline frames, as opposed to equal segment spacing
    public float childSpacer = .1f; // positional difference between children, if not fillPath

    /// <summary>
    /// Parallel arrays filled in init, with one entry per direct child at init time; an entry is
    /// null when that child lacks the component.
    /// </summary>
    Rigidbody2D[] childRBs;
    Transform[] children;
    SpriteRenderer[] spriteChildren;

    /// <summary>
    /// For each child, every TrailRenderer on it or below it, inactive ones included, so they can
    /// all be cleared together.
    /// </summary>
    TrailRenderer[][] childTrails;

    [Tooltip("Set this to have the children turn to follow the path")]
    public bool autoFacing = false;

    protected override void init()
    {
        base.init();

        int childCount = transform.childCount;
        children = new Transform[childCount];
        spriteChildren = new SpriteRenderer[childCount];
        childRBs = new Rigidbody2D[childCount];
        childTrails = new TrailRenderer[childCount][];
        for (int i = 0; i < childCount; ++i)
        {
            children[i] = transform.GetChild(i);
            spriteChildren[i] = children[i].GetComponent<SpriteRenderer>();
            childRBs[i] = children[i].GetComponent<Rigidbody2D>();
            childTrails[i] = children[i].GetComponentsInChildren<TrailRenderer>(true);
        }
    }

    void OnEnable()
    {
        // Restarts the time base each time the component is enabled; curLocalTime starts at
        // startingOffset, so the children begin part way along the spline.
        startTime = TimeModel.Instance.fixedTimeSinceLoad(timeChannel);
        cycleLocalTime = 0f;
        curLocalTime = startingOffset;
    }

    void Start()
    {

    }

    public override void reset()
    {
        base.reset();

        // Forces inRange on for a moment so that updatePathSpline, which returns early when out of
        // range, lays the children out at the current time; the flag is then put back. The
        // children null check covers a reset before init has run.
        if (!inRange)
        {
            inRange = true;
            if (enabled && children != null)
            {
                updatePathSpline();
            }
            inRange = false;
        }
    }

    void FixedUpdate()
    {
        if (!manualUpdates)
        {
            updatePath();
        }
    }

    public override void performManualUpdate()
    {
        updatePath();
    }

    public void updatePath()
    {
        if (!enabled || children == null) { return; }
        advanceLocalTime();

        // Time still advances on skipped steps, so the children jump to where they would have
        // been; e.g. stopMotionSkipFrame 2 moves them on every third step.
        if (stopMotionSkipFrameRemain > 0)
        {
            stopMotionSkipFrameRemain--;
            return;
        }
        stopMotionSkipFrameRemain = stopMotionSkipFrame;

        updatePathSpline();
    }

    private void updatePathSpline()
    {
        if (!inRange) { return; }
        if (children.Length > 0)
        {
            float delta;
            float cursor = 0.0f;
            float animCycle = curLocalTime;

            // With fillPath, e.g. 4 children give delta 0.25 and spread over the whole parameter
            // range. Otherwise childSpacer 0.1 on a spline of length 5 gives 0.02 per child,
            // falling back to even spacing when the length is zero.
            if (!fillPath)
            {
                float splineLength = spline.getLength();
                if (splineLength > 0)
                {
                    delta = childSpacer / splineLength;
                }
                else
                {
                    delta = 1f / children.Length;
                }
            }
            else
            {
                delta = 1f / children.Length;
            }

            for (int i = 0; i < children.Length; ++i)
            {
                // Looping passes the unwrapped sum on to GetPoint, e.g. time 0.9 plus cursor 0.25
                // gives 1.15. Non-looping clamps it just below 1, so later children pile up at the
                // end.
                float currentCycle = looping ? cursor + animCycle : Mathf.Clamp(cursor + animCycle, 0f, 0.9999f);
                Vector3 position = spline.GetPoint(currentCycle, moveUniform, true);
                moveChild(i, new Vector2(position.x, position.y));
                cursor += delta;
            }
        }
    }

    private void moveChild(int i, Vector2 localPos)
    {
        // Measured in local space against where the child is now, before it moves.
        Vector2 delta = localPos - new Vector2(children[i].localPosition.x, children[i].localPosition.y);
        // Only steps between 0.01 and 1 unit count as motion: tinier steps give no stable heading,
        // and larger ones are treated as a jump.
        bool isVector = (delta.magnitude > 0.01f) && (delta.magnitude < 1f);

        if (autoFacing && isVector)
        {
            // Heading is measured from +x, and the child turns a quarter of the way toward it on
            // each move; e.g. from 0 toward 80 degrees gives 20.
            float toAngle = Vector2.SignedAngle(Vector2.right, delta);
            float fromAngle = children[i].localEulerAngles.z;
            float newAngle = Mathf.LerpAngle(fromAngle, toAngle, 0.25f);
            children[i].localEulerAngles = new Vector3(0f, 0f, newAngle);
        }

        // On a jump or a standstill the trails are cleared, so no trail is drawn across the jump.
        if (!isVector)
        {
            foreach (TrailRenderer tr in childTrails[i])
            {
                tr.Clear();
            }
        }

        if (childRBs[i] != null)
        {
            // MovePosition takes world coordinates, so the local spline point is converted through
            // the parent.
            childRBs[i].MovePosition(children[i].parent.TransformPoint(localPos));
        }
        else
        {
            children[i].localPosition = new Vector3(localPos.x, localPos.y, 0f);
        }
    }
}
