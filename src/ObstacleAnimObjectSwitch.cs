/*
 * Shows one of toggleObjects at a time and picks the index from the animation cycle position,
 * giving each object an equal share of the cycle percentage. Updates advance time and switch
 * objects only when the index changes; with leaveActive set, objects that have been shown stay on.
 * reset, when out of range, sets the layout back to only the first object shown.
 */
using UnityEngine;
using Tether;

public class ObstacleAnimObjectSwitch : ObstacleAnimBase
{
	public GameObject[] toggleObjects;
    public bool leaveActive = false;

    /// <summary>
    /// -1 matches no index, so the first in-range update always switches.
    /// </summary>
    int activeObject = -1;

    public override void reset()
    {
        base.reset();
        if (!inRange)
        {
            inRange = true;

            // Putting activeObject back to -1 makes the next in-range update reapply the current
            // index.
            activeObject = -1;
            // Starts at 1 because index 0 is activated below, so all objects except the first are
            // hidden.
            for (int i = 1; i < toggleObjects.Length; ++i)
            {
                toggleObjects[i].Deactivate();
            }

            if (toggleObjects.Length > 0)
            {
                toggleObjects[0].Activate();
            }

            inRange = false;
        }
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

        if (inRange)
        {
            int newObject = getCurrentIndex();
            if (activeObject != newObject)
            {
                activeObject = newObject;
                for (int i = 0; i < toggleObjects.Length; ++i)
                {
                    if (newObject == i)
                    {
                        if (toggleObjects[i] != null)
                            toggleObjects[i].Activate();
                    }
                    else
                    {
                        // With leaveActive the other objects are never turned off here, so shown
                        // objects accumulate over the cycle.
                        if (!leaveActive)
                        {
                            if (toggleObjects[i] != null)
                                toggleObjects[i].Deactivate();
                        }
                    }
                }
            }
        }
    }

    private int getCurrentIndex()
    {
        float localPeriod = this.curLocalTime + this.cycleTimeOffset;
        float cycleTime = looping ? Mathf.Abs(localPeriod % 1f) : Mathf.Clamp(localPeriod, 0f, 1f - .0001f);
        float pct;

        if (animReflected)
        {
            int halfEvens = Mathf.FloorToInt(localPeriod / 1f);
            bool isOddAnim = (halfEvens & 1) == 1;
            pct = isOddAnim ? Anim.getPct((1f - cycleTime), 1f, animMode, animationCurve) : Anim.getPct(cycleTime, 1f, animMode, animationCurve);
        }
        else
        {
            pct = Anim.getPct(cycleTime, 1f, animMode, animationCurve);
        }

        // clamp to slightly less than one, otherwise we get to toggledObjects.Length which is out of bounds
        // Ensures the mapping is [0 ... toggleObjects.Length)
        pct = Mathf.Clamp(pct, 0f, 1f - .0001f);
        // e.g. 3 objects and pct 0.5 give index 1.
        return Mathf.FloorToInt(toggleObjects.Length * pct);
    }
}
