/*
 * Cycles UI graphics and sprites through a list of colours, holding each for solidTime and
 * blending to the next over blendTime. Start derives stepTime and totalTime from those two times
 * and the colour count, so both are valid only after Start. While playing, Update either advances
 * localTime by controlSpeed and maps it through getColorForTime, or, with useGlobalTime, blends
 * the first two colours from load-relative time via lerpColor. setAllColors writes each result and
 * remembers it for setAlpha.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Tether
{
public class AnimAutoColorCycle : AnimAutoBase
{
	public float solidTime = 0.1f;
	public float blendTime = 0.3f;
	public Anim.Modes blendMode = Anim.Modes.Linear;
	private float forceAlpha = 1;
	public Graphic[] graphics;
	public SpriteRenderer[] sprites;
	GameObject activeImage;

	int colorIndex;
	public bool useGlobalTime;
	public float periodOffsetTime;
	public AnimationCurve customCurve;

	public Color[] colors;

	Color lastColor;
	/// <summary>
	/// Index of the colour shown first; Start turns it into a time offset.
	/// </summary>
	public int startIndex;
	bool useAlphaOverride = false;

	// Use this for initialization
	void Start ()
	{
		colorIndex = startIndex;
		// Skips the initial colour when startIndex is beyond the array.
		if (colorIndex <= colors.Length - 1)
		{
			setAllColors (colors [colorIndex]);
		}

		localTime = 0;
		// E.g. solidTime 0.1 and blendTime 0.3 give a step of 0.4. With 3 colours the cycle lasts
		// 1.2, and startIndex 2 gives an offset of 0.8.
		stepTime = solidTime + blendTime;
		totalTime = stepTime * colors.Length;

		if (startIndex > 0)
		{
			periodOffsetTime = startIndex * stepTime;
		}
	}

	float localTime;
	float stepTime;
	float totalTime;

	// Update is called once per frame
	void Update ()
	{
		if (!playing) { return; }

		if (useGlobalTime)
		{
			updateColorGlobal ();
		}
		else
		{
			updateColors ();
		}
	}

	public override void reset ()
	{
		base.reset ();
		localTime = 0;
		colorIndex = startIndex;
	}

	void updateColorGlobal ()
	{
		if (colors.Length < 2)
		{
			setAllColors (colors [0]);
			return;
		}

		updateTime (blendTime, true);

		// In this mode only colors[0] and colors[1] are used, blending back and forth between
		// them.
		var color = lerpColor (blendTime, blendMode, true, colors [0], colors [1], periodOffsetTime);
		setAllColors (color);

		// handle sequence end
		if (localTime >= blendTime)
		{
			stop ();
		}
	}

	protected Color lerpColor (float period, Anim.Modes mode, bool reflected, Color minVec, Color maxVec, float periodOffset = 0)
	{
		// Loop length and loop time are both scaled by speed, so pct depends only on (timeNow +
		// periodOffset) / period. The sign of controlSpeed only chooses the direction further
		// down.
		float speed = Mathf.Abs (controlSpeed);
		float loopDuration = speed * period;

		float timeNow = TimeModel.Instance.timeSinceLoad (timeChannel) - startTime;

		float loopTime = speed * (timeNow + periodOffset);
		float mod = loopTime % loopDuration;

		float pct;
		if (reflected)
		{
			// Odd loop counts run backward. With period 0.3 and 0.45 elapsed, the iteration is 1
			// and mod is 0.15, so getPct receives 0.3 - 0.15.
			int iter = Mathf.FloorToInt (loopTime / loopDuration);
			if ((iter & 1) == 1)
			{
				pct = Anim.getPct (loopDuration - mod, loopDuration, mode);
			}
			else
			{
				pct = Anim.getPct (mod, loopDuration, mode);
			}
		}
		else
		{
			pct = Anim.getPct (mod, loopDuration, mode);
		}

		Color result;

		// A negative speed swaps the end colours, so the blend plays in reverse.
		if (controlSpeed < 0)
		{
			result = Color.LerpUnclamped (maxVec, minVec, pct);
		}
		else
		{
			result = Color.LerpUnclamped (minVec, maxVec, pct);
		}

		return result;
	}

	void updateColors ()
	{
		if (colors.Length <= 0)
		{
			return;
		}

		if (colors.Length < 2)
		{
			setAllColors (colors [0]);
			return;
		}

		// A negative controlSpeed runs the cycle backward; getColorForTime handles the negative
		// time.
		localTime += controlSpeed * TimeModel.Instance.deltaTime (timeChannel);

		var result = getColorForTime (localTime + periodOffsetTime);
		setAllColors (result);

		// handle sequence end
		if (localTime >= totalTime)
		{
			// A non-looping cycle rewinds to 0 and stops. A looping one keeps the remainder so no
			// time is lost, e.g. 1.25 of a 1.2 cycle becomes 0.05.
			if (!looping)
			{
				localTime = 0;
				stop ();
			}
			else
			{
				localTime = localTime % totalTime;
			}
		}
	}

	Color getColorForTime (float timeNowIn)
	{
		// handle custom curve
		if (blendMode == Anim.Modes.CustomCurve && customCurve != null)
		{
			// A custom curve remaps time across the whole cycle, not within each blend.
			float newCustomPct = Anim.getPct (timeNowIn, totalTime, blendMode, customCurve);
			timeNowIn = newCustomPct * totalTime;
		}

		// get current color index
		float newtimeNow = timeNowIn % totalTime;
		// C# % keeps the sign, so negative time gives a negative index, which the next line clamps
		// to 0.
		int newIndex = Mathf.FloorToInt (newtimeNow / stepTime) % colors.Length;

		// handle negative time
		if (newIndex < 0) { newIndex = 0; }

		// calc local color index time
		float colorStart = newIndex * stepTime;
		// With step 0.4 and solid 0.1, time 0.95 gives index 2 and colorTime 0.15, so blending has
		// started.
		float colorTime = newtimeNow - colorStart;

		// using 'solid' part
		if (colorTime < solidTime)
		{
			return colors [newIndex];
		}

		// handle end
		int colorIndexAfter = (newIndex + 1) % colors.Length;

		// The blend fraction runs 0–1 across blendTime: 0.15 into the step is 0.05 into the blend,
		// one sixth of 0.3. The last colour blends into colors[0].
		float blendPct = Mathf.Clamp01 ((colorTime - solidTime) / blendTime);
		float blendPctResult = Anim.getPct (blendPct, 1, blendMode);
		var aColor = Color.Lerp (colors [newIndex], colors [colorIndexAfter], blendPctResult);
		return aColor;
	}

	void setAllColors (Color color)
	{
		// Kept before the alpha override so setAlpha can reapply the true colour.
		lastColor = color;

		if (useAlphaOverride)
		{
			color = Colors.alpha (color, forceAlpha);
		}

		// set all UI graphics
		if (null != graphics)
		{
			foreach (var g in graphics)
			{
				if (null != g)
				{
					g.color = color;
				}
			}
		}

		// set sprites
		if (null != sprites)
		{
			foreach (var s in sprites)
			{
				if (null != s) { s.color = color; }
			}
		}
	}

	public void setAlpha (float newAlpha)
	{
		// The override stays on for all later colours; nothing in this class clears it.
		useAlphaOverride = true;
		forceAlpha = newAlpha;
		setAllColors (lastColor);
	}
}
}
