/*
 * Spawns bursts of ball or confetti objects taken from FX.instance around a point, giving each a
 * random offset, scale and in-plane launch velocity. spawnFireworks schedules three such bursts at
 * staggered delays and positions. spawnBallImplosion runs the other way: it places balls below the
 * bottom of the camera view, freezes their physics, and starts one coroutine per ball that moves
 * it onto a target point and then deactivates it. The inspector fields grouped under each header
 * supply every count, range and timing these methods read.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using Tether;

public class BallExplodeEffect : MonoBehaviour
{
    /// <summary>
    /// spawnBalls uses this set when large is true outside the paper modes, and spawnBallImplosion
    /// also reads numBalls and scaleRange; offsetRange applies to every spawnBalls burst.
    /// </summary>
    [Header("Explosion Settings - Default")]
    public int numBalls = 32;
    public Vector2 forceRange = new Vector2(7, 14);
    public Vector2 scaleRange = new Vector2(0.1f, 0.25f);
    /// <summary>
    /// Each axis is a full width centred on the spawn point, so 0.2 gives offsets from -0.1 to 0.1.
    /// </summary>
    public Vector3 offsetRange = new Vector3(0.2f, 0.2f, 0.2f);

    [Header("Explosion Settings - Small")]
    public int numBallsSmall = 16;
    public Vector2 forceRangeSmall = new Vector2(4, 8);
    public Vector2 scaleRangeSmall = new Vector2(0.05f, 0.15f);

    [Header("Explosion Settings - Confetti")]
    public int numBallsConfetti = 32;
    public Vector2 forceRangeConfetti = new Vector2(7, 12);
    public Vector2 scaleRangeConfetti = new Vector2(0.07f, 0.09f);
    /// <summary>
    /// For 3D bodies each torque is this value times 100; for Rigidbody2D it is applied unscaled.
    /// </summary>
    public Vector2 spinRangeConfetti = new Vector2(-0.5f, 0.5f);

    [Header("End-Level Fireworks")]
    public Vector2 fireworksRange = new Vector2(1, 1);
    public Vector3 fireworksDelays = new Vector3(0, 0.5f, 1);

    [Header("Continue-Implosion setttings")]
    public Anim.Modes   implodeRiseMode = Anim.Modes.EaseOut;
    public Anim.Modes   implodeFallMode = Anim.Modes.EaseIn;
    public Anim.Modes   implodeXMode = Anim.Modes.Linear;
    [Tooltip("Time before End to reach peak offset")]
    public float        implodeTimePeak = 0.3f;
    [Tooltip("Total Implosion Time")]
    public float        implodeTimeMax = 2.0f;
    [Tooltip("Vertical offsets from final position")]
    public Vector2      implodeRangeVert = new Vector2(-0.2f, 2.0f);
    /// <summary>
    /// Viewport x for the start positions, where 0 to 1 spans the screen width, so -0.5 to 1.5
    /// starts some balls off to either side.
    /// </summary>
    public Vector2      implodeRangeHoriz = new Vector2(-0.5f, 1.5f);



    //----------------------------------------------------------------
    //  Public Methods
    //----------------------------------------------------------------
    public void spawnBalls(Vector3 pos, bool large, bool randomColors=true, float scaleOverride=0.0f)
    {
        // Paper modes always use the confetti settings whatever large says; otherwise large picks
        // the default set and its absence the small set.
        int spawnNum;
        Vector2 forces;
        Vector2 scales;

        bool isConfetti = (AppModel.ActiveMode == AppModel.Mode.Paper || AppModel.ActiveMode == AppModel.Mode.PaperEndless);
        if (isConfetti)
        {
            spawnNum = numBallsConfetti;
            forces = forceRangeConfetti;
            scales = scaleRangeConfetti;
        }
        else if (large)
        {
            spawnNum = numBalls;
            forces = forceRange;
            scales = scaleRange;
        }
        else
        {
            spawnNum = numBallsSmall;
            forces = forceRangeSmall;
            scales = scaleRangeSmall;
        }

        if (FrameRateWatchdogManager.Instance.isLowPerfRecordPending())
        {
            // Integer halving, so 32 becomes 16 and a count of 1 becomes 0.
            spawnNum /= 2;
        }

        // Explode particles:
        for (int i = 0; i < spawnNum; ++i)
        {
            GameObject obj;
            if (isConfetti)
            {
                obj = FX.instance.spawnConfetti();
                // Confetti never takes scaleOverride; clearing the parameter makes the random
                // scale below apply for the rest of the loop.
                scaleOverride = 0.0f;
            }
            else
            {
                obj = FX.instance.spawnBall(randomColors);
            }

            Transform objTrans = obj.transform;
            // A positive override sets the scale here, and the check further down then skips the
            // random scale.
            if (scaleOverride > 0.0f)
            {
                objTrans.localScale = Vector3.one * scaleOverride;
            }

            // Add offset:
            Vector3 offset = offsetRange * (-0.5f);
            // Starts at minus half the range and adds a random share of the full range per axis,
            // e.g. x = -0.1 + 0.2 * 0.75 = 0.05.
            offset += new Vector3(offsetRange.x * RandomModel.Value(), offsetRange.y * RandomModel.Value(), offsetRange.z * RandomModel.Value());

            objTrans.position = pos + offset;
            if (scaleOverride <= 0.0f)
            {
                objTrans.localScale = Vector3.one * RandomModel.Range(scales.x, scales.y);
            }

            // A 3D Rigidbody is tried first and Rigidbody2D second; an object with neither is only
            // placed and scaled, not launched.
            Rigidbody bodyA = obj.GetComponent<Rigidbody>();
            if (bodyA != null)
            {
                // Setting the body dynamic and waking it lets the velocity below take effect
                // whatever state the object was left in.
                bodyA.isKinematic = false;
                bodyA.WakeUp();

                // The angle is uniform over a full circle in radians; (sin, cos, 0) points
                // straight up at 0, and speed is a lerp such as 7 + (14 - 7) * 0.5 = 10.5.
                float angle = (360.0f * Mathf.Deg2Rad) * RandomModel.Value();
                float force = Mathf.Lerp(forces.x, forces.y, RandomModel.Value());
                bodyA.velocity = new Vector3(Mathf.Sin(angle), Mathf.Cos(angle), 0) * force;
                if (isConfetti)
                {
                    // Two spins, about the z axis and the y axis, each drawn separately.
                    bodyA.AddTorque(Vector3.forward * 100.0f * RandomModel.Range(spinRangeConfetti.x, spinRangeConfetti.y));
                    bodyA.AddTorque(Vector3.up * 100.0f * RandomModel.Range(spinRangeConfetti.x, spinRangeConfetti.y));
                }
            }
            else
            {
                Rigidbody2D bodyB = obj.GetComponent<Rigidbody2D>();
                if (bodyB != null)
                {
                    bodyB.isKinematic = false;
                    bodyB.WakeUp();

                    float angle = (360.0f * Mathf.Deg2Rad) * RandomModel.Value();
                    float force = Mathf.Lerp(forces.x, forces.y, RandomModel.Value());
                    // The Vector3 converts to a Vector2 here, dropping z.
                    bodyB.velocity = new Vector3(Mathf.Sin(angle), Mathf.Cos(angle), 0) * force;
                    if (isConfetti)
                    {
                        bodyB.AddTorque(RandomModel.Range(spinRangeConfetti.x, spinRangeConfetti.y));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Each burst runs from its own delayed coroutine on this component, so all three stop if this
    /// GameObject is deactivated first; with the defaults they fire at 0, 0.5 and 1 s at offsets
    /// (0,0), (-1,1) and (1,2).
    /// </summary>
    public void spawnFireworks(Vector3 startPos, Vector3 direction)
    {
        StartCoroutine(Anim.delay(fireworksDelays.x, () => { FX.instance.spawnBallsOrConfetti(startPos); }));

        StartCoroutine(Anim.delay(fireworksDelays.y, () => 
        {
            Vector3 pos = startPos + new Vector3(-fireworksRange.x, fireworksRange.y, 0);
            FX.instance.spawnBallsOrConfetti(pos);
        }));

        StartCoroutine(Anim.delay(fireworksDelays.z, () =>
        {
            Vector3 pos = startPos + new Vector3(fireworksRange.x, fireworksRange.y * 2.0f, 0);
            FX.instance.spawnBallsOrConfetti(pos);
        }));
    }



    //----------------------------------------------------------------
    //  Unique Implosion Method
    //----------------------------------------------------------------
    private IEnumerator animateImplodeDown(Transform xform, Vector3 toPos)
    {
        // Moves in a straight line from the current position to toPos over implodeTimeMax, with
        // the timer fed by the Player channel so pausing that channel freezes it; the last pass
        // clamps progress to 1 before easing.
        float timeRemain = implodeTimeMax;
        Vector3 p1 = xform.position;
        Vector3 p3 = toPos;

        while (timeRemain > 0.0f)
        {
            timeRemain -= TimeModel.Instance.deltaTime(TimeModel.Channel.Player);
            float pctX = 1.0f - Mathf.Clamp01(timeRemain / implodeTimeMax);
            pctX = Anim.getPct(pctX, 1.0f, implodeXMode);

            xform.position = Vector3.Lerp(p1, p3, pctX);
            yield return null;
        }
    }

    private IEnumerator animateImplodeUp(Transform xform, Vector3 toPos)
    {
        // peakPct is the share of time elapsed when the peak is reached, e.g. 1 - 0.3 / 2 = 0.85
        // with the defaults.
        float timeToPeak = implodeTimeMax - implodeTimePeak;
        float peakPct = 1.0f - Mathf.Clamp01(implodeTimePeak / implodeTimeMax);

        float timeRemain = implodeTimeMax;
        Vector3 p1 = xform.position;
        Vector3 p3 = toPos;

        float offset = RandomModel.Range(implodeRangeVert.x, implodeRangeVert.y);
        // The peak height is the target y plus a random offset, so each ball arcs to its own
        // height.
        Vector3 p2 = new Vector3(Mathf.Lerp(p1.x, p3.x, peakPct), p3.y + offset, p3.z);
        while (timeRemain > 0.0f)
        {
            timeRemain -= TimeModel.Instance.deltaTime(TimeModel.Channel.Player);
            float pctX = 1.0f - Mathf.Clamp01(timeRemain / implodeTimeMax);
            pctX = Anim.getPct(pctX, 1.0f, implodeXMode);

            // x and z always follow pctX from start to target, while y rises toward p2.y until
            // implodeTimePeak seconds remain, e.g. at 1.0 s left pctY = 1 - 0.7 / 1.7 ≈ 0.59 with
            // the defaults.
            if (timeRemain > implodeTimePeak)
            {
                // Animate rise
                float pctY = 1.0f - Mathf.Clamp01((timeRemain - implodeTimePeak) / timeToPeak);
                pctY = Anim.getPct(pctY, 1.0f, implodeRiseMode);
                xform.position = new Vector3(Mathf.Lerp(p1.x, p3.x, pctX), Mathf.Lerp(p1.y, p2.y, pctY), Mathf.Lerp(p1.z, p3.z, pctX));
            }
            else
            {
                // Animate Down
                float pctY = 1.0f - Mathf.Clamp01(timeRemain / implodeTimePeak);
                // pctY runs from 0 at the peak to 1 at the end, e.g. 0.5 with 0.15 s left of a 0.3
                // s fall.
                pctY = Anim.getPct(pctY, 1.0f, implodeFallMode);
                xform.position = new Vector3(Mathf.Lerp(p1.x, p3.x, pctX), Mathf.Lerp(p2.y, p3.y, pctY), Mathf.Lerp(p1.z, p3.z, pctX));
            }
            yield return null;
        }
    }

    private IEnumerator animateImplode(Transform xform, Vector3 toPos)
    {
        // A ball starting above the target takes the straight path, any other takes the arc;
        // either nested routine finishes before the ball is deactivated.
        if (xform.position.y > toPos.y)
        {
            // Should animate "down" only
            yield return animateImplodeDown(xform, toPos);
        }
        else
        {
            // Rise, then Fall
            yield return animateImplodeUp(xform, toPos);
        }
        xform.gameObject.Deactivate();
    }

    /// <summary>
    /// Callers can yield on this to wait implodeTimeMax seconds, the same length as each ball's
    /// animation; the balls themselves move in separate coroutines started on this component.
    /// </summary>
    public IEnumerator spawnBallImplosion(Vector3 pos, Camera cam)
    {
        // Half the world z gap is used as viewport depth, placing the balls halfway between camera
        // and target along z.
        Vector3 camDelta = pos - cam.transform.position;
        for (int i = 0; i < numBalls; ++i)
        {
            GameObject obj = FX.instance.spawnBall(true);
            Transform objTrans = obj.transform;

            // Viewport y of -1 is one full screen height below the bottom edge.
            Vector3 screenPos = new Vector3(RandomModel.Range(implodeRangeHoriz.x, implodeRangeHoriz.y), -1.0f, camDelta.z * 0.5f);
            Vector3 worldPos = cam.ViewportToWorldPoint(screenPos);

            objTrans.position = worldPos;
            objTrans.localScale = Vector3.one * RandomModel.Range(scaleRange.x, scaleRange.y);

            DisableFuse fuse = obj.GetComponent<DisableFuse>();
            // The DisableFuse component is read without a null check, so every spawned ball must
            // have one; animateImplode deactivates the ball itself at the end.
            fuse.stopFuse();

            Rigidbody bodyA = obj.GetComponent<Rigidbody>();
            if (bodyA != null)
            {
                // A kinematic, sleeping body keeps physics from acting against the transform moves
                // made by the coroutine.
                bodyA.isKinematic = true;
                bodyA.Sleep();
            }

            // Every ball's coroutine starts in the same frame, so all of them fly at once.
            StartCoroutine(animateImplode(objTrans, pos));
        }
        yield return new WaitForSeconds(implodeTimeMax);
    }
}
