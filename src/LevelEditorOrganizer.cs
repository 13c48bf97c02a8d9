using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json.Linq;
using Tether;

// Automatically configures the layout of level items that are children of this object.
public class LevelEditorOrganizer : MonoBehaviour, ILevelItemManager
{
	public bool						pauseOffscreenObstacles = false;

	public static LevelEditorOrganizer		Instance = null;

	public LevelLayoutStyle					layoutStyle;
	private LevelLayoutStyle				lastLayoutStyle = LevelLayoutStyle.StackVertical;
	private LevelLayoutDelegate				layout = null;
	public ObstacleCatalog[]				catalogs;
	public	GameModeController[]			allModes;	// complete set of modes that the parent object could configure for.

	private List<LevelItem>					activeItems = null;

	private void Awake()
	{
		Instance = this;
	}

	public void setExternalLayoutDelegate(LevelLayoutDelegate newDel) {
		layout = newDel;

		reflowLevel();
	}

	private void setupLayoutDelegate() {
		if (layout != null && lastLayoutStyle == layoutStyle) {
			return;
		}
		lastLayoutStyle = layoutStyle;

		switch (layoutStyle) {
		case LevelLayoutStyle.StackVertical:
		default:
			layout = new LevelLayoutDelegateStackVert();
			break;

		case LevelLayoutStyle.Grid:
			layout = new LevelLayoutDelegateGrid();
			break;

		case LevelLayoutStyle.Launch:
			layout = new LevelLayoutDelegateLaunch();
			break;

		case LevelLayoutStyle.Gravity:
			layout = new LevelLayoutDelegateGravity();
			break;
		}
	}

	public bool forceSavePos() {
		if (layout != null) {
			return layout.forceSavePos();
		}
		return false;
	}

	public GameModeController getMode(AppModel.Mode activeMode) {
		if (allModes != null) {
			for (int i = 0; i < allModes.Length; i++) {
				GameModeController mod = allModes[i];
				if (mod == null) {
					continue;
				}

				if (mod.supportsMode(activeMode))
					return mod;
			}
		}
		return null;
	}

	public void updateMode(AppModel.Mode activeMode) {
		if (allModes != null) {
			for (int i = 0; i < allModes.Length; i++) {
				GameModeController mod = allModes[i];
				if (mod == null) {
					continue;
				}

				if (mod.supportsMode(activeMode))
					return;
			}
		}
	}

	private void setupItemCullingGroups() {
		Camera playerCamera = Camera.main;

		int childCount = transform.childCount;
		for (int i = 0; i < childCount; i++) {
			Transform child = transform.GetChild(i);
			LevelItem itm = child.gameObject.GetComponent<LevelItem>();
			if (itm != null) {
				itm.setCullingGroup(playerCamera);
			}
		}
	}

	public void updateInRangeObstacles() {
		ColorSwitchCamera playerCamera = Camera.main.GetComponent<ColorSwitchCamera>();
		if (playerCamera == null) {
			return;
		}
			
		float buffer = 3f;
		Vector2 camBounds = playerCamera.getVisibleBounds();
		Vector3 playPos = playerCamera.transform.position;

		int childCount = transform.childCount;
		for (int i = 0; i < childCount; ++i) {
			Transform child = transform.GetChild(i);
			LevelItem levelItem = child.gameObject.GetComponent<LevelItem>();
			if (levelItem != null) {
				levelItem.checkVisibleBounds(playerCamera, camBounds, buffer);
			}
		}
	}

	public int countGaps(int which = -1) {
		if (which >= 0) {
			return catalogs[which].countGaps();
		} else if (which < catalogs.Length) {
			int count = 0;
			foreach (ObstacleCatalog cat in catalogs) {
				count += cat.countGaps();
			}
			return count;
		} else {
			return 0;
		}
	}

	public int countCollectibles(int which = -1) {
		if (which >= 0) {
			return catalogs[which].countCollectibles();
		} else if (which < catalogs.Length) {
			int count = 0;
			foreach (ObstacleCatalog cat in catalogs) {
				count += cat.countCollectibles();
			}
			return count;
		} else {
			return 0;
		}
	}

	public int countObstacles(int which = -1) {
		if (which >= 0) {
			return catalogs[which].countObstacles();
		} else if (which < catalogs.Length) {
			int count = 0;
			foreach (ObstacleCatalog cat in catalogs) {
				count += cat.countObstacles();
			}
			return count;
		} else {
			return 0;
		}
	}

