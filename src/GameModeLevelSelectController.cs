using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Tether;
using Anim=Tether.Anim;

public class GameModeLevelSelectController : MonoBehaviour {
	public GameUnlockViewColorSwitch gameUnlockView;

	[Header("Header")]
	public Graphic titleBG;
	public Text title; // Set color text left-side Graphic.color
	public Text levelDone;
	public Text levelMax;

	[Header("Level Table")]
	public Transform levelParent; // spawn prefabs here
	public GameObject levelRowPrefab; // a group of 4
	public GameObject levelSpacerPrefab; // in-between every group
	public GameObject groupHeaderPrefab;
	public GameObject secretRevealFxPrefab;
	Tether.PrefabPool prefabPool; // to spawn from
	public Transform prefabParent; // to hide unused things within
	List<GameObject> activeLevelRows; // one for each row of 4, clear on show
	List<LevelSelectLevelView> secretLevels; // for special reveal
	GameObject[] activeHeaders; // 1:1 with GameModeModel.LevelDifficulty enum
	public Transform[] bottomSpacers; // move them to bottom after sorting

	// Legacy support for internal endless runs
	public GameObject endlessRow; // added to the end directly, never hide

	public AppModel.Mode currentMode;

	private bool hiding;

	public GridLayoutGroup gridLayout;
	public static bool unlockAll;

	public static GameModeLevelSelectController instance = null;

	// -----------------------------------------------------------
	public Color[] bannerColors; // Any default even if not in top 1-10

	public GameObject[] headerBtns; // 1:1 corresponds to LevelDifficulty enum

	// For tap to start
	public static bool jumpToEnd; // Any mode pressed 'EndLevels'
	public static int jumpToLevel; // index of present casual mode to set active

	// Constant game params
	// -----------------------------------------------------------
	public float defaultRowHeight = 140f; // cheats front-end params for saftey

	// Scroll to start params
	public float scrollToBuffer = -50f; // Allow it to stop just a bit short/long
	public float scrollAnimTime = 0.5f;
	public Anim.Modes scrollAnimMode = Anim.Modes.EaseOut;

	// Fix the 'safe/best score' on large mode (exception to rules)
	// -----------------------------------------------------------
	// Show Huge by default at top, else above 'Challenges', false = matches page
	public bool showEndlessFirst = true;

	// ==================== ENTRY POINTS ========================
	// -----------------------------------------------------------
	void Awake() {
		unlockAll = Tether.Inventory.Instance.checkItemOwned(IAPItem.UnlockLevels.ToString());
		instance = this;

		prefabPool = new Tether.PrefabPool(prefabParent);
		prefabPool.warmup(levelRowPrefab, 15);
		prefabPool.warmup(levelSpacerPrefab, 10);
		prefabPool.warmup(groupHeaderPrefab, 1);

		activeLevelRows = new List<GameObject>();

		// Indexed by (int)LevelDifficulty, so headerBtns must have an entry for every difficulty
		// value used, or spawnGroupHeader indexes past the end.
		activeHeaders = new GameObject[headerBtns.Count()]; // easy support for 'skipping' some depending on which exist 
		for (int i = 0; i < headerBtns.Count(); i++) {
			activeHeaders[i] = null;
		}

		secretLevels = new List<LevelSelectLevelView> ();
	}

	// Pressing Escape/back button will take them to the main menu
	void Update() {
		if (Input.GetKeyDown(KeyCode.Escape)) {
			hide();
		}
	}

	// Reset arrays to non dirty state, only called when changing modes
	void OnDisable() {
		// Pooled rows and headers go back under prefabParent so the next show starts with an empty
		// level table.
		disableActiveLevels();
		// Lets the next hide() run again after the panel is reopened.
		hiding = false; // reset for next show
	}
		
