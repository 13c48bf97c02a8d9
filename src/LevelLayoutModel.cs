using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Tether;

/// <summary>
/// Lays out obstacles for fixed levels from a layout file, or spawns them endlessly; activeItems
/// holds what is live, with index 0 kept as the start item in endless mode.
/// </summary>
public class LevelLayoutModel : MonoBehaviour, ILevelItemManager {
	public static LevelLayoutModel Instance;
	public ObstacleCatalog[] catalogs;
	public ColorSwitchCamera mCam;
	public float obstacleBuffer = 5f;
	public float minEndlessEasySetting;
	private int spawnedItems;
	private int spawnedStars;
	private bool spawnedHighScoreLine;
	/// <summary>
	/// Fraction of a safe item's size, measured from its bottom edge, where the player respawns;
	/// 0.3 on a size of 10 lands 2 units below the item's centre.
	/// </summary>
	private float safeRespawnPosition = 0.3f;
	
	public Vector3 layoutDir = Vector3.up;
	
	// Cache
	private Transform mTransform;
	private Tether.LevelItem startItem;
	private ColorModel.Preset startColor;
	private ModeLevelCatalog activeLevelCatalog;
	public ModeLevelCatalog[] allLevelCatalogs;
	private bool activeItemsSorted;
	
	private List<Tether.LevelItem> activeItems;
	private List<Tether.LevelItem> sortedObstacles;
	private int lastDifficulty = -1;
	private int obstaclesForDifficulty;
	private bool isEndless;
	public bool warmupCatalog;
	private ColorModel.Preset blockSpawningColor;
	private ColorModel.Preset lastSwitcher;
	public string catalogNameGapSM = "gap-small";
	public string catalogNameGapMD = "gap";
	public string catalogNameGapLG = "gap-big";
	public int gapLargeLevel = 2;
	public int gapMedLevel = 5;
	public int gapSmallLevel = 10;
	
	private int modeHighScore;
	private bool showHighScore = true;
	
	/// <summary>
	/// Spawning starts only once both flags are set: readyInternal comes from Start or
	/// setLevelCatalog, readyExternal from spawnLevel, in either order.
	/// </summary>
	private bool readyInternal;
	private bool readyExternal;
	
	public bool forceReverse;
	
	private Tether.PrefabPool prefabPool;
	private LevelLayoutDelegate layout;
	private LevelCompositionDelegate composer; 
	
	private void Awake() {
		Instance = this;
		mTransform = transform;
		prefabPool = new PrefabPool(mTransform);
	}
	
	/// <summary>
	/// Only a single colour can be blocked; Random, Random3 and anything else clear the block.
	/// </summary>
	public void blockItemsWithColor(ColorModel.Preset colorType) {
		switch (colorType) {
		case ColorModel.Preset.Blue:
		case ColorModel.Preset.Gold:
		case ColorModel.Preset.Pink:
		case ColorModel.Preset.Purple:
			blockSpawningColor = colorType;
			break;
		default:
			blockSpawningColor = ColorModel.Preset.None;
			break;
		}
	}
	
	/// <summary>
	/// Grows the array by one so the inspector array keeps its exact length; null or an
	/// already-present catalog leaves it unchanged.
	/// </summary>
	public void addCatalog(ObstacleCatalog newCatalog) {
		// Don't add null, or newCatalog which already exists
		if (newCatalog == null) {
			return;
		}
		for(int i = 0; i < catalogs.Length; i++) {
			if (catalogs[i] == newCatalog) {
				return;
			}
		}
		
		// Create new array so sizes match
		ObstacleCatalog[] newArray = new ObstacleCatalog[catalogs.Length+1];
		for(int i = 0; i < catalogs.Length; i++) {
			newArray[i] = catalogs[i];
		}
		
		newArray[catalogs.Length] = newCatalog;
		catalogs = newArray;
	}
	
