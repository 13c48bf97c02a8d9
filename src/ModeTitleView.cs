/*
 * Shows a mode title one letter per slot beside a three-digit level, and fades it out. show and
 * unhide set full alpha and cancel any running fade; hide clears the visible flag at once and,
 * when animated, waits fadeDelay, fades over fadeTime, then deactivates the object.
 */
using UnityEngine;
using UnityEngine.UI;
using Tether;

public class ModeTitleView : MonoBehaviour
{
	// Configuration values
	public bool setTitleName = true;
	public float fadeDelay = 1f;
	public float fadeTime = 0.5f;

	// Graphics
	public Text[] letters;
	public Text[] digits;
	public SpriteRenderer[] sprites;

	// Misc
	private bool hasShown = false;
	private AnimAutoColorCycle[] colorCyclers = null;

	public void show(string title, int level)
	{
		this.hasShown = true;
		StopAllCoroutines();

		// Set level digits
		string info = Formatter.padLeft(level+1, 3);
		// The digits take the first three characters of Formatter.padLeft(level+1, 3), so a
		// zero-based level is shown one-based.
		this.digits[0].text = info[0].ToString();
		this.digits[1].text = info[1].ToString();
		this.digits[2].text = info[2].ToString();

		// Set mode name
		if (setTitleName && (this.letters != null))
		{
			// Each character needs its own letter slot, so the title must be no longer than
			// letters; unused slots are hidden below.
			int count = title.Length;

			// Enable slots as needed, assign letter
			for (int i = 0; i < count; i++)
			{
				this.letters[i].gameObject.Activate();
				this.letters[i].text = title[i].ToString();
			}

			// Disable unused slots
			for (int i = count; i < this.letters.Length; i++)
			{
				this.letters[i].gameObject.Deactivate();
			}
		}

		// Collect color cycle objects
		this.colorCyclers = this.gameObject.GetComponentsInChildren<AnimAutoColorCycle>();
		// The color cyclers are gathered after the letter slots are switched on, so the cyclers of
		// newly shown letters also receive this alpha.
		this.setAlpha(1f);
	}
	public bool isVisible()
	{
		return this.hasShown;
	}
	public void unhide()
	{
		this.hasShown = true;
		StopAllCoroutines();
		this.setAlpha(1f);
	}
	public void hide(bool animated)
	{
		// isVisible turns false at once, even while an animated fade is still running.
		this.hasShown = false;

		// Check animate
		if (animated)
		{
			// Animate transparency
			StartCoroutine(Anim.interp(fadeTime, fadeDelay, Anim.Modes.Linear, new System.Action<float>((pct) =>
			{
				// Set alpha
				this.setAlpha(1f - pct);
			}), null, new System.Action(() =>
			{
				// Make invisible
				this.gameObject.Deactivate();
			}))
			);
		}
		else
		{
			this.gameObject.Deactivate();
		}
	}
	private void setAlpha(float alpha)
	{
		for (int i = 0; i < this.letters.Length; i++)
		{
			if (this.letters[i] != null)
			{
				this.letters[i].color = Colors.alpha(this.letters[i].color, alpha);
			}
		}
		for (int i = 0; i < this.digits.Length; i++)
		{
			if (this.digits[i] != null)
			{
				this.digits[i].color = Colors.alpha(this.digits[i].color, alpha);
			}
		}
		for (int i = 0; i < this.sprites.Length; i++)
		{
			this.sprites[i].color = Colors.alpha(this.sprites[i].color, alpha);
		}

		// Cycle cyclers
		if (this.colorCyclers != null)
		{
			for (int i = 0; i < this.colorCyclers.Length; i++)
			{
				if (this.colorCyclers[i] != null)
				{
					this.colorCyclers[i].setAlpha(alpha);
				}
			}
		}
	}
}