	void disableActiveLevels() {
		foreach (var refGroup in activeLevelRows) {
			// Reparenting keeps pooled objects out of the table layout while they sit unused.
			refGroup.transform.SetParent(prefabParent, false);
			refGroup.Deactivate();
		}
		activeLevelRows.Clear();

		for (int i = 0; i < activeHeaders.Count(); i++) {
			if (activeHeaders[i] != null) {
				activeHeaders[i].transform.SetParent(prefabParent, false);
				activeHeaders[i].Deactivate();
				activeHeaders[i] = null;
			}
		}

		foreach (var go in headerBtns) {
			go.Deactivate();
		}

		if (endlessRow != null) {
			endlessRow.Deactivate();
		}
	}
		
	public void show(AppModel.Mode modeID, string titleText, Color colorBG, GameObject newEndlessRow, bool playButtonTap = true) {
		StartCoroutine(Anim.fadeIn(gameObject, 0.3f));
		scrollToStart(playButtonTap);

		endlessRow = newEndlessRow;
		titleBG.color = colorBG;
		title.text = titleText;
		ProgressModel.ModeData mode = ProgressModel.Instance.findMode(modeID);
		if (mode == null) {
			Debug.LogFormat("ERROR: Unable to find mode {0}", modeID);
			return;
		}

		// Rows are torn down on a mode change; refresh() below tears them down in every case
		// anyway.
		if (modeID != currentMode) {
			disableActiveLevels();
		}
		currentMode = modeID;

		if (GameModeLevelSelectController.jumpToEnd) {
			GameModeLevelSelectController.jumpToEnd = false;
			StartCoroutine(scrollToEndNextFrame());
		} else if (GameModeLevelSelectController.jumpToLevel > 0) {
			StartCoroutine(scrollToEndNextFrame(GameModeLevelSelectController.jumpToLevel));
			GameModeLevelSelectController.jumpToLevel = 0;
		}

		// The reveal runs once per mode; MarkRevealedSecret at the end of the coroutine stops it
		// repeating.
		if (GameModeModel.Instance.ShouldRevealSecret(currentMode)) {
			StartCoroutine(secretLevelBusiness());
		}

		// Cancelling a mode may never let us know it was actually active, track here 
		Analytics.track("ModeSelect", "Mode", modeID.ToString(), "Completed", 
			mode.countDone(), "Position", mode.countOpen(), Analytics.AnalyticsLevel.Minimal);

		// Runs after currentMode is set, because refresh() rebuilds the table for currentMode.
		refresh();
	}

	// Must wait 1 frame for hints() to activate
	IEnumerator scrollToEndNextFrame(int level = 0) {
		// Waits one frame so the layout has placed the headers before their positions are read.
		yield return null;

		// A level above zero scrolls to that level's group instead of the end.
		float targetPos = getHeaderPosition(level > 0 ? GameModeModel.Instance.getDifficultyForLevel(currentMode, level) : GameModeModel.LevelDifficulty.BeyondLast);
		levelParent.localPosition = Vector3.up * targetPos;
	}

	IEnumerator secretLevelBusiness() {
		// Two end-of-frame waits let the table spawned by refresh() lay out, so secret level views
		// exist and header positions are valid before scrolling.
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		// Secret levels are blanked first, then faded back in one by one.
		hideSecretLevels(); // do in 1 frame
		revealSecretLevels(); // finish rendering 1 frame
		scrollToHeader(GameModeModel.LevelDifficulty.Secret);
		GameModeModel.Instance.MarkRevealedSecret(currentMode);
	}

	void hideSecretLevels() {
		foreach (var item in secretLevels) {
			item.gameObject.setAlpha(0f);
		}
	}

	IEnumerator revealOne(float delay, GameObject level) {
		yield return new WaitForSeconds(delay);

		if (secretRevealFxPrefab != null) {
			var item = prefabPool.getInstance(secretRevealFxPrefab);
			if (item != null) {
				var itemT = item.transform;
				itemT.position = level.transform.position;
				itemT.localScale = new Vector3 (.5f, .5f, .5f);
				// Parenting to the level makes the effect follow it; set after position so it
				// lands on the level's world position.
				itemT.SetParent (level.transform);
			}
		}

		StartCoroutine (Anim.fadeIn (level.gameObject, 0.6f, 0.3f));
	}