	/// <summary>
	/// New catalogs are instantiated under this transform and appended after the existing ones, so
	/// earlier catalogs win in the findPrefab lookups.
	/// </summary>
	public void addCatalogPrefabs(GameObject[] newCatalogPrefabs) {
		if (newCatalogPrefabs == null) {
			return;
		}
		
		int newLen = newCatalogPrefabs.Length;
		if (catalogs != null) {
			newLen += catalogs.Length;
		}
		
		ObstacleCatalog[] newArray = new ObstacleCatalog[newLen];
		int newArrayIndex = 0;
		
		// Keep any existing catalogs
		if (catalogs != null) {
			for(int i = 0; i < catalogs.Length; i++) {
				newArray[newArrayIndex++] = catalogs[i];
			}
		}
		
		// Instantiate new catalogs
		for(int i = 0; i < newCatalogPrefabs.Length; i++) {
			GameObject catalogObject = GameObject.Instantiate(newCatalogPrefabs[i]);
			catalogObject.transform.SetParent(transform, false);
			ObstacleCatalog newCatalog = catalogObject.GetComponent<ObstacleCatalog>();
			newArray[newArrayIndex++] = newCatalog;
		}
		
		catalogs = newArray;
	}
	
	
	// Use this for initialization
	void Start () {
		mCam = ColorSwitchCamera.instance;
		
		isEndless = GameModeModel.isEndless(AppModel.ActiveMode);
		
		ColorModel.instance.randomize();
		
		if (isEndless) {
			// The top score is rounded because it is compared against the star count to decide
			// when to spawn the high-score line.
			modeHighScore = Mathf.RoundToInt(ProgressModel.Instance.getTopScore(AppModel.ActiveMode));
			
			readyInternal = true;
			// Endless spawning waits here if spawnLevel has not been called yet; spawnLevel then
			// starts it.
			if (readyExternal) {
				StartCoroutine(spawnEndlessObstacles());
			}
		}
	}
	
	public void disableEndlessHighScore() {
		showHighScore = false;
	}
	
	/* The following setup methods can be called externally, but must be set before calling spawnLevel */
	
	// Sets the layout file that defines what obstacles are spawned and in what order
	public void setLevelCatalog(ModeLevelCatalog newCat) {
		activeLevelCatalog = newCat;
		readyInternal = true;
		if (readyExternal) {
			spawnLevelObstacles();
		}
	}
	
	public void setLayoutDelegate(LevelLayoutDelegate newDel) {
		layout = newDel;
	}
	
	public void setCompositionDelegate(LevelCompositionDelegate newDel) {
		composer = newDel;
	}
	
	public void spawnLevel() {
		readyExternal = true;
		if (readyInternal) {
			if (isEndless) {
				StartCoroutine(spawnEndlessObstacles());
			} else {
				spawnLevelObstacles();
			}
		}
	}
	
	/// <summary>
	/// Returns the first match in catalog order, or null when no catalog has the name.
	/// </summary>
	private GameObject findPrefab(string name) {
		foreach(ObstacleCatalog catalog in catalogs) {
			GameObject prefab = catalog.findPrefab(name);
			if (prefab != null) {
				return prefab;
			}
		}
		return null;
	}
	
	private GameObject findPrefabStart() {
		for(int i = 0; i < catalogs.Length; i++) {
			GameObject prefab = catalogs[i].findPrefabStart();
			if (prefab != null) {
				return prefab;
			}
		}
		return null;
	}
	
	private GameObject findPrefabEnd() {
		for(int i = 0; i < catalogs.Length; i++) {
			GameObject prefab = catalogs[i].findPrefabEnd();
			if (prefab != null) {
				return prefab;
			}
		}
		return null;
	}
	
	private GameObject findPrefabStar() {
		for(int i = 0; i < catalogs.Length; i++) {
			GameObject prefab = catalogs[i].findPrefabCollectStar();
			if (prefab != null) {
				return prefab;
			}
		}
		return null;
	}
	
	private GameObject findPrefabHighScore() {
		for(int i = 0; i < catalogs.Length; i++) {
			GameObject prefab = catalogs[i].findPrefabHighScore();
			if (prefab != null) {
				return prefab;
			}
		}
		return null;
	}
	
	// Returns a reference to the GameObject of the Switcher prefab
	private GameObject findPrefabSwitch4() {
		for(int i = 0; i < catalogs.Length; i++) {
			GameObject prefab = catalogs[i].findPrefabSwitch4();
			if (prefab != null) {
				return prefab;
			}
		}
		return null;
	}
	
	// Returns a reference to the GameObject of the Switcher prefab
	private GameObject findPrefabSwitch3() {
		for(int i = 0; i < catalogs.Length; i++) {
			GameObject prefab = catalogs[i].findPrefabSwitch3();
			if (prefab != null) {
				return prefab;
			}
		}
		return null;
	}
	
	private GameObject findPrefabSwitchBlue() {
		for(int i = 0; i < catalogs.Length; i++) {
			GameObject prefab = catalogs[i].findPrefabSwitchBlue();
			if (prefab != null) {
				return prefab;
			}
		}
		return null;
	}
	
