/*
 * Cycles a set of ColorObstacle targets through a list of color presets over the animation's local
 * time. Each update advances time, and when the computed preset index changes it recolors every
 * target at that index shifted by the target's own offset; the Kill preset deactivates a target
 * instead. getCurrentIndex maps the cycle position to an index into colors through the shared
 * animation mode and curve, with optional reflection.
 */
using System;
using Tether;
using UnityEngine;

[Serializable]
public class ColorCycleTarget
{
    public ColorObstacle obstacle;

    /// <summary>
    /// Shifts this target's preset index with wrap in both directions; e.g. with 4 colors, index 1
    /// and offset -3 give 2.
    /// </summary>
    public int offset;
}

public class ObstacleAnimColorCycle : ObstacleAnimBase
{
    [Header("Color Cycle")]
    public ColorCycleTarget[] targets;

    public ColorModel.Preset[] colors;

    // Impl
    int activeColor = -1;

    //*******************************************************************************************
    // MONO OVERRIDES
    //*******************************************************************************************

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
        if (!enabled) { return; }
        advanceLocalTime();

        if (inRange)
        {
            int newColor = getCurrentIndex();
            if (activeColor != newColor)
            {
                activeColor = newColor;

                foreach (ColorCycleTarget cct in targets)
                {
                    // C# % keeps the sign of the dividend, so the length is added and % taken
                    // again to keep the result in range.
                    int newOffsetColor = ((newColor + cct.offset) % colors.Length + colors.Length) % colors.Length;
                    var preset = colors[newOffsetColor];
                    if (preset == ColorModel.Preset.Kill)
                    {
                        cct.obstacle.gameObject.Deactivate();
                    }
                    else
                    {
                        cct.obstacle.gameObject.Activate();
                        cct.obstacle.colorType = colors[newOffsetColor];
                        cct.obstacle.updateColor();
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
			// Reflection runs every odd whole cycle backwards; e.g. localPeriod 1.25 is cycle 1,
			// so the curve is sampled at 0.75.
			int halfEvens = Mathf.FloorToInt(localPeriod / 1f);
			bool isOddAnim = (halfEvens & 1) == 1;
			pct = isOddAnim ? Anim.getPct((1f - cycleTime), 1f, animMode, animationCurve) : Anim.getPct(cycleTime, 1f, animMode, animationCurve);
		}
		else
		{
			pct = Anim.getPct(cycleTime, 1f, animMode, animationCurve);
		}

        // Clamping below 1 keeps the floor under colors.Length; e.g. 3 colors and pct 1 give
        // 2.9997, which is index 2.
        pct = Mathf.Clamp(pct, 0f, 1f - .0001f);
        return Mathf.FloorToInt(colors.Length * pct);
    }
}