	void revealSecretLevels() {
		// Staggered start: first level after 0.5 s, then 0.7 s, 0.9 s and so on for each further
		// secret level.
		float delay = 0.5f;
		foreach (var item in secretLevels) {
			StartCoroutine (revealOne (delay, item.gameObject));
			delay += 0.2f;
		}
	}

	// -----------------------------------------------------------

	// Keep current difficulty area, add things below until the end
	public void refresh() {
		// Rebuilds the whole table from saved progress, so it is also called after a level is
		// unlocked.
		disableActiveLevels();

		ProgressModel.ModeData mode = ProgressModel.Instance.findMode(currentMode);
		int numGroups = GameModeModel.Instance.countGroups(currentMode); // accounts for 'unlockAll'
		showWithGroups(mode, numGroups);

		// Now's a safe time to preload next ad
		if (AdModel.Instance.loadRewardVideo()) {
			AdModel.Instance.loadNewBanner();
		}
	}

	void spawnGroupHeader(GameModeModel.LevelDifficulty which) {
		string txt = which.ToString().ToUpper();
		var newItem = prefabPool.getInstance(groupHeaderPrefab);
		newItem.transform.SetParent(levelParent, false);

		// Colours wrap around: with 3 banner colours, difficulty 4 uses colour 1.
		var color = bannerColors[((int)which) % bannerColors.Length];
		// Only one header per difficulty is tracked; a second spawn of the same difficulty
		// overwrites the slot.
		activeHeaders[(int)which] = newItem;

		// Since we spawned a GO, need to find the 'show' callback since it may not be the root GO
		var headerView = newItem.GetComponent<GameLevelGroupView>();
		if (headerView != null) {
			headerView.show(txt, color);
		}
	}

	LevelSelectLevelRow spawnLevelGroupRow() { // always 4 per
		var newRow = prefabPool.getInstance(levelRowPrefab);
		activeLevelRows.Add(newRow);

		newRow.transform.SetParent(levelParent, false);

		var groupView = newRow.GetComponent<LevelSelectLevelRow>();
		// Pooled rows keep old slot contents, so they are cleared before refilling.
		groupView.clear();
		return groupView;
	}

	void spawnSpacer() {
		if (levelSpacerPrefab != null) {
			var newItem = prefabPool.getInstance(levelSpacerPrefab);
			activeLevelRows.Add(newItem);
			newItem.transform.SetParent(levelParent, false);
		}
	}

	// Make it apparent so they at least know it's there
	void showHeaderButtons() {
		foreach (GameModeModel.LevelDifficulty diff in GameModeModel.ChallengeDifficulties) {
			// Buttons are indexed by difficulty value, so headerBtns order must follow the
			// LevelDifficulty enum.
			var header = headerBtns[(int)diff];
			if (GameModeModel.Instance.getLevelsForGroup(currentMode, diff) > 0) {
				header.Activate();
			} else {
				header.Deactivate();
			}
		}

		// Endless
		const int numHeaderButtons = 5; // DRY
		// The fifth button stands for endless and only shows when this mode has an endless row.
		var endlessHeaderBtn = headerBtns[numHeaderButtons - 1];
		if (endlessRow != null) {
			endlessHeaderBtn.Activate();
		} else {
			endlessHeaderBtn.Deactivate();
		}
	}