	private GameObject findPrefabSwitchGold() {
		for(int i = 0; i < catalogs.Length; i++) {
			GameObject prefab = catalogs[i].findPrefabSwitchGold();
			if (prefab != null) {
				return prefab;
			}
		}
		return null;
	}
	
	private GameObject findPrefabSwitchPurple() {
		for(int i = 0; i < catalogs.Length; i++) {
			GameObject prefab = catalogs[i].findPrefabSwitchPurple();
			if (prefab != null) {
				return prefab;
			}
		}
		return null;
	}
	
	private GameObject findPrefabSwitchPink() {
		for(int i = 0; i < catalogs.Length; i++) {
			GameObject prefab = catalogs[i].findPrefabSwitchPink();
			if (prefab != null) {
				return prefab;
			}
		}
		return null;
	}
	
	/* Endless Gameplay */
	
	private void prepareObstacles() {
		if (sortedObstacles != null) {
			sortedObstacles.Clear();
		} else {
			int totalCount = 0;
			foreach(ObstacleCatalog thisCatalog in catalogs) {
				totalCount += thisCatalog.countObstacles();
			}
			// Capacity is sized once from all catalogs; later calls reuse the list after clearing
			// it.
			sortedObstacles = new List<Tether.LevelItem>(totalCount);
		}

		foreach(ObstacleCatalog thisCatalog in catalogs) {
			for(int i = 0; i < thisCatalog.obstacles.Length; i++) {
				GameObject prefab = thisCatalog.obstacles[i].prefab;
				Tether.LevelItem item = prefab.GetComponent<Tether.LevelItem>();
				if (item != null && item.endlessAvailable) {
					sortedObstacles.Add(item);
				}
			}
		}
		
		if (sortedObstacles.Count > 0) {
			sortedObstacles.Sort(Tether.LevelItem.CompareItemSpawnLevel);
		}
	}
	
	private void resetObstacleCounts() {
		spawnedItems = 0;
		spawnedStars = 0;
		spawnedHighScoreLine = false;
		lastDifficulty = -1;
		obstaclesForDifficulty = 0;
	}
	
	/// <summary>
	/// Difficulty only moves forward; the count of unlocked obstacles grows from where it stopped
	/// last time, and because the list is sorted the scan stops at the first locked entry.
	/// </summary>
	private void updateSortedObstacles(int difficulty) {
		if (lastDifficulty >= difficulty) {
			return;
		}
		lastDifficulty = difficulty;
		
		// There should be maybe less than 100 items
		// Start at the first position we haven't checked yet
		// Find the index which is the first one with the start point above difficulty
		for(int sortCount = sortedObstacles.Count, index = obstaclesForDifficulty;
			index < sortCount;
			index++) {
			if (sortedObstacles[index].endlessStartEnd.x <= difficulty) {
				obstaclesForDifficulty++;
			} else {
				return;
			}
		}
	}
	
	/// <summary>
	/// Picks up to 100 random unlocked obstacles, rejecting ones whose forced switch colour is
	/// blocked or repeats the last switcher, or whose end level has passed; an end value of 0 or
	/// less means no end. Returns null when every attempt fails.
	/// </summary>
	private GameObject randomObstacle(int difficulty) {
		updateSortedObstacles(difficulty);
		for(int attempts = 100; attempts > 0; attempts--) {
			// With no unlocked obstacles this range is empty; callers must have at least one
			// obstacle with start level 0.
			int i = RandomModel.Range(0, obstaclesForDifficulty);
			Tether.LevelItem levelItem = sortedObstacles[i];
			if (levelItem.endlessForceSwitch == ColorModel.Preset.None ||
				(levelItem.endlessForceSwitch != blockSpawningColor && 
			    levelItem.endlessForceSwitch != lastSwitcher)) {
				if (levelItem.endlessStartEnd.y <= 0 ||
				    levelItem.endlessStartEnd.y > difficulty) {
					return levelItem.gameObject;
				}
			}
			// This second check only logs picks rejected because of the blocked colour.
			if (levelItem.endlessForceSwitch == ColorModel.Preset.None ||
				(levelItem.endlessForceSwitch != lastSwitcher)) {
				if (levelItem.endlessStartEnd.y <= 0 ||
				    levelItem.endlessStartEnd.y > difficulty) {
				    if (levelItem.endlessForceSwitch == blockSpawningColor) {
				    	Debug.LogFormat("Skipping {0} due to color {1}", levelItem.name, blockSpawningColor);
				    }
				}
			}
		}
		
		return null;
	}

