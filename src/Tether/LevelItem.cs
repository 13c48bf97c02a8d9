/*
 * Lets level pieces drive the animation, color, fade and visibility scripts found on their
 * children. Each enabled item joins the static ActiveItems registry, which the static reset and
 * color methods walk. Start gathers the child controls and applies the stored difficulty and
 * speed. After that, FixedUpdate updates the speed controls in hierarchy-score order, but only on
 * the topmost item. Visibility comes either from CullingGroup callbacks or from
 * checkVisibleBounds, and both pass the in-range state to the range controls.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Tether {
public class LevelItem : MonoBehaviour {
	/// <summary>
	/// Cleared whenever OnEnable or OnDisable changes the registry's membership, and set by
	/// SortItems. Moving an item does not clear it.
	/// </summary>
	public static bool ActiveItemsSorted = false;
	/// <summary>
	/// Registry shared by every instance. The static resetAll, resetAllOnContinue and
	/// updateAllColors loop over it.
	/// </summary>
	public static List<LevelItem> ActiveItems = new List<LevelItem>();

	public static bool useNewRangeChecks = true;

	[Header("Prefab-only Parameters")]
	public string							spawnName;
	public ColorModel.Preset				endlessForceSwitch = ColorModel.Preset.Default;
	public bool								endlessForceStar = false;
	public bool								endlessAvailable = true;
	public bool								endlessCanReverse = true;
	public bool								isSafe = false;

	/// <summary>
	/// Only x is read here: CompareItemSpawnLevel rounds it to order items.
	/// </summary>
	public Vector2							endlessStartEnd = new Vector2(0, -1);
	/// <summary>
	/// Thresholds for setDifficulty. With (10, 20), level 15 gives Medium and level 25 gives Hard.
	/// </summary>
	public Vector2							endlessMediumHard = new Vector2(10, 20);

	[Header("Level Difficulty Rating, used for most modes")]
	public ObstacleAnimBase.Difficulty 		difficulty = ObstacleAnimBase.Difficulty.Easy;

	[Header("Level Difficulty Rating 0-100")]
	public float							customDifficulty = -1;

	[Header("Level Transparency Cycling - Configured in LevelStart")]
	[Tooltip("Configure this feature in the Level Start Item")]
	public bool								transparencyInclude = false;

	[Header("Level Layout Parameters")]
	public float 							size = 6;
	public float 							speed = 1;

	[Tooltip("Additional distance beyond the size to allow for off-screen culling. Set this higher if the obstacle extends outside it's bounding circle.")]
	public float							cullingBuffer = 1;

	// layout data, shouldn't be public.
	[HideInInspector]
	public bool 							inRange = true;
	/// <summary>
	/// Last random value applied, compared by setDifficulty and setDifficultyTier to skip repeat
	/// work.
	/// </summary>
	private float							localRandom = 0;
	[System.NonSerialized]
	public Transform 						mTransform;
	[System.NonSerialized]
	public LevelItem 						itemParent = null;

	[Header("Custom starting position / rotation")]
	public Vector3							startPos = Vector3.zero;
	public Vector3							startAngles = Vector3.zero;
	public Vector3							startScale = Vector3.one;

	protected static float					hueDistance = 80;
	protected static float					gizmoAlphaSolid = 0.15f;
	protected static float					gizmoAlphaWire = 0.3f;

	private List<ISpeedControl>				speedControls = null;
	private IRangeControl[]					rangeControls = null;
	private IColorControl[]					colorControls = null;
	private IFadeControl[]					fadeControls = null;
	private ObstacleAnimTrigger[]			triggers;
	private bool							speedControlUpdateAllowed = true;	// flag for items that may have child level items, we only want the uppermost parent to manage update, not any of the children 

	// culling property
	protected CullingGroup 					cullGroup;
	protected Vector3						cullPos;
	/// <summary>
	/// -1 means no culling group was built, so the gizmos skip the culling sphere.
	/// </summary>
	protected float							cullRad = -1;

	public virtual bool isStart {
		get{return false;}
	}
	public virtual bool isEnd {
		get{return false;}
	}

	private void OnEnable() {
		mTransform = transform;
		// The Contains check keeps an item that is re-enabled from being listed twice.
		if (!ActiveItems.Contains (this)) {
			ActiveItems.Add (this);
			ActiveItemsSorted = false;
		}
	}

	private void OnDisable() {
		if (ActiveItems.Contains (this)) {
			ActiveItems.Remove (this);
			ActiveItemsSorted = false;
		}
	}

	private void Start() {
		// The serialized difficulty reaches the child animations before any speed or color is
		// pushed.
		applyDifficulty (difficulty, localRandom);

		var childItems = gameObject.GetComponentsInChildren<LevelItem> ();
		if (childItems.Length > 0) {
			// prevents children from manually updating their speed control scripts
			// (when the parent is updating via that same script)
			for (int i = 0; i < childItems.Length; i++) {
				if (childItems [i] == this) continue;
				childItems [i].speedControlUpdateAllowed = false;
			}
		}

		// Find all speed control scripts on this object, and link to this LevelItem parent
		speedControls = new List<ISpeedControl> ();
		// Inactive children are included, so controls enabled later still get the manual update
		// and speed.
		gameObject.GetComponentsInChildren<ISpeedControl> (true, speedControls);
		for (int i = 0; i < speedControls.Count; i++) {
			speedControls [i].enableManualUpdate (this.mTransform);
		}
		// Sorted after enableManualUpdate so that FixedUpdate runs lower hierarchy scores first.
		speedControls.Sort (CompareSpeedControlDepth);

		// May already be filled by setInRange or setOutOfRange, for example when setCullingGroup
		// runs before Start.
		if (rangeControls == null) {
			rangeControls = gameObject.GetComponentsInChildren<IRangeControl> ();
		}
		colorControls = gameObject.GetComponentsInChildren<IColorControl> ();
		fadeControls = gameObject.GetComponentsInChildren<IFadeControl>();
		triggers = gameObject.GetComponentsInChildren<ObstacleAnimTrigger>();

		setSpeed (speed);
		updateColors ();
		startInstance ();
	}

	// utility function to reorder controls to handle children
	public static int CompareSpeedControlDepth(ISpeedControl lhs, ISpeedControl rhs) {
		// Orders by ascending hierarchy score. List.Sort is not stable, so controls with equal
		// scores may swap.
		float left = lhs.getHierarchyScore();
		float right = rhs.getHierarchyScore();
		if (left > right) return 1;
		if (left < right) return -1;
		return 0;
	}

	protected virtual void enableInstance() {}
	protected virtual void startInstance() {}

	private void FixedUpdate() {
		// Manually update all of the speed control scripts in order, so the order is deterministic

		// Only allow updating the parent object's speed controls.
		if (speedControlUpdateAllowed && speedControls != null) {
			// speedControls stays null until Start, so nothing is updated before then.
			int controlCount = speedControls.Count;
			for (int i = 0; i < controlCount; i++) {
				speedControls [i].performManualUpdate ();
			}
		}
	}

	public virtual Vector3 getPosition() {
		return mTransform.position;
	}

	public virtual Vector3 getPositionEnd(Vector3 layoutDir) {
		return mTransform.position + layoutDir * size * 0.5f;
	}

	public virtual Vector3 getPositionStart(Vector3 layoutDir) {
		return mTransform.position - layoutDir * size * 0.5f;
	}

	/// <summary>
	/// Treats the argument, which hides the field of the same name, as the item's start edge. Start
	/// (0,10,0), direction up and size 6 give a center of (0,13,0).
	/// </summary>
	public virtual Vector3 setPosition(Vector3 startPos, Vector3 layoutDir) {
		mTransform.position = startPos + layoutDir * size * 0.5f;
		return mTransform.position;
	}

	public virtual void reset() {
		setAlpha(1f);
		updateColors ();
		// Items with a culling group leave their range state to the group's callbacks.
		if (cullGroup == null)
			setInRange (); // for obstacles not using culling

		if (triggers != null) {
			foreach (ObstacleAnimTrigger trigger in triggers) {
				trigger.reset();
			}
		}
	}

	/// <summary>
	/// Restores only speed controls and triggers, leaving alpha and colors as they are.
	/// </summary>
	public virtual void resetFromContinue() {
		if (speedControls != null) {
			int count = speedControls.Count;
			for (int i = 0; i < count; i++) {
				speedControls [i].resetFromContinue ();
			}
		}
		if (triggers != null) {
			int count = triggers.Length;
			for (int i = 0; i < count; i++) {
				triggers[i].resetFromContinue();
			}
		}
	}

	public static void resetAll() {
		int count = ActiveItems.Count;
		for (int i = 0; i < count; i++) {
			ActiveItems [i].reset ();
		}
	}

	public static void resetAllOnContinue() {
		int count = ActiveItems.Count;
		for (int i = 0; i < count; i++) {
			ActiveItems [i].resetFromContinue ();
		}
	}

	public static void updateAllColors() {
		int count = ActiveItems.Count;
		for (int i = 0; i < count; i++) {
			ActiveItems [i].updateColors ();
		}
	}

	public virtual void updateColors() {
		if (colorControls != null) {
			foreach (IColorControl control in colorControls) {
				control.updateColor ();
			}
		}
	}

	public virtual void setAlpha(float newAlpha) {
		if (fadeControls != null) {
			foreach (IFadeControl control in fadeControls) {
				control.setAlpha (newAlpha);
			}
		}
	}

	protected void resetAnimations() {
		if (speedControls != null) {
			int count = speedControls.Count;
			for (int i = 0; i < count; i++) {
				speedControls [i].reset ();
			}
		}
	}

	public void setSpeed(float newSpeed) {
		speed = newSpeed;
		if (speedControls != null) {
			foreach (ISpeedControl control in speedControls) {
				control.setSpeed (speed);
			}
		}
	}

	private void OnDestroy() {
		if (cullGroup != null) {
			cullGroup.Dispose ();
			cullGroup = null;
		}
	}

	public virtual void setCullingGroup(Camera cam) {
		// Create the culling group and define it's bounds.
		cullGroup = new CullingGroup ();
		cullGroup.targetCamera = cam;

		// Four slots are allocated but the count is set to 1, so only the first sphere is culled.
		BoundingSphere[] spheres = new BoundingSphere[4];
		Vector3 startPos = getPositionStart(Vector3.up);
		Vector3 endPos = getPositionEnd(Vector3.up);
		Vector3 mag = (endPos - startPos);
		// Size 6 with buffer 1 gives a start-to-end distance of 6 and a radius of 1 + 3 = 4.
		float range = cullingBuffer + mag.magnitude * 0.5f;
		spheres [0] = new BoundingSphere (startPos + mag * 0.5f, range);
		cullGroup.SetBoundingSpheres (spheres);
		cullGroup.SetBoundingSphereCount (1);

		cullGroup.onStateChanged = CullingStateChange;
		cullPos = startPos + mag * 0.5f;
		cullRad = range;

		setOutOfRange(); // assume it is offscreen by default, the callback can fix it up right away if the culling group deems it to be visible.
	}

	void CullingStateChange(CullingGroupEvent evt) {
		// Events with neither flag set leave the state unchanged.
		if (evt.hasBecomeInvisible) {
			setOutOfRange();
		} else if (evt.hasBecomeVisible) {
			setInRange();
		}
	}

	// Manually check if this obstacle is within the camera bounds plus tolerance
	public virtual void checkVisibleBounds(ColorSwitchCamera cam, Vector2 camBounds, float tolerance) {
		// camBounds is read as (minY, maxY), and only y is compared. The item spans y ± (size +
		// tolerance), so y=20, size 6 and tolerance 3 give [11, 29].
		float center = mTransform.position.y;
		float extent = size + tolerance;
		Vector2 objBounds = new Vector2(center - extent, center + extent);

		// In range if the camera span covers the item span, or if either camera edge lies inside
		// it. A camera span of [0, 12] counts because 12 ≥ 11, while [0, 10] does not.
		if (camBounds.x <= objBounds.x && camBounds.y >= objBounds.y
			|| (camBounds.x >= objBounds.x && camBounds.x <= objBounds.y)
			|| (camBounds.y >= objBounds.x && camBounds.y <= objBounds.y)) {

			setInRange();
		} else {
			setOutOfRange();
		}
	}

	public virtual void setInRange() {
		inRange = true;
		// Fetched lazily because this can run before Start has cached the controls.
		if (rangeControls == null) {
			rangeControls = gameObject.GetComponentsInChildren<IRangeControl>();
		}
		if (rangeControls != null) {
			for (int i = 0; i < rangeControls.Length; ++i) {
				rangeControls[i].setInRange();
			}
		}
	}

	public virtual void setOutOfRange() {
		inRange = false;
		if (rangeControls == null) {
			rangeControls = gameObject.GetComponentsInChildren<IRangeControl>();
		}
		if (rangeControls != null) {
			for (int i = 0; i < rangeControls.Length; ++i) {
				rangeControls[i].setOutOfRange();
			}
		}
	}

	public void setDifficultyTier(int difficultyTier, float randomVal) {
		ObstacleAnimBase.Difficulty baseDifficulty;
		switch (difficultyTier) {
		// Tier 0 and any unknown tier map to Easy.
		case 0: default: baseDifficulty = ObstacleAnimBase.Difficulty.Easy; break;
		case 1: baseDifficulty = ObstacleAnimBase.Difficulty.Medium; break;
		case 2: baseDifficulty = ObstacleAnimBase.Difficulty.Hard; break;
		}
		// An unchanged tier and random value return early.
		if (difficulty == baseDifficulty && Mathf.Abs(localRandom - randomVal) < Mathf.Epsilon) {
			return;
		}
		applyDifficulty(baseDifficulty, randomVal);
	}

	public void setDifficulty(int difficultyLevel, float randomVal, float minEasyRange = 0f) {
		ObstacleAnimBase.Difficulty baseDifficulty;
		// Easy remaps randomVal into [0, minEasyRange]: 0.5 with a range of 0.4 becomes 0.2. With
		// the default of 0 it is always 0. The early-out below compares this remapped value.
		if (difficultyLevel <= endlessMediumHard.x) {
			baseDifficulty = ObstacleAnimBase.Difficulty.Easy;
			randomVal = Mathf.Lerp(0f, minEasyRange, randomVal);
		} else if (difficultyLevel <= endlessMediumHard.y) {
			baseDifficulty = ObstacleAnimBase.Difficulty.Medium;
		} else {
			// A non-positive Medium threshold turns levels above it into Easy instead of Hard.
			if (endlessMediumHard.y <= 0) {
				baseDifficulty = ObstacleAnimBase.Difficulty.Easy;
			} else {
				baseDifficulty = ObstacleAnimBase.Difficulty.Hard;
			}
		}
		if (difficulty == baseDifficulty && Mathf.Abs(localRandom - randomVal) < Mathf.Epsilon) {
			return;
		}
		applyDifficulty(baseDifficulty, randomVal);
	}

	/// <summary>
	/// Stores the values used by the early-outs, then pushes the difficulty and random value to
	/// every child animation and recomputes its cycle time.
	/// </summary>
	private void applyDifficulty(ObstacleAnimBase.Difficulty diff, float randomVal = 0) {
		difficulty = diff;
		localRandom = randomVal;
		var anims = this.gameObject.GetComponentsInChildren<ObstacleAnimBase>();
		if (anims != null) {
			foreach (var anim in anims) {
				anim.setDifficulty(diff);
				anim.setRandom(randomVal);
				anim.updateCycleTime();
			}
		}
	}

	protected float getVerticalHue() {
		float start = base.transform.position.y - size * 0.5f;
		// Abs turns the negative remainders of negative y into positive ones. A start y of 100
		// gives 20/80 = 0.25, so the hue is 0.55.
		float ratio = Mathf.Clamp01(Mathf.Abs(start % hueDistance) / hueDistance);
		float hue = (0.3f + ratio) % 1.0f;
		return hue;
	}

	void OnDrawGizmosSelected() {
		Color c = Color.HSVToRGB(getVerticalHue(), 1, 1);
		Gizmos.color = c;
		Gizmos.color = Colors.alpha(Gizmos.color, gizmoAlphaSolid);
		Gizmos.DrawCube(base.transform.position, new Vector3(10f, size, 1));
		if (cullRad > 0) {
			Gizmos.color = Color.cyan;
			Gizmos.DrawWireSphere(cullPos, cullRad);
		}

		if (cullRad > 0) {
			Gizmos.color = Color.cyan;
			Gizmos.DrawWireSphere(cullPos, cullRad);
		}
	}

	void OnDrawGizmos() {
		Color c = Color.HSVToRGB(getVerticalHue(), 0.8f, 0.8f);
		Gizmos.color = c;
		Gizmos.color = Colors.alpha(Gizmos.color, gizmoAlphaWire);
		// The wire box is 5 wide when in range and 10 wide when out.
		if (inRange) {
			Gizmos.DrawWireCube(base.transform.position, new Vector3(5f, size, 1));
		} else {
			Gizmos.DrawWireCube(base.transform.position, new Vector3(10f, size, 1));
		}
	}

	/// <summary>
	/// Only fields that carry a value are applied. Speed is stored without being pushed to
	/// controls; Start's setSpeed does that later. Position, rotation and scale go straight onto
	/// the transform and are also kept as the start values.
	/// </summary>
	public virtual void updateFromEntry(LevelLayoutLoader.ObstacleEntry entry) {
		if (entry == null) {
			return;
		}
		if (entry.size.HasValue) {
			size = entry.size.Value;
		}
		if (entry.speed.HasValue) {
			speed = entry.speed.Value;
		}
		if (entry.difficulty.HasValue) {
			// A tier from an entry always gets a random value of 0.
			setDifficultyTier (entry.difficulty.Value, 0);
		}
		if (entry.customDiff.HasValue) {
			customDifficulty = entry.customDiff.Value;
		}

		if (entry.pos.HasValue) {
			startPos = entry.pos.Value;
			transform.position = startPos;
		}
		if (entry.rot.HasValue) {
			startAngles = entry.rot.Value;
			transform.eulerAngles = startAngles;
		}
		if (entry.scale.HasValue) {
			startScale = entry.scale.Value;
			transform.localScale = startScale;
		}

		if (entry.forceColor.HasValue) {
			endlessForceSwitch = entry.forceColor.Value;
		}

		if (entry.transparencyInclude.HasValue) {
			transparencyInclude = entry.transparencyInclude.Value;
		}
	}

	public void getBounds(out Vector2 min, out Vector2 max) {
		// Starting from a zero-size box at the pivot keeps the pivot inside the result. With no
		// renderers or colliders, min and max both equal the position.
		Bounds b = new Bounds(transform.position, Vector3.zero);
		foreach (Renderer r in GetComponentsInChildren<Renderer>()) b.Encapsulate(r.bounds);
		foreach (Collider2D c in GetComponentsInChildren<Collider2D>()) b.Encapsulate(c.bounds);
		min = b.min; max = b.max;
	}

	public bool containsPosition(Vector3 pos) {
		// A sphere test: the 3D distance must be under half the size.
		return (transform.position - pos).magnitude < size * 0.5f;
	}

	public void SortItems() {
		if (ActiveItemsSorted) {
			return;
		}
		// Sorts ascending by y and is skipped until the registry changes.
		ActiveItems.Sort(CompareItemHeight);
		ActiveItemsSorted = true;
	}

	public static int CompareItemHeight(LevelItem lhs, LevelItem rhs) {
		if (lhs == rhs) return 0;
		
		float delta = lhs.transform.position.y - rhs.transform.position.y;
		// Heights within Epsilon of each other count as equal.
		if (Mathf.Abs(delta) > Mathf.Epsilon) {
			if (delta > 0) {return 1;}
			if (delta < 0) {return -1;}
		}

		return 0;
	}

	public static int CompareItemSpawnLevel(LevelItem lhs, LevelItem rhs) {
		if (lhs == rhs) return 0;

		// Rounding first means 2.4 and 1.6 both become 2 and compare equal.
		int delta = Mathf.RoundToInt(lhs.endlessStartEnd.x) - Mathf.RoundToInt(rhs.endlessStartEnd.x);
		if (delta != 0) {
			if (delta > 0) {return 1;}
			if (delta < 0) {return -1;}
		}
		return 0;
	}

	/// <summary>
	/// Empty hooks that subclasses override to react to contacts.
	/// </summary>
	public virtual void collisionEnter(Collision2D coll, GameObject obj) {}
	public virtual void triggerEnter(Collider2D coll, Collider2D obj) {}
}
}