	// Spawn a row for each group, show the endless at the top, new 1.1
	void showWithGroups(ProgressModel.ModeData mode, int numGroups) {
		LevelSelectLevelRow workingGroupView = null; 

		showHeaderButtons();

		const int numInRow = 4;
		// The level count includes secret levels only once they are unlocked for this mode.
		int levelsInMode = GameModeModel.Instance.countLevels(mode.id, GameModeModel.Instance.AreSecretsUnlocked(mode.id));

		// Spawn some groups
		int countDone = 0;

		GameModeModel.LevelDifficulty lastDiff = GameModeModel.LevelDifficulty.None;
		GameModeModel.LevelDifficulty diff = GameModeModel.LevelDifficulty.None;
		int levelInGroup = 0;
		int remainingInRow = 0;
		int groupCounter = 0; // counts how many groups there are and changes behavior when first

		if (showEndlessFirst && endlessRow != null) {
			spawnGroupHeader(GameModeModel.LevelDifficulty.Endless);
			endlessRow.Activate();
			endlessRow.transform.SetParent(levelParent, false);
			endlessRow.transform.SetAsLastSibling();
		}

		// A new list each rebuild, so the reveal only fades levels from the current table.
		secretLevels = new List<LevelSelectLevelView>();

		for (int ix = 0; ix < levelsInMode; ix++) {
			GameModeModel.LevelDifficulty currentDiff = GameModeModel.Instance.getDifficultyForLevel(currentMode, ix);
			// Level group header
			if (lastDiff != currentDiff) {
				lastDiff = currentDiff;
				remainingInRow = 0;
				diff = currentDiff;
				levelInGroup = 0;

				// No point spawning this if there are no groups!
				if (numGroups > 0) {
					spawnGroupHeader(currentDiff); 
				}

				// Resetting makes the first row of each group skip the spacer.
				groupCounter = 0;
			}

			// Spawn next row
			if (remainingInRow <= 0) {
				// Spawn spacer before all but first
				if (groupCounter > 0) {
					spawnSpacer();
				}
				groupCounter++;

				remainingInRow = numInRow;
				workingGroupView = spawnLevelGroupRow();
			}

			// Fill unlock state (for diff + level)
			bool open = mode.getOpen(diff, levelInGroup);
			// Buying the unlock-levels item opens every level regardless of saved progress.
			bool unlock = open || unlockAll;
			bool complete = mode.getDone(diff, levelInGroup);
			if (complete) countDone++;

			// Model manages this by trying to unlock the next group, try on spawn?
			bool groupAbove = (levelInGroup > 0) && mode.getOpen(diff, levelInGroup - 1);

			if (workingGroupView != null) {
				// assumes activateSlot never returns a NULL result
				var levelView = workingGroupView.activateSlot(numInRow - remainingInRow);
				if (currentDiff == GameModeModel.LevelDifficulty.Secret && levelView != null) {
					secretLevels.Add(levelView);
				}

				// Resets alpha because pooled views may still be faded out from an earlier secret
				// reveal.
				levelView.gameObject.setAlpha (1f);
				remainingInRow--;
				levelView.setLevel(diff, levelInGroup, ix, !unlock, (!unlock && groupAbove), complete);
			}

			levelInGroup++;
		}			

		// Spawn endless header
		if (!showEndlessFirst && endlessRow != null) {
			spawnGroupHeader(GameModeModel.LevelDifficulty.Endless);
			endlessRow.Activate();
			endlessRow.transform.SetParent(levelParent, false);
			endlessRow.transform.SetAsLastSibling();
		}

		// Set new summary stat
		levelDone.text = Formatter.commaSep(countDone);
		levelMax.text = Formatter.commaSep(levelsInMode);

		// Move bottom-spacer to the end
		foreach (var hintSpace in bottomSpacers) {
			// Spacers go last so they stay below every spawned row and header.
			hintSpace.SetAsLastSibling ();
		}
	}

	// =============== BUTTON INPUT EVENTS ======================
	// -----------------------------------------------------------
	public void hide() {
		if (hiding) return;
		MasterAudioModel.playButtonTap();

		// Set before the fade starts so repeated back presses during the 0.3 s fade are ignored.
		hiding = true; // multiple backbutton presses could queue up
		gameUnlockView.gameObject.Deactivate(); // an open offer goes with the list
		StartCoroutine(Anim.fadeOut(gameObject, 0.3f, 0, Anim.Modes.EaseInOut, delegate
		{
			// callback
			GameModeSelectController.instance.gameObject.Activate();
			gameObject.Deactivate();

		}));
	}

	public void playLevel(GameModeModel.LevelDifficulty diff, int level) {
		MasterAudioModel.playButtonTap();

		AppModel.ActiveMode = currentMode;
		AppModel.ActiveDifficulty = diff;
		AppModel.ActiveLevel = level;
		// The display number comes from the model and can differ from the index within the group.
		AppModel.ActiveDisplayLevel = GameModeModel.Instance.getDisplayLevel(AppModel.ActiveMode, diff, level);

		Tether.TransitionView.LoadScene(AppModel.GameScene);
	}