	private void spawnItemStar() {
		if (!layout.autoSpawnStar()) {
			return;
		}
		
		GameObject prefab = findPrefabStar();
		if (prefab != null) {
			spawnPrefabIntoLevel(prefab);
		}
	}

	/// <summary>
	/// Spawns the switcher, or a gap, that goes before an endless item; it needs at least the start
	/// item in activeItems.
	/// </summary>
	private void spawnItemSwitcher(Tether.LevelItem item) {
		if (!isEndless ||
			item == null ||
			activeItems.Count <= 0) {
			return;
		}
		
		// The special case is if this item is a Start segment which has switch color
		// If that is so, then pretend we spawned this switch already, then spawn a new
		// level segment here instead. This is easier than building special case
		// into the Switch spawn code
		if (startColor == ColorModel.Preset.None &&
		    item.endlessForceSwitch != ColorModel.Preset.None) {
			startColor = item.endlessForceSwitch;
			startItem.endlessForceSwitch = startColor;
			return;
		}
		
		bool isColor = false;
		GameObject switchGO = null;
		switch(item.endlessForceSwitch) {
		case ColorModel.Preset.Blue:
			isColor = true;
			switchGO = findPrefabSwitchBlue();
			break;
		case ColorModel.Preset.Gold:
			isColor = true;
			switchGO = findPrefabSwitchGold();
			break;
		case ColorModel.Preset.Purple:
			isColor = true;
			switchGO = findPrefabSwitchPurple();
			break;
		case ColorModel.Preset.Pink:
			isColor = true;
			switchGO = findPrefabSwitchPink();
			break;
		case ColorModel.Preset.Random:
			switchGO = findPrefabSwitch4();
			break;
		case ColorModel.Preset.Random3:
			switchGO = findPrefabSwitch3();
			break;
		default:
			break;
		}
		
		if (switchGO != null) {
			if (isColor) {
				lastSwitcher = item.endlessForceSwitch;
			} else {
				// Random switchers reset the color, so allow a color change to occur next
				lastSwitcher = ColorModel.Preset.None;
			}
			
			if (layout.autoSpawnSwitcher()) {
				spawnPrefabIntoLevel(switchGO);
			}
		} else if (layout.autoSpawnGaps()) {
			// Gaps shrink as more items have spawned: large up to gapLargeLevel items, then
			// medium, then small; beyond gapSmallLevel no gap is spawned.
			if (spawnedItems <= gapLargeLevel) {
				switchGO = findPrefab(catalogNameGapLG);
			} else if (spawnedItems <= gapMedLevel) {
				switchGO = findPrefab(catalogNameGapMD);
			} else if (spawnedItems <= gapSmallLevel) {
				switchGO = findPrefab(catalogNameGapSM);
			}
			
			if (switchGO != null) {
				spawnPrefabIntoLevel(switchGO);
			}
		}
	}

	private void spawnCollectibles(GameObject obj) {
		Collectible[] popu = obj.GetComponentsInChildren<Collectible>();
		if (popu != null) {
			for(int i = 0, count = popu.Length; i < count; i++) {
				popu[i].spawnItem(false);
				// Only stars that award something count toward difficulty and the high-score line.
				if (popu[i].type == Collectible.Type.Star &&
				    popu[i].collectCount > 0) {
					spawnedStars++;
				}
			}
		}
	}
	
	// Arranges the prefab within the layout and adds it to the array
	private void spawnPrefabIntoLevelLayout(GameObject prefab, LevelLayoutLoader.ObstacleEntry entry, int index, int total) {
		if (prefab != null) {
			GameObject instance = prefabPool.getInstance(prefab);
			Tether.LevelItem newItem = instance.GetComponentInChildren<Tether.LevelItem>();
			if (newItem == null) {
				Debug.LogFormat("ERROR: spawning prefab without Level Item {0}", instance.name);
			}
			// The entry is applied before the item is reparented and placed, so the layout sees
			// the entry's values.
			newItem.updateFromEntry(entry);
			newItem.mTransform.SetParent(mTransform, false);
			newItem.mTransform.SetAsLastSibling();
			
			reverseLayoutItem(newItem);
			
			spawnCollectibles(instance);
			// Placement uses activeItems before the new item is added, so the layout positions it
			// after the last live one.
			layout.placeNextItem(newItem, activeItems, index, total);
			
			activeItems.Add(newItem);
			activeItemsSorted = false;
		}
	}
	
