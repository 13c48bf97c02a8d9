/*
 * Plays one pulse that lerps sprite and UI colours from colorMin to colorMax and the uniform scale
 * from scaleMinMax.x to scaleMinMax.y, then snaps back. play restarts the updateAnim coroutine,
 * stop halts it, and reset sets colour and scale to their minimum. Preset colour slots can be
 * refreshed from ColorModel through updateColor or adoptColor.
 */
using System.Collections;
using Tether;
using UnityEngine;
using UnityEngine.UI;

public class AnimAutoPulse : AnimAutoBase, IColorControl
{
	public ColorModel.Preset colorTypeMin;
	public ColorModel.Preset colorTypeMax;

	public float animTime = 1;
	public Anim.Modes animMode = Anim.Modes.Linear;
	public Color colorMin = Colors.white (1);
	public Color colorMax = Colors.white (1);
	public Vector2 scaleMinMax = Vector2.one;
	public AnimationCurve animCurve;

	public SpriteRenderer[] sprites;
	public Graphic[] graphics;

	float localTime;

	// Use this for initialization
	void Start ()
	{
		reset ();
	}

	public override void play ()
	{
		base.play ();
		// Stopping first means calling play mid-pulse restarts from the beginning instead of
		// running two coroutines at once.
		StopAllCoroutines ();
		StartCoroutine (updateAnim ());
	}

	public override void stop ()
	{
		base.stop ();
		StopAllCoroutines ();
	}

	public void updateColor ()
	{
		if (colorTypeMin != ColorModel.Preset.Custom)
		{
			var color = ColorModel.getColor (colorTypeMin);
			// The preset supplies the RGB, while the alpha already set on colorMin is kept.
			colorMin = Colors.alpha (color, colorMin.a);
		}

		if (colorTypeMax != ColorModel.Preset.Custom)
		{
			var color = ColorModel.getColor (colorTypeMax);
			colorMax = Colors.alpha (color, colorMax.a);
		}

		reset ();
	}

	public void adoptColor (ColorModel.Preset newType)
	{
		// Slots set to Custom keep their own colour; only preset slots take the new preset.
		if (colorTypeMin != ColorModel.Preset.Custom)
		{
			colorTypeMin = newType;
		}

		if (colorTypeMax != ColorModel.Preset.Custom)
		{
			colorTypeMax = newType;
		}

		updateColor ();
	}

	IEnumerator updateAnim ()
	{
		localTime = 0;
		reset ();

		while (localTime < animTime)
		{
			// Yields before advancing time, so the first frame after play still shows the reset
			// state.
			yield return null;
			localTime += TimeModel.Instance.deltaTime (timeChannel);

			var pct = Anim.getPct (localTime, animTime, animMode, animCurve);
			setAllColors (Color.LerpUnclamped (colorMin, colorMax, pct));
			// With scaleMinMax (1, 1.2) and pct 0.5, the scale is 1.1 on every axis.
			mTransform.localScale = Vector3.one * Mathf.LerpUnclamped(scaleMinMax.x, scaleMinMax.y, pct);
		}

		// Holds the final frame once before returning to the minimum colour and scale.
		yield return null;
		reset ();
	}

	public override void reset ()
	{
		base.reset ();
		setAllColors (colorMin);
		mTransform.localScale = Vector3.one * scaleMinMax.x;
	}

	void setAllColors (Color newColor)
	{
		for (int i = 0; i < sprites.Length; i++)
		{
			if (sprites[i] != null)
			{
				sprites[i].color = newColor;
			}
		}

		for (int i = 0; i < graphics.Length; i++)
		{
			if (graphics[i] != null)
			{
				graphics[i].color = newColor;
			}
		}
	}
}
