/*
 * Shows two rows of score targets, one for the player and one for the AI, colored per win color,
 * and marks each as hit or missed with particle highlights. The rows are placed in UI space over
 * two world points projected through the 3D and UI cameras. show sizes the per-slot hit flags and
 * stores the highlight recolor components, so it runs before setHit, showNonScoringHit or reset.
 * The AI row is filled in reverse through getAISlot.
 */
using UnityEngine;
using UnityEngine.UI;
using Tether;

public class GameTimerViewRebound : MonoBehaviour
{
	[Header("Current score status")]
	public GameObject[] scoreTargetPlayer;
	public Image[] scoreTargetPlayerLeft;
	public Image[] scoreTargetPlayerRight;
	public GameObject[] scoreTargetAI;
	public Image[] scoreTargetAILeft;
	public Image[] scoreTargetAIRight;
	/// <summary>
	/// Per-slot hit flags: 1 after a hit or non-scoring hit, 0 after show or reset; the AI array
	/// uses reversed slots.
	/// </summary>
	private int[] scoreCountPlayer;
	private int[] scoreCountAI;
	
	[Header("Score highlight FX")]
	public GameObject scoreHighlightHit;
	public GameObject scoreHighlightMiss;
	private ParticleSystemRecolor[] recolorHits;
	private ParticleSystemRecolor[] recolorMiss;

	[Header("Scene-based placement parameters")]
	public GameObject scoreParentPlayer;
	public GameObject scoreParentAI;
	public Vector3 worldPosPlayer;
	public Vector3 worldPosAI;
	public Camera camUI;
	public Camera cam3D;

	[Header("Procedural scaling based on hit/miss state")]
	public float ballScaleHit = 1f;
	public float ballScaleMiss = 0.5f;
	public float ballAlphaMiss = 0.5f;

    // Internal helper for positioning
	private Vector3 getUIPosForScreen(Vector3 screenPos)
	{
		// Casts a ray from the UI camera through the screen point onto a plane facing back through
		// this object's position, giving the UI-layer point under that pixel. Without a UI camera,
		// or if the ray misses the plane, the result is the origin.
		if (this.camUI != null)
		{
			Ray r = this.camUI.ScreenPointToRay(screenPos);
	        Plane hPlane = new Plane(Vector3.back, this.transform.position);
	        float distance = 0;
	        if (hPlane.Raycast(r, out distance)) 
			{
				return r.GetPoint(distance);
	        }
		}
		return Vector3.zero;
	}