	private void spawnPrefabIntoLevel(GameObject prefab) {
		if (prefab != null) {
			GameObject instance = prefabPool.getInstance(prefab);
			Tether.LevelItem newItem = instance.GetComponentInChildren<Tether.LevelItem>();
			if (newItem == null) {
				Debug.LogFormat("ERROR: spawning prefab without Level Item {0}", instance.name);
			}

			// The next sibling will be after the segment, which makes it easier 
			// to bring them back up later
			newItem.mTransform.SetParent(mTransform, false);
			newItem.mTransform.SetAsLastSibling();
			
			spawnCollectibles(instance);
			layout.placeNextItem(newItem, activeItems, 0, 0);
			
			activeItems.Add(newItem);
			activeItemsSorted = false;
		}
	}
	
	private void reverseLayoutItem(Tether.LevelItem item) {
		if (!item.endlessCanReverse) {
			return;
		}
		
		// Randomly flip the item
		if (forceReverse || RandomModel.Bool()) {
			item.speed = -item.speed;
		}
	}
	
	private void reverseEndlessItem(Tether.LevelItem item) {
		if (!item.endlessCanReverse) {
			return;
		}
		
		// Mix it up so they are always coming from different directions
		if (forceReverse || (spawnedItems & 1) == 1) {
			item.speed = -item.speed;
		}
	}
	
	private void spawnEndlessPrefab(GameObject prefab, bool addStar = false) {
 		// Spawn segment
		if (prefab == null) {
			return;
		}
		
		GameObject instance = prefabPool.getInstance(prefab);
		Tether.LevelItem newItem = instance.GetComponentInChildren<Tether.LevelItem>();
		if (newItem == null) {
			Debug.LogFormat("ERROR: spawning prefab without Level Item {0}", instance.name);
		}

		// The next sibling will be after the segment, which makes it easier 
		// to bring them back up later
		newItem.mTransform.SetParent(mTransform, false);
		newItem.mTransform.SetAsLastSibling();
		
		newItem.reset();
		// Difficulty is the larger of items spawned and stars spawned, so collecting stars speeds
		// up the ramp.
		newItem.setDifficulty(Mathf.Max(spawnedItems, spawnedStars), RandomModel.Value(), minEndlessEasySetting);
		
		reverseEndlessItem(newItem);

		spawnCollectibles(instance);
		
		// Check to see if we need to create a switcher too - actually, check first
		spawnItemSwitcher(newItem);
		
		// Check to see if we need to create a star too - need to check floating gap - complicated
		if (addStar && newItem.endlessForceStar) {
			spawnItemStar();
		}

		layout.placeNextItem(newItem, activeItems, 0, 0);

		// Counted after the switcher has used it for gap size, so the first obstacle sees 0.
		spawnedItems++;
		activeItems.Add(newItem);
		activeItemsSorted = false;
	}

	private void spawnLevelObstacles() {
		layout.init(false);
		if (composer != null) {
			composer.init(false);
		}
		
		// We'll spawn the composition layout in order from start to end
		// We have to position them in sequence so they are all accurate
		activeItems = new List<Tether.LevelItem>();

		// Load the levels layout configuration
		TextAsset mapDef = activeLevelCatalog.getLayout(AppModel.ActiveMode, AppModel.ActiveDifficulty, AppModel.ActiveLevel);
		List<LevelLayoutLoader.ObstacleEntry> levelEntries = LevelLayoutLoader.Instance.loadObstacles(mapDef);
		
		int total = levelEntries.Count;
		int index= 0;
		foreach(LevelLayoutLoader.ObstacleEntry entry in levelEntries) {
			// Pull the name from the layout and find it in the catalog
			GameObject prefab = findPrefab(entry.name);
			
			// should the position just be stored in the item?
			spawnPrefabIntoLevelLayout(prefab, entry, index, total);
			index++;
		}
		
		// Automatically positioned objects get cleaned up by offscreen conditions
		if (layout.checkOutOfRangeObstacles()) {
			if (LevelItem.useNewRangeChecks) {
				setupItemCullingGroups();
			} else {
				StartCoroutine(updateItemsInRange());
			}
		}
	}
	