	private GameObject findPrefab(string name) {
		foreach (var cat in catalogs) {
			var prefab = cat.findPrefab(name);
			if (prefab != null) {
				return prefab;
			}
		}
		return null;
	}

	public List<string> spawnObstacles(List<LevelLayoutLoader.ObstacleEntry> entries) {
		List<string> missingObstacles = new List<string>();
		for (int i = 0; i < entries.Count; i++) {
			var prefab = findPrefab(entries[i].name);
			if (prefab != null) {
				spawnPrefab(prefab, entries[i].name, entries[i]);
			} else {
				Debug.LogWarningFormat("Unable to find level layout prefab {0}", entries[i].name);
				missingObstacles.Add(entries[i].name);
			}
		}
		return missingObstacles;
	}

	public void spawnPrefab(GameObject prefab, string spawnName, LevelLayoutLoader.ObstacleEntry entry = null) {
		#if UNITY_EDITOR
		var obj = (GameObject)UnityEditor.PrefabUtility.InstantiatePrefab(prefab);
		#else
		var obj = Instantiate(prefab);
		#endif
		if (obj == null) {
			Debug.LogWarningFormat("Failed to instantiate {0}", spawnName);
			return;
		}

		var item = obj.GetComponent<LevelItem>();
		item.spawnName = spawnName;
		if (entry != null) {
			item.updateFromEntry(entry);
		}
		obj.transform.SetParent(transform, false);
		// force awake
		for (int i = obj.transform.childCount - 1; i >= 0; i--) {
			var child = obj.transform.GetChild(i).gameObject;
			child.SetActive(false);
			child.SetActive(true);
		}
	}

	private bool updateToModeCatalogs(GameModeController ctrl) {
		return false;
	}

	private void purgeEndItems(GameModeController ctrl) {
	}

	public void reflowLevel(){
		if (activeItems == null) {
			activeItems = new List<LevelItem>();
		} else {
			activeItems.Clear();
		}


		setupLayoutDelegate();
		layout.init();

		int childCount = transform.childCount;
		for (int i = 0; i < childCount; i++) {
			Transform child = transform.GetChild(i);
			LevelItem itm = child.gameObject.GetComponent<LevelItem>();
			if (itm != null) {
				activeItems.Add(itm);
				if (itm.isEnd) {
					itm.transform.SetAsLastSibling();
					break;
				}
			}
		}

		for (int i = 0; i < childCount; i++) {
			Transform child = transform.GetChild(i);

			Vector3 oldPos = child.localPosition;

			LevelItem itm = child.gameObject.GetComponent<LevelItem>();
			if (itm == null) {
				continue;
			}
			itm.mTransform = child;
			layout.placeNextItem(itm, activeItems, i, childCount);

			if ((child.localPosition - oldPos).sqrMagnitude > 0.01f) {
				updateChildren(child);
			}
		}
	}

	private void updateChildren(Transform obj) {
		// because the layout algorithm runs in awake, the colliders won't interact w/ the physics engine to properly report a collision if that object 'teleports'.
		// Disable/reenable the colliders on all of this objects children so it 'cleans' up the physics engine's knowledge of the colliders.
	
		var colliders = obj.gameObject.GetComponentsInChildren<Collider2D>();
		if (colliders != null) {
			foreach (Collider2D col in colliders) {
				col.enabled = false;
				col.enabled = true;
			}
		}
	}

	public Collectible getNextSwitcher(LevelItem after) {
		int childCount = transform.childCount;
	
		bool found = after == null;
		for (int i = 0; i < childCount; i++) {
			Transform child = transform.GetChild(i);
			LevelItem itm = child.gameObject.GetComponent<LevelItem>();
			if (found) {
				if (itm is Collectible) {
					Collectible col = (Collectible) itm;
					if (col.type == Collectible.Type.ColorSwitch)
						return col;
				}
			} else {
				if (itm == after) {
					found = true;
				}
			}
		}
	
		return null;
	}

	public LevelItem getNextItem(LevelItem after) {
		int childCount = transform.childCount;
	
		bool found = after == null;
		for (int i = 0; i < childCount; i++) {
			Transform child = transform.GetChild(i);
			LevelItem itm = child.gameObject.GetComponent<LevelItem>();
			if (found)
				return itm;
			else if (itm == after) {
				found = true;
			}
		}
	
		return null;
	}
}