	// Signals
	public void setAnchors()
	{
		// Get UI camera
		if (this.camUI == null)
		{
			// Cameras are looked up by tag only while the field is empty, so ones set in the
			// inspector are kept.
			GameObject camGo = GameObject.FindGameObjectWithTag("UI Camera");
			if (camGo != null)
			{
				camUI = camGo.GetComponent<Camera>();
			}
		}
		if (this.cam3D == null)
		{
			GameObject camGo = GameObject.FindGameObjectWithTag("MainCamera");
			if (camGo != null)
			{
				cam3D = camGo.GetComponent<Camera>();
			}
		}
	}
	public void updateAnchors()
	{
		// Get UI camera
		this.setAnchors();
		// Placement needs both cameras; if either lookup failed, the score parents stay where they
		// are.
		if ((this.camUI == null) ||
		    (this.cam3D == null))
		{
			return;
		}

		// Place objects
		this.scoreParentPlayer.transform.position = this.getUIPosForScreen(this.cam3D.WorldToScreenPoint(this.worldPosPlayer));
		// Each world anchor goes through the 3D camera to a screen point and back onto the UI
		// plane, so the score groups sit over those world spots.
		this.scoreParentAI.transform.position = this.getUIPosForScreen(this.cam3D.WorldToScreenPoint(this.worldPosAI));
	}
	private int getAISlot(int which)
	{
		// Maps a color index to the AI row in reverse: with three colors, index 0 gives slot 2 and
		// index 2 gives slot 0. It reads scoreCountAI, so it is only valid after show.
		return (scoreCountAI.Length - (which+1));
	}
	public void show(ColorModel.Preset[] winColors)
	{
		// Initialize hit counts
		// @note AI slots are enumerated in reverse
		this.scoreCountPlayer = new int[winColors.Length];
		this.scoreCountAI = new int[winColors.Length];
		for (int i = 0; i < winColors.Length; i++)
		{
			this.scoreCountPlayer[i] = 0;
			this.scoreCountAI[i] = 0;
		}
		
		// Make all required visible
		for (int i = 0; i < winColors.Length; i++)
		{
			// Configure colors
			Color cL;
			Color cR;
			// Black and Random have no single color, so those targets are split blue on the left
			// and gold on the right; other presets color both halves alike.
			if ((winColors[i] == ColorModel.Preset.Black) ||
			    (winColors[i] == ColorModel.Preset.Random))
			{
				cL = ColorModel.getColor(ColorModel.Preset.Blue);
				cR = ColorModel.getColor(ColorModel.Preset.Gold);
			}
			else
			{
				cL = ColorModel.getColor(winColors[i]);
				cR = cL;
			}
			
			if (i < this.scoreTargetPlayer.Length)
			{
				// Make player side visible
				this.scoreTargetPlayer[i].gameObject.Activate();
				
				// Color
				this.scoreTargetPlayerLeft[i].color = cL;
				this.scoreTargetPlayerRight[i].color = cR;
				
				// Hide
				this.setMiss(this.scoreTargetPlayer[i], this.scoreTargetPlayerLeft[i], this.scoreTargetPlayerRight[i]);
			}
			
			int j = getAISlot(i);
			if (j < this.scoreTargetAI.Length)
			{
				// Make AI side visible
				this.scoreTargetAI[j].gameObject.Activate();
				
				// Color
				this.scoreTargetAILeft[j].color = cL;
				this.scoreTargetAIRight[j].color = cR;
				
				// Hide
				this.setMiss(this.scoreTargetAI[j], this.scoreTargetAILeft[j], this.scoreTargetAIRight[j]);
			}
		}
		
		// Make all unneeded invisible
		for (int i = winColors.Length; i < this.scoreTargetPlayer.Length; i++)
		{
			// Targets past the color count are hidden on both rows; the loop is bounded by the
			// player row, so the AI row is checked separately in case it is shorter.
			if (i < this.scoreTargetAI.Length)
			{
				this.scoreTargetAI[i].gameObject.Deactivate();
			}
			this.scoreTargetPlayer[i].gameObject.Deactivate();
		}

		// Make highlight invisible
		if (this.scoreHighlightHit != null)
		{
			this.scoreHighlightHit.Deactivate();
			// The highlights stay hidden until a hit places them; their recolor components are
			// stored for setHit and showNonScoringHit.
			this.recolorHits = this.scoreHighlightHit.GetComponentsInChildren<ParticleSystemRecolor>();
		}
		if (this.scoreHighlightMiss != null)
		{
			this.scoreHighlightMiss.Deactivate();
			this.recolorMiss = this.scoreHighlightMiss.GetComponentsInChildren<ParticleSystemRecolor>();
		}
	}
	private void setHit(GameObject parent, Image imgL, Image imgR, bool animated, Color newColor)
	{
		// An animated hit tints and moves the hit highlight onto the target, then springs the
		// target's scale from 0 to ballScaleHit over 0.666 seconds; otherwise the final scale is
		// set at once.
		if (animated)
		{
			// Show highlight
			if (this.scoreHighlightHit != null)
			{
				if (this.recolorHits != null)
				{
					for (int i = 0; i < this.recolorHits.Length; i++)
					{
						if (this.recolorHits[i] != null)
						{
							this.recolorHits[i].setNewColor(newColor);
						}
					}
				}
				this.scoreHighlightHit.transform.position = parent.transform.position;
				this.scoreHighlightHit.Activate();
			}
			
			// Animate scale in
			const float bounceTime = 0.666f;
			Anim.Modes bounceMode = Anim.Modes.Spring;
			// Scales in from 0 with a spring
			StartCoroutine(Anim.scale(parent.transform, 0f, this.ballScaleHit, bounceTime, 0f, bounceMode));
		}
		else
		{
			parent.transform.localScale = Vector3.one * this.ballScaleHit;
		}
		// Alpha returns to full in both paths, undoing the dimming from setMiss.
		imgL.color = Colors.alpha(imgL.color, 1f);
		imgR.color = Colors.alpha(imgR.color, 1f);
	}
	private void setMiss(GameObject parent, Image imgL, Image imgR)
	{
		parent.transform.localScale = Vector3.one * this.ballScaleMiss;
		imgL.color = Colors.alpha(imgL.color, this.ballAlphaMiss);
		imgR.color = Colors.alpha(imgR.color, this.ballAlphaMiss);
	}
	public void setHit(int slot, bool goalPlayer, bool animated, Color newColor)
	{
		if (goalPlayer)
		{
			// Slots outside the current color count or the target objects are ignored rather than throwing.
			if ((slot < this.scoreCountPlayer.Length) && (slot < this.scoreTargetPlayer.Length))
			{
				// The flag records that the slot was hit, not how often; a repeat hit leaves it at
				// 1.
				this.scoreCountPlayer[slot] = 1;
				this.setHit(this.scoreTargetPlayer[slot], this.scoreTargetPlayerLeft[slot], this.scoreTargetPlayerRight[slot], animated, newColor);
			}
		}
		else
		{
			// AI slots are reversed first: with three colors, slot 0 marks AI target 2.
			if ((slot < this.scoreCountAI.Length) && (getAISlot(slot) < this.scoreTargetAI.Length))
			{
				int j = getAISlot(slot);
				this.scoreCountAI[j] = 1;
				this.setHit(this.scoreTargetAI[j], this.scoreTargetAILeft[j], this.scoreTargetAIRight[j], animated, newColor);
			}
		}
	}
	public void showNonScoringHit(int slot, bool goalPlayer, Color newColor)
	{
		// Without a miss highlight nothing happens, not even the slot flag below.
		if (this.scoreHighlightMiss == null)
		{
			return;
		}

		// Update color
		if (this.recolorMiss != null)
		{
			for (int i = 0; i < this.recolorMiss.Length; i++)
			{
				if (this.recolorMiss[i] != null)
				{
					this.recolorMiss[i].setNewColor(newColor);
				}
			}
		}

		// Find object to which we should position
		Transform moveTo = null;
		if (goalPlayer)
		{
			if ((slot < this.scoreCountPlayer.Length) && (slot < this.scoreTargetPlayer.Length))
			{
				// A non-scoring hit still sets the slot flag, as setHit does.
				this.scoreCountPlayer[slot] = 1;
				moveTo = this.scoreTargetPlayer[slot].transform;
			}
		}
		else
		{
			if ((slot < this.scoreCountAI.Length) && (getAISlot(slot) < this.scoreTargetAI.Length))
			{
				int j = getAISlot(slot);
				this.scoreCountAI[j] = 1;
				moveTo = this.scoreTargetAI[j].transform;
			}
		}
		// The highlight moves and shows only when the slot resolved to a target; otherwise it
		// keeps its last place.
		if (moveTo != null)
		{
			this.scoreHighlightMiss.transform.position = moveTo.position;
			this.scoreHighlightMiss.Activate();
		}
	}
	/// <summary>
	/// Undoes hide by reactivating the root, then returns every target to its miss state with fresh
	/// colors and cleared flags. It writes into the arrays show allocated without resizing them, so
	/// the color list should be no longer than the one given to show.
	/// </summary>
	public void reset(ColorModel.Preset[] winColors)
	{
		// Restore state
		this.gameObject.Activate();
		
		// Make all required visible
		for (int i = 0; i < winColors.Length; i++)
		{
			// Reset
			this.scoreCountPlayer[i] = 0;
			
			// Configure colors
			Color cL;
			Color cR;
			if ((winColors[i] == ColorModel.Preset.Black) ||
			    (winColors[i] == ColorModel.Preset.Random))
			{
				cL = ColorModel.getColor(ColorModel.Preset.Blue);
				cR = ColorModel.getColor(ColorModel.Preset.Gold);
			}
			else
			{
				cL = ColorModel.getColor(winColors[i]);
				cR = cL;
			}
			
			if (i < this.scoreTargetPlayer.Length)
			{
				// Show/miss
				this.scoreTargetPlayer[i].gameObject.Activate();
				this.scoreTargetPlayerLeft[i].color = cL;
				this.scoreTargetPlayerRight[i].color = cR;
				
				this.setMiss(this.scoreTargetPlayer[i], this.scoreTargetPlayerLeft[i], this.scoreTargetPlayerRight[i]);
			}
			
			int j = getAISlot(i);
			if (j < this.scoreTargetAI.Length)
			{
				// Reset
				this.scoreCountAI[j] = 0;
				
				// Show/miss
				this.scoreTargetAI[j].gameObject.Activate();
				this.scoreTargetAILeft[j].color = cL;
				this.scoreTargetAIRight[j].color = cR;
				this.setMiss(this.scoreTargetAI[j], this.scoreTargetAILeft[j], this.scoreTargetAIRight[j]);
			}
		}
	}
	public void hide()
	{
		// Disable all
		this.gameObject.Deactivate();
	}
}