	private IEnumerator spawnEndlessObstacles() {
		// Create segment sets in order from start to finish

		// Pull segment sets from the endless catalog
		activeItems = new List<Tether.LevelItem>();
		prepareObstacles();

		layout.init(false);
		if (composer != null) {
			composer.init(false);
		}
		
		// Start by spawning the start prefab
		GameObject startPrefab = findPrefabStart();
		spawnPrefabIntoLevel(startPrefab);
		layout.updateStartPos();
		if (activeItems.Count > 0) {
			startItem = activeItems[0];
		} else {
			startItem = null;
		}

		// The only time this does something is when it has no items on it at all, which can only occur on the
		// start condition, so constantly check and end when it creates something		
		bool done = false;
		// Runs for the life of the component: each frame, offscreen items are removed before any
		// new ones are spawned.
		while(!done) {
			// Remove obstacles that are no longer needed
			cleanupEndlessObstacles(false);

			// Check to see if we need to spawn more
			spawnNewEndlessObstacles();
				
			yield return null;
		}
	}
	
	private void setupItemCullingGroups() {
		Camera cam = mCam.getCamera();
		for(int i = 0, count = activeItems.Count; i < count; i++) {
			activeItems[i].setCullingGroup(cam);
		}
	}
	
	private IEnumerator updateItemsInRange() {
		bool done = false;
		while(!done) {
			// Activate items which are (about) to be in range
			float inRangeBuffer = 3;
			Vector2 camBounds = mCam.getVisibleBounds();
			int count = activeItems.Count;
			for(int i = 0; i < count; i++) {
				activeItems[i].checkVisibleBounds(mCam, camBounds, inRangeBuffer);
			}
			
			yield return null;
		}
	}

	// Call when the user changes colors for the player and all it's child renderers
	public void updateColors() {
		foreach(Tether.LevelItem item in activeItems) {
			item.reset();
		}
	}

	/// <summary>
	/// Endless mode drops everything but the start item and resets the counters; fixed levels keep
	/// their items and re-roll direction and state.
	/// </summary>
	public void Reset() {
		if (GameModeModel.isEndless(AppModel.ActiveMode)) {
			cleanupEndlessObstacles(true);
		} else {
			foreach(Tether.LevelItem item in activeItems) {
				reverseLayoutItem(item);
				item.reset();
			}
		}
	}
	
	private void spawnNewEndlessObstacles() {
		// CHECK IF WE NEED NEW SEGMENTS BEYOND THE NORMAL ROTATION
		if (layout.readyForNewEndlessItem(mCam)) {
			GameObject prefab = null;
			
			if (showHighScore && modeHighScore > 0 &&
				spawnedStars >= modeHighScore && !spawnedHighScoreLine) {
				prefab = findPrefabHighScore();
				if (prefab != null) {
					spawnPrefabIntoLevel(prefab);
				}
				spawnedHighScoreLine = true;
			}
			
			prefab = null;
			if (composer != null) {
				prefab = composer.getEndlessCompositionItem(spawnedStars, modeHighScore);
			}
			if (prefab == null) {
				prefab = randomObstacle(Mathf.Max(spawnedItems, spawnedStars));
			}
			if (prefab != null) {
				spawnEndlessPrefab(prefab, true);
			}
		}
	}
	
	private void cleanupEndlessObstacles(bool forceAll) {
		if (forceAll) {
			// Manually remove all other obstacles from bottom to top
			for(int index = activeItems.Count - 1; index > 0; index--) {
				GameObject item = activeItems[index].gameObject;
				item.Deactivate();
			}
			
			// Then remove all the items from the arrays, a quick clean, leave the start
			Tether.LevelItem first = activeItems[0];
			activeItems.Clear();
			activeItems.Add(first);
			activeItemsSorted = false;
		
			// Restart counts and cam positions
			startColor = ColorModel.Preset.None;
			lastSwitcher = startColor;
			blockSpawningColor = ColorModel.Preset.None;
			
			// The top score is read again so a new record from the last run moves the high-score
			// line.
			modeHighScore = Mathf.RoundToInt(ProgressModel.Instance.getTopScore(AppModel.ActiveMode));
			resetObstacleCounts();
			layout.resetToStart();
			if (composer != null) {
				composer.resetToStart();
			}
		} else {
			int removeCount = 0;
			// Items are removed from index 1 upward, contiguously, so the removal count must cover
			// a run of oldest items after the start.
			if (layout.controlEndlessRemove()) {
				removeCount = layout.countEndlessItemsToRemove(mCam, activeItems);
			} else {
				// Check which objects are out of range to be reset
				Vector2 visBounds = mCam.getVisibleBounds();
				
				// keep the first level in the array
				Vector2 itemMin;
				Vector2 itemMax;
				for(int count = activeItems.Count, index = 1;
					index < count; index++) {
					Tether.LevelItem item = activeItems[index];
					item.getBounds(out itemMin, out itemMax);
					// The first item still within obstacleBuffer of the visible range ends the
					// scan; items above it stay even if off screen.
					if (itemMin.y > visBounds.y + obstacleBuffer ||
						itemMax.y < visBounds.x - obstacleBuffer) {
						// Ignore counting remove count, and remove at index, because it is always 0
						removeCount++;
						item.gameObject.Deactivate();
					} else {
						// Once an obstacle is <inside> we can break
						break;
					}
				}
			}

			if (removeCount > 0) {
				activeItems.RemoveRange(1, removeCount);
			}
		}
	}
	
