/*
 * Drives one controlled body, a Rigidbody2D if one is set and otherwise a Transform, through three
 * states: it waits, chases a ColorBall that enters its trigger, and when that collider leaves it
 * returns to a leash point and then waits again. Trigger callbacks switch the state. performUpdate
 * runs each fixed step or on a manual update and calls one routine per state; each routine moves
 * the body through moveTo and can also turn it with angle smoothing. updateCycleTime picks the
 * chase speed and turn time by difficulty. The leash point is resolved to world space once on the
 * first enable unless a leashParent is set.
 */
using UnityEngine;
using Tether;

public class ObstacleAnimChase : ObstacleAnimBase
{
    public enum State { Waiting, Chasing, Leashing };

    [Header("Aim to target?")]
    public bool aimAtTarget = false;
    public bool moveUpOnly = false;
    /// <summary>
    /// Velocity state for SmoothDampAngle, shared by the wait, chase and leash turns and cleared on
    /// enable, so a state change keeps the current turning velocity.
    /// </summary>
    float angleSmoothVel = 0f;

    [Header("DEPRECATED - use the Easy, Mediumn, Hard controls instead")]
    public float angleSmoothTime = 0.5f; // DEPRECATED
    public float chaseSpeed = 1f;

    [Header("Who to control")]
    public Rigidbody2D controlRB;
    public Transform controlTransform;

    [Header("Chase Parameters")]
    public bool chaseBall = true;
    /// <summary>
    /// x, y and z hold the Easy, Medium and Hard values; updateCycleTime copies one of them into
    /// the cached field beside it.
    /// </summary>
    public Vector3 chaseSpeedEasyMediumHard = Vector3.one;
    private float currentChaseSpeed = 1f; // cached off effort level
    public Vector3 turnTimeEasyMediumHard = Vector3.one;
    private float currentTurnTime = 1f; // cached off effort level

    [Header("Where to leash parameters")]
    public Vector3 leashOffset = Vector3.zero;
    public float leashSpeed = .5f;
    public Transform leashParent = null;

    /// <summary>
    /// Guards the one-time conversion of leashOffset, so re-enabling doesn't transform the world
    /// point a second time.
    /// </summary>
    bool leashComputed = false;
    State state = State.Waiting;
    /// <summary>
    /// The ball collider being chased; it is cleared on leashing, so a later exit of that collider
    /// is ignored.
    /// </summary>
    Collider2D target = null;

    void OnEnable()
    {
        if (!leashComputed)
        {
            leashComputed = true;
            // compute world leash position.
            if (leashParent == null)
            {
                if (controlRB != null)
                {
                    // If neither body is set, the offset stays as given and is read as a world
                    // position.
                    leashOffset = controlRB.transform.TransformPoint(leashOffset);
                }
                else if (controlTransform != null)
                {
                    leashOffset = controlTransform.TransformPoint(leashOffset);
                }
            }
        }
        angleSmoothVel = 0f;
    }

    public override void updateCycleTime()
    {
        base.updateCycleTime();

        // Any difficulty other than Hard or Medium uses the Easy (x) values.
        switch (instDifficulty)
        {
            case Difficulty.Hard:
                currentChaseSpeed = chaseSpeedEasyMediumHard.z;
                currentTurnTime = turnTimeEasyMediumHard.z;
                break;
            case Difficulty.Medium:
                currentChaseSpeed = chaseSpeedEasyMediumHard.y;
                currentTurnTime = turnTimeEasyMediumHard.y;
                break;
            default:
                currentChaseSpeed = chaseSpeedEasyMediumHard.x;
                currentTurnTime = turnTimeEasyMediumHard.x;
                break;
        }
    }

    /// <summary>
    /// Only Leashing has an entry action, dropping the target; the other states keep it.
    /// </summary>
    private void setState(State newState)
    {
        switch (newState)
        {
            case State.Leashing:
                target = null;
                break;
        }
        state = newState;
    }

