using UnityEngine;
using UnityEngine.UI;
using Tether;

/// <summary>
/// Power meter: a bottom-anchored fill bar whose height and icon position follow a 0..1 value, with
/// a layout for 1, 2 or 3 steps.
/// </summary>
public class GameTimerViewPhoenix : MonoBehaviour
{
	// Native
	public RectTransform pip1;
	public RectTransform pip2;
	public Image powerSlider;
	public Image phoenixActive;
	public Image collectFlash;
	public AnimAutoPulse collectFlashPulse;
	public Transform sliderIcon;
	public RectTransform outerParent;
	// Timer values assigned per fireball layout
	[Header("1 Fireball layout")]
	public float sliderHeightMax_1Ball;
	public Vector3 iconPosMin_1Ball;
	[Header("2 Fireball layout")]
	public float sliderHeightMax_2Ball;
	public Vector3 iconPosMin_2Ball;
	[Header("3 Fireball layout (default)")]
	public float sliderHeightMax;
	public Vector3 iconPosMin;
	public Vector3 iconPosMax;
	
	// Misc tuning
	public Vector3 stepWidth = new Vector3(100f, 125f, 150f);
	public Vector3 stepHeight = new Vector3(100f, 125f, 150f);
	public float animTimeRaise = 0.5f;
	public float animTimeLower = 0.2f;
	public Anim.Modes animModeRaise = Anim.Modes.EaseOut;
	public Anim.Modes animModeLower = Anim.Modes.EaseIn;
	private float sliderPos = 0f;
	private bool defaultLayoutKept = false;				// Has the 3 fireball layout been kept below?
	private float sliderHeightMax_3Ball;
	private Vector3 iconPosMin_3Ball;
	private Vector2 pip1AnchorMin_3Ball;
	private Vector2 pip1AnchorMax_3Ball;
	
	// Assign the number of fireball steps and reorient size per the given number
	public void configureSteps(int newSteps)
	{
		// Keep the default (3 fireball) layout before a smaller one overwrites it
		if (!this.defaultLayoutKept)
		{
			this.defaultLayoutKept = true;
			this.sliderHeightMax_3Ball = this.sliderHeightMax;
			this.iconPosMin_3Ball = this.iconPosMin;
			this.pip1AnchorMin_3Ball = this.pip1.anchorMin;
			this.pip1AnchorMax_3Ball = this.pip1.anchorMax;
		}

		// Do different things depending on desired step amount
		if (newSteps <= 1)
		{
			// Hide all
			this.pip1.gameObject.Deactivate();
			this.pip2.gameObject.Deactivate();

			// Assign slider stats
			this.sliderHeightMax = this.sliderHeightMax_1Ball;
			this.iconPosMin = this.iconPosMin_1Ball;
		
			// Resize object
			this.outerParent.sizeDelta = new Vector2(this.stepWidth.x, this.stepHeight.x);
		}
		else if (newSteps == 2)
		{
			// Hide 3rd
			this.pip2.gameObject.Deactivate();
			
			// Show 1st
			this.pip1.gameObject.Activate();

			// Position at ctr manually since offsets are extreme
			this.pip1.anchorMin = Vector2.one * 0.5f;
			this.pip1.anchorMax = Vector2.one * 0.5f;

			// Assign slider stats
			this.sliderHeightMax = this.sliderHeightMax_2Ball;
			this.iconPosMin = this.iconPosMin_2Ball;

			// Resize object
			this.outerParent.sizeDelta = new Vector2(this.stepWidth.y, this.stepHeight.y);
		}
		else
		{
			// Show both
			this.pip1.gameObject.Activate();
			this.pip2.gameObject.Activate();
			this.pip1.anchorMin = this.pip1AnchorMin_3Ball;
			this.pip1.anchorMax = this.pip1AnchorMax_3Ball;

			// Assign slider stats
			this.sliderHeightMax = this.sliderHeightMax_3Ball;
			this.iconPosMin = this.iconPosMin_3Ball;

			// Resize object
			this.outerParent.sizeDelta = new Vector2(this.stepWidth.z, this.stepHeight.z);
		}
		
		// Reset slider position to zero
		this.setSlidersToPos(0f);
	}
	
	// Signals
	public void reset()
	{
		// Stop a running setPower animation, then reset power meter slider position
		this.StopAllCoroutines();
		this.setSlidersToPos(0f);

		// Reset transient slider visuals
		this.phoenixActive.gameObject.Deactivate();
		this.collectFlashPulse.stop();
	}
	public void flashThing()
	{
		this.collectFlashPulse.play();
	}
	public void setPower(float powerPct, bool animated)
	{
		// Stop existing animations
		this.StopAllCoroutines();
		
		// Force update if not animated
		if (animated)
		{
			// Setup interpolation
			float pctStart = this.sliderPos;
			float pctEnd = powerPct;
			
			// Determine which direction we're traveling, and set animation time.
			// This way we can set different animation times for filling/draining power
			float time;
			Anim.Modes mode;
			if (powerPct > this.sliderPos)
			{
				time = this.animTimeRaise;
				mode = this.animModeRaise;
			}
			else
			{
				time = this.animTimeLower;
				mode = this.animModeLower;
			}
			
			// Animate
			StartCoroutine(Anim.interp(time, 0f, mode, new System.Action<float>((pct) =>
			{
				// Update sliders
				float pos = Mathf.Lerp(pctStart, pctEnd, pct);
				this.setSlidersToPos(pos);
			}), null, null));
		}
		else
		{
			this.setSlidersToPos(powerPct);
		}
	}
	private void setSlidersToPos(float newPos)
	{
		// Update display position
		this.sliderPos = newPos;
		
		// Setting to bottom-stretch (0 - 1,  0 - Yval)
		float diffY = this.sliderPos * this.sliderHeightMax;
		// Fill height is pos × max; for example 0.5 with max 300 gives 150.
		this.powerSlider.rectTransform.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Bottom, 0f, diffY);

		// Move icon
		this.sliderIcon.localPosition = Vector3.Lerp(this.iconPosMin, this.iconPosMax, this.sliderPos);
	}
	public void setPhoenixActive()
	{
		this.phoenixActive.gameObject.Activate();
	}
	public void setPhoenixInactive()
	{
		this.phoenixActive.gameObject.Deactivate();
	}
}