	/// <summary>
	/// Returns the item's index as a fraction of the live count, in 0 to 1; unknown items give 0.
	/// </summary>
	public float calculateItemProgress(Tether.LevelItem item) {
		if (activeItems.Count == 0) {
			return 0;
		}
			
		float progress = activeItems.IndexOf(item);
		return (progress < 0) ? 0 : (progress / activeItems.Count);
	}
	
	// Sort the main list by Y height
	private void sortActiveItems() {
		// Layouts that do not sort by height keep spawn order and are marked sorted anyway.
		if (layout != null && !layout.shouldSortItemsByHeight()) {
			activeItemsSorted = true;
			return;
		}
		
		if (!activeItemsSorted && activeItems != null) {
			activeItems.Sort(Tether.LevelItem.CompareItemHeight);
			activeItemsSorted = true;
		}
	}
	
	// Returns the next switcher collectible from the active child items - ignores stars
	public Tether.Collectible getNextSwitcher(Tether.LevelItem after) {
		if (activeItems == null) {
			return null;
		}
		
		sortActiveItems();
		// An unknown item starts the search after index 0, so index 0 is never returned.
		int afterIndex = activeItems.IndexOf(after);
		if (afterIndex < 0) {
			afterIndex = 0;
		}
		if (afterIndex >= 0) {
			for (int i = afterIndex + 1; i < activeItems.Count; i++) {
				if (activeItems[i] is Tether.Collectible) {
					Tether.Collectible c = (Tether.Collectible)activeItems[i];
					if (c.type == Tether.Collectible.Type.ColorSwitch) {
						return c;
					}
				}
			}
		}
		
		return null;
	}
	
	public Tether.LevelItem getNextItem(Tether.LevelItem after) {
		if (activeItems == null) {
			return null;
		}
		
		sortActiveItems();
		int afterIndex = activeItems.IndexOf(after);
		if (afterIndex < 0) {
			afterIndex = 0;
		}
		if (afterIndex >= 0 && afterIndex < activeItems.Count - 1) {
			return activeItems[afterIndex + 1];
		}
		return null;
	}
	
	public ColorModel.Preset getNextColor(Tether.LevelItem after) {
		if (activeItems == null) {
			return ColorModel.Preset.None;
		}
		
		sortActiveItems();
		int afterIndex = activeItems.IndexOf(after);
		if (afterIndex >= 0) {
			for (int i = activeItems.Count, j = afterIndex + 1; j < i; j++) {
				if (activeItems[j] is Tether.Collectible) {
					Tether.Collectible c = (Tether.Collectible)activeItems[j];
					if (c.type == Tether.Collectible.Type.ColorSwitch) {
						// Found the switcher, return the color
						if (c.colorTypes.Length >= 4) {
							return ColorModel.Preset.Random;
						}
						int index = RandomModel.Range(0, c.colorTypes.Length);
						return c.colorTypes[index];
					}
				} else if (activeItems[j].endlessForceSwitch != ColorModel.Preset.None) {
					Debug.LogFormat("NEXT COLOR from {0} to {1} gives {2}", after.name, activeItems[j].name, activeItems[j].endlessForceSwitch);
					return activeItems[j].endlessForceSwitch;
				}
			}
		}
		return ColorModel.Preset.None;
	}
	
	/// <summary>
	/// Sorts higher items first; heights equal within Epsilon compare as equal.
	/// </summary>
	private static int CompareItemHeight(Tether.LevelItem lhs, Tether.LevelItem rhs) {
		if (lhs == rhs) {
			return 0;
		}
		
		float compVal = lhs.getPosition().y - rhs.getPosition().y;
		if (Mathf.Abs(compVal) > Mathf.Epsilon) {
			if (compVal < 0) {
				return 1;
			} else if (compVal > 0) {
				return -1;
			}
		}

		return 0;
	}
	