    private void OnTriggerEnter2D(Collider2D col)
    {
        // Only colliders carrying a ColorBall start a chase, and a second ball entering replaces
        // the current target.
        ColorBall b = col.GetComponent<ColorBall>();
        if (b != null)
        {
            target = col;
            setState(State.Chasing);
        }
    }

    private void OnTriggerStay2D(Collider2D col)
    {

    }

    private void OnTriggerExit2D(Collider2D col)
    {
        // Exits by colliders other than the current target are ignored.
        if (target == col)
        {
            setState(State.Leashing);
        }
    }

    private void FixedUpdate()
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
        if (!enabled) { return; }

        switch (state)
        {
            case State.Chasing:
                updateChase();
                break;
            case State.Leashing:
                updateLeash();
                break;
            case State.Waiting:
                updateWait();
                break;
        }
    }

    void updateWait()
    {
        // Waiting never moves the body; it only turns it back toward angle zero.
        if (aimAtTarget)
        {
            // Force rotation toward zero.
            Vector3 cr = getControlAngles();
            cr.z = Mathf.SmoothDampAngle(cr.z, 0, ref angleSmoothVel, currentTurnTime);
            setControlAngles(cr);
        }
    }

    void updateChase()
    {
        // Returns early with no target, which includes a Unity object that has been destroyed,
        // since it compares equal to null.
        if (target == null) { return; }
        Vector3 controlPos = getControlPos();
        Vector3 targetPos = target.transform.position;

        // Speed uses the magnitude of controlSpeed, so a negative value still chases forward; e.g.
        // currentChaseSpeed 2 and controlSpeed -1.5 give 3 units per second.
        float speedMax = currentChaseSpeed * Mathf.Abs(controlSpeed);
        if (moveUpOnly)
        {
            // With moveUpOnly the body ignores where the target is and drives along its own up
            // axis. The aim point is speedMax units ahead, which is farther than a step under one
            // second travels, so moveTo moves the full step.
            Vector3 up = getControlUp();
            Vector3 targetUp = up * speedMax;
            moveTo(controlPos + targetUp, speedMax);
        }
        else
        {
            moveTo(targetPos, speedMax);
        }

        if (aimAtTarget)
        {
            Vector3 direction = targetPos - controlPos;
            direction.z = 0f;
            Vector3 uDir = direction.normalized;
            // Zero points along +y and angles grow counterclockwise about +z; e.g. a target
            // straight to the right gives -90.
            float zAngle = Vector3.SignedAngle(Vector3.up, uDir, Vector3.forward);
            // Its angle smoothing Zero Vel is strewn about different places, which means
            // we can't be controlRB and controlTransform on different objects
            Vector3 cr = getControlAngles();
            cr.z = Mathf.SmoothDampAngle(cr.z, zAngle, ref angleSmoothVel, currentTurnTime);
            setControlAngles(cr);
        }
    }

    void updateLeash()
    {
        Vector3 controlPos = getControlPos();

        Vector3 leashTarget;
        if (leashParent != null)
        {
            // Resolved every step, so the leash point follows a moving parent.
            leashTarget = leashParent.TransformPoint(leashOffset);
        }
        else
        {
            leashTarget = leashOffset;
        }

        // Reaching the leash point within one step hands control back to Waiting.
        bool doneMoving = moveTo(leashTarget, leashSpeed * Mathf.Abs(controlSpeed));
        if (doneMoving)
        {
            setState(State.Waiting);
        }

        if (aimAtTarget)
        {
            Vector3 direction = leashTarget - controlPos;
            direction.z = 0f;
            Vector3 uDir = direction.normalized;

            Vector3 cr = getControlAngles();
            float zAngle = Vector3.SignedAngle(Vector3.up, uDir, Vector3.forward);
            cr.z = Mathf.SmoothDampAngle(cr.z, zAngle, ref angleSmoothVel, currentTurnTime);
            setControlAngles(cr);
        }
    }

    /// <summary>
    /// Moves at most speedMax times the timeChannel step toward pos, e.g. 2 units/s over 0.02 s gives
    /// 0.04. Returns true when pos was reached this step.
    /// </summary>
    bool moveTo(Vector3 pos, float speedMax)
    {
        float dist = speedMax * TimeModel.Instance.fixedDeltaTime(timeChannel);
        if (controlRB != null)
        {
            // The Rigidbody2D path works in 2D and drops the z of pos.
            Vector2 target = pos;
            Vector2 delta = target - controlRB.position;
            float ddist = delta.magnitude;
            if (ddist < dist)
            {
                // Snaps exactly onto pos when it is closer than one step; a distance exactly equal
                // to the step takes the full step instead and returns false.
                controlRB.MovePosition(pos);
                return true;
            }
            else
            {
                Vector2 unitVector = delta.normalized;
                Vector2 newPos = controlRB.position + unitVector * dist;
                controlRB.MovePosition(newPos);
                return false;
            }
        }

        // The Transform path flattens the target to z = 0, but measures the distance from the
        // current position including its z.
        pos.z = 0f;
        Vector3 d3 = pos - controlTransform.position;
        float d3dist = d3.magnitude;
        if (d3dist < dist)
        {
            controlTransform.position = pos;
            return true;
        }
        else
        {
            Vector3 unitVector = d3.normalized;
            controlTransform.position += unitVector * dist;
            return false;
        }
    }

    Vector3 getControlPos()
    {
        if (controlRB != null)
        {
            // The Vector2 widens to a Vector3 with z = 0.
            return controlRB.position;
        }
        else if (controlTransform != null)
        {
            return controlTransform.position;
        }
        // With no control body set, the component's own position is used.
        return transform.position;
    }

    Vector3 getControlUp()
    {
        if (controlRB != null)
        {
            // Rigidbody2D rotation is in degrees about z; sin/cos give the rotated up axis, e.g.
            // 90 degrees gives (-1, 0).
            float theta = controlRB.rotation * Mathf.Deg2Rad;
            return new Vector3(-Mathf.Sin(theta), Mathf.Cos(theta), 0f);
        }
        else if (controlTransform != null)
        {
            return controlTransform.up;
        }
        return Vector3.up;
    }

    Vector3 getControlAngles()
    {
        if (controlRB != null)
        {
            // Rigidbody2D stores only a z rotation, so x and y come back as zero.
            return new Vector3(0, 0, controlRB.rotation);
        }
        else if (controlTransform != null)
        {
            return controlTransform.eulerAngles;
        }
        return Vector3.zero;
    }

    void setControlAngles(Vector3 newAngles)
    {
        if (controlRB != null)
        {
            controlRB.rotation = newAngles.z;
        }
        else if (controlTransform != null)
        {
            controlTransform.eulerAngles = newAngles;
        }
    }

    /// <summary>
    /// Draws the state in the editor: a red line to the target while chasing, a yellow line to the
    /// leash point while leashing, and a translucent green sphere of radius 1 while waiting.
    /// </summary>
    void OnDrawGizmos()
    {
        Vector3 controlPos;
        if (controlRB != null)
        {
            controlPos = controlRB.position;
        }
        else if (controlTransform != null)
        {
            controlPos = controlTransform.position;
        }
        else
        {
            controlPos = transform.position;
        }

        switch (state)
        {
            case State.Chasing:
                Gizmos.color = Colors.red();
                if (target != null)
                {
                    Gizmos.DrawLine(controlPos, target.transform.position);
                }
                break;
            case State.Leashing:
                Gizmos.color = Colors.yellow();
                Vector3 leashTarget;
                if (leashParent != null)
                {
                    leashTarget = leashParent.TransformPoint(leashOffset);
                }
                else
                {
                    leashTarget = leashOffset;
                }
                Gizmos.DrawLine(controlPos, leashTarget);
                break;
            case State.Waiting:
                Gizmos.color = Colors.green(.5f);
                Gizmos.DrawWireSphere(controlPos, 1f);
                break;
        }
    }
}