	public void scrollToStart(bool playButtonTap)
	{
		if (playButtonTap)
		{
			MasterAudioModel.playButtonTap();
		}

		// Puts the top of the table at the centre of the parent's height, so a 1000-high viewport
		// gives y = 500.
		float height = ((RectTransform)levelParent.parent).rect.height * 0.5f;
		levelParent.localPosition = Vector3.up * height;
	}

	public void scrollToLevel(int level) {
		// Focus enough to narrown down whether it's in 'casual' challenges or 'Hard' challenges
		GameModeModel.LevelDifficulty diff = GameModeModel.Instance.getDifficultyForLevel(currentMode, level);
		scrollToHeader(diff);
	}

	public void scrollToEnd() {
		float targetPos = getHeaderPosition(GameModeModel.LevelDifficulty.BeyondLast);
		levelParent.localPosition = Vector3.up * targetPos;
	}

	// -----------------------------------------------------------
	private float getHeaderPosition(GameModeModel.LevelDifficulty diff) {
		// Safety Check
		int diffIx = (int)diff;
		// Walks down from the requested difficulty to the nearest one that has a header, clamping
		// to the array end first.
		for (int i = 0; i < activeHeaders.Length; i++) {
			if (diffIx >= activeHeaders.Length) {
				diffIx = activeHeaders.Length - 1;
			}

			if (activeHeaders[diffIx] == null && diffIx > 0) {
				diffIx--;
			} else {
				break;
			}

			if (diffIx <= 0) {
				break;
			}
		}

		// Compute position
		float targetPosY = 0;
		if (activeHeaders[diffIx] != null) {
			targetPosY = activeHeaders[diffIx].transform.localPosition.y;
		}

		// find bounds
		float height = ((RectTransform)levelParent.parent).rect.height * 0.5f;
		float buffer = scrollToBuffer;
		// The smaller value wins, so the scroll never passes the bottom of the table; with
		// half-height 500, header y −800 and buffer −50 the header target is 1250.
		float scrollToHeaderY = height - targetPosY + buffer;
		float tableHeight = ((RectTransform)levelParent).rect.height;
		float scrollToEndY = tableHeight - height + buffer;

		return Mathf.Min(scrollToHeaderY, scrollToEndY);
	}

	// Try to scroll header to the selected item, clamp to top and bottom ends of the table
	public void scrollToHeader(GameModeModel.LevelDifficulty diff) {
		MasterAudioModel.playButtonTap();
		float targetPos = getHeaderPosition(diff);
		StartCoroutine(Anim.localMove(levelParent, levelParent.localPosition, Vector3.up * targetPos, scrollAnimTime, 0, scrollAnimMode));
	}

	// For scrolling using int difficultyID as opposed to enum
	public void scrollToHeader(int diff) {
		scrollToHeader((GameModeModel.LevelDifficulty)diff);
	}

	public void tryUnlockLevel(GameModeModel.LevelDifficulty diff, int level) {
		MasterAudioModel.playButtonTap();
		// With ads unavailable, a failure notice is placed under the parent SmartCanvas instead.
		if (AdModel.Instance.canShowAds()) {
			gameUnlockView.show(() => {
				Tether.TransitionView.ShowRewardVideo("UnlockLevel", () => {
					ProgressModel.ModeData mode = ProgressModel.Instance.findMode(currentMode);
					// Runs only after the reward video finishes, then saves and rebuilds so the
					// level shows as open.
					mode.setOpen(diff, level);

					ProgressModel.Instance.requestSave();
					ProgressModel.Instance.save(false);
					refresh();
				});
			});
		} else {
			SmartCanvas canvasWithAdBlocker = GetComponentInParent<SmartCanvas>();
			Object.Instantiate(Resources.Load ("ad-fail-fill"), canvasWithAdBlocker.transform);
		}
	}
}