	/// <summary>
	/// Picks the safe item whose position is nearest below targetPos along layoutDir, accepting
	/// ones up to half their size above it.
	/// </summary>
	private Tether.LevelItem getSafeItemUnder(Vector3 targetPos) {
		float closestDist = float.MaxValue;
		int index = -1;
		
		for (int i = activeItems.Count, j = 0; j < i; j++) {
			Tether.LevelItem item = activeItems[j];
			if (!item.isSafe) {
				continue;
			}
			
			Vector3 diff = targetPos - item.getPosition();
			float dist = Vector3.Dot(layoutDir, diff);
			
			if (dist >= item.size * -0.5f && closestDist > dist) {
				closestDist = dist;
				index = j;
			}
		}
		
		if (index < 0) {
			return null;
		}
		
		return activeItems[index];
	}

	public Vector3 getSafeZoneOver(Vector3 targetPos, bool allowUnderIfInside)
	{
		float closestDist = float.MaxValue;
		int index = -1;
		// With allowUnderIfInside, a target up to half an item's size above its centre still picks
		// that item.
		float insideThreshold = allowUnderIfInside ? -0.5f : 0f; //If targetPos is within this "below" amount of a safe spot don't recalc
		
		for (int i = activeItems.Count, j = 0; j < i; j++) {
			Tether.LevelItem item = activeItems[j];
			if (!item.isSafe) {
				continue;
			}
			
			Vector3 diff = item.getPosition() - targetPos;
			float dist = Vector3.Dot(layoutDir, diff);
			
			if (dist >= item.size * insideThreshold && closestDist > dist) {
				closestDist = dist;
				index = j;
			}
		}
		
		// If there is no safe obstacle over, return the targetPos walue
		if (index < 0) {
			return targetPos;
		}
		
		Tether.LevelItem safeItem = activeItems[index];
		
		// Put the new target near the bottom of the  safe item
		Vector3 itemPos = safeItem.getPosition();
		// For example a size of 10 puts the target 3 units below the item's centre.
		itemPos -= layoutDir * (safeItem.size * 0.3f);
		
		return itemPos;
	}
	
	/// <summary>
	/// Returns the nearest edge of the first unsafe item whose half-size covers targetPos along
	/// layoutDir; zero-size items are skipped.
	/// </summary>
	public Vector3 getSafeLocation(Vector3 startPos, Vector3 targetPos, bool allowBuffer = true)
	{
		for (int i = activeItems.Count, j = 0; j < i; j++) {
			Tether.LevelItem item = activeItems[j];
			if (item.isSafe || item.size <= Mathf.Epsilon) {
				continue;
			}
			
			Vector3 itemPos = item.getPosition();
			float itemsize = item.size * 0.5f;
			
			Vector3 diff = targetPos - itemPos;
			float dist = Vector3.Dot(layoutDir, diff);
			
			// We are under this block
			if (dist < 0 && -dist < itemsize) {
				// Move down to this block
				Vector3 bufferPos = itemPos - itemsize * layoutDir;	// Move below the next item a little
				return bufferPos;
			} else if (dist > 0 && dist < itemsize) {
				// Move up to this block
				Vector3 bufferPos = itemPos + itemsize * layoutDir;
				return bufferPos;
			}
		}
		
		return targetPos;
	}
	
	// Returns a position just inside a safe block
	public Vector3 getSafeLocation(Vector3 fromPos, Tether.LevelItem fromItem) {
		Tether.LevelItem safestItem = getSafeItemUnder(fromPos);
		Tether.LevelItem toItem = null;
		if (fromItem != null) {
			toItem = getSafeItemUnder(fromItem.getPosition());
		}
		
		if (safestItem != null) {
			// If it matches toItem, or fromItem, that's the best case NOW
			if (toItem != null && toItem != safestItem) {
				Vector3 diff = safestItem.getPosition() - toItem.getPosition();
				float dist = Vector3.Dot(diff, layoutDir);
				if (dist > 0) {
					return getSafeLocationFromItem(safestItem);
				} else {
					return getSafeLocationFromItem(toItem);
				}
			}
			return getSafeLocationFromItem(safestItem);
		} else if (toItem != null) {
			return getSafeLocationFromItem(toItem);
		}
		
		// Nothing found: return the item position, or fromPos without an item
		if (fromItem == null) {
			return fromPos;
		}
		return fromItem.getPosition();
	}
	
	private Vector3 getSafeLocationFromItem(Tether.LevelItem safeItem) {
		// For example with size 10 the offset is 10 * (0.3 - 0.5) = -2, so 2 units below centre.
		float offset = safeItem.size * (safeRespawnPosition - 0.5f);
		Vector3 ret = safeItem.getPosition() + offset * layoutDir;
		return ret;
	}
}
