/*
 * Animates a gradient colour onto UI graphics and sprite renderers while playing. Each frame
 * Update advances a private clock with updateTime, and getOffsetTime shifts that time by a
 * fraction of the period. Anim.getPct turns the result into a position along the gradient, and
 * setAllColors writes the sampled colour to every non-null target. setAlpha can pin the alpha
 * afterwards without losing the gradient colour.
 */
using Tether;
using UnityEngine;
using UnityEngine.UI;

public class AnimAutoColorGradient : AnimAutoBase
{
	[Header("Objects to Color")]
	public Graphic[] graphics;
	public SpriteRenderer[] sprites;

	[Header("Color Gradient")]
	public Gradient gradient;

	[Header("Animation Parameters")]
	public float animPeriod = 1;
	public Anim.Modes animMode = Anim.Modes.Linear;
	public float animPeriodOffset;
	public AnimationCurve customCurve;
	public bool animReflected;
	/// <summary>
	/// True while the clock runs backward in reflected mode; play clears it.
	/// </summary>
	bool animReverse;
	bool useAlphaOverride = false;
	float forceAlpha = 1;

	float localTime;

	Color lastColor;

	public override void play ()
	{
		base.play ();
		localTime = 0;
		animReverse = false;
	}

	// Update is called once per frame
	void Update ()
	{
		if (!playing) { return; }

		updateTime ();
		updateColor ();
	}

	void updateTime ()
	{
		// Ping-pong clock. With animPeriod 1 and localTime 0.9, a 0.2 step gives 1.1, which folds
		// back to 0.9 and turns the clock backward. Going back past 0 bounces forward when
		// looping, otherwise it stops. Without reflection, localTime keeps growing while looping
		// and getOffsetTime wraps it.
		if (animReverse)
		{
			localTime -= TimeModel.Instance.deltaTime (timeChannel);
			if (localTime <= 0)
			{
				if (looping)
				{
					localTime = -localTime;
					animReverse = false;
				}
				else
				{
					stop ();
				}
			}
		}
		else
		{
			localTime += TimeModel.Instance.deltaTime (timeChannel);
			if (localTime >= animPeriod)
			{
				if (animReflected)
				{
					localTime = animPeriod - (localTime - animPeriod);
					animReverse = true;
				}
				else if (!looping)
				{
					stop ();
				}
			}
		}
	}

	float getOffsetTime ()
	{
		float result = localTime;

		// animPeriodOffset is a fraction of the period, so period 2 and offset 0.25 shift by 0.5.
		// Forward time 1.8 then becomes 2.3, which folds to 1.7 when reflected or wraps to 0.3
		// otherwise.
		float offsetTime = animPeriod * animPeriodOffset;

		if (animReverse)
		{
			result -= offsetTime;

			if (result <= 0)
			{
				result = -result;
			}
		}
		else
		{
			result += offsetTime;

			if (result >= animPeriod)
			{
				if (animReflected)
				{
					result = animPeriod - (result - animPeriod);
				}
				else
				{
					result = result % animPeriod;
				}
			}
		}

		return result;
	}

	void updateColor ()
	{
		float lerpTime = getOffsetTime ();
		var pct = Anim.getPct (lerpTime, animPeriod, animMode, customCurve);

		var color = gradient.Evaluate (pct);

		setAllColors (color);
	}

	void setAllColors (Color color)
	{
		// Stored before the alpha override so setAlpha can reapply the unmodified gradient colour.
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
		// Once set, the override stays on for every later frame; nothing in this class turns it
		// off.
		useAlphaOverride = true;
		forceAlpha = newAlpha;
		setAllColors (lastColor);
	}
}
