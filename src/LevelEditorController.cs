/*
 * Edits level layouts built from LevelItem children of this object and reads and writes them as
 * JSON. Loading clears the children, spawns the file's entries through LevelEditorOrganizer and
 * reflows the level. Saving walks the children and writes one entry each under "obstacles".
 * currentLevelFile links the two: a load sets it, clearLayout empties it, and saveLevelLayout uses
 * it to pick the target path before pointing it at the written file. loadNextLevel and
 * loadPrevLevel step through the mode's catalog by the current file's name.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Tether;
using AOT;


public class LevelEditorController : MonoBehaviour
{
    /// <summary>
    /// Applied to AppModel and the organizer on every load, and used for catalog lookup and new
    /// file names.
    /// </summary>
    public AppModel.Mode targetMode = AppModel.Mode.ClassicChallenge;

    [HideInInspector]
    public string currentLevelFile = string.Empty;

    private void updateMode()
    {
        AppModel.ActiveMode = targetMode;

        LevelEditorOrganizer organizer = gameObject.GetComponent<LevelEditorOrganizer>();
        if (organizer != null)
        {
            organizer.updateMode(targetMode);
        }
    }

    public void loadNextLevel()
    {

        loadLevelBeside(1);
    }

    public void loadPrevLevel()
    {

        loadLevelBeside(-1);
    }

    /// <summary>
    /// Loads the level file step places (1 or -1) from the current one among targetMode's files.
    /// </summary>
    private void loadLevelBeside(int step)
    {
        // The level files of targetMode are its mode's ModeLevelCatalog: easy, medium, hard, then
        // secret, each file once.
        LevelEditorOrganizer organizer = gameObject.GetComponent<LevelEditorOrganizer>();
        GameModeController mode = (organizer != null) ? organizer.getMode(targetMode) : null;
        ModeLevelCatalog catalog = (mode != null) ? mode.GetComponent<ModeLevelCatalog>() : null;
        List<TextAsset> files = new List<TextAsset>();
        if (catalog != null)
        {
            foreach (TextAsset[] group in new TextAsset[][] { catalog.easyLevels, catalog.mediumLevels, catalog.hardLevels, catalog.secretLevels })
            {
                if (group == null)
                {
                    continue;
                }
                foreach (TextAsset file in group)
                {
                    // Files are matched by name, so a level listed in two groups keeps only its
                    // first place; a name in both easy and hard stays among the easy ones.
                    if (file != null && !files.Exists(f => f.name == file.name))
                    {
                        files.Add(file);
                    }
                }
            }
        }
        if (files.Count == 0)
        {
            Debug.LogWarningFormat("No level files for mode {0}", targetMode);
            return;
        }

        // The current file is found by name (a saved copy keeps the name of its level).
        string current = System.IO.Path.GetFileNameWithoutExtension(currentLevelFile);
        int index = files.FindIndex(f => f.name == current);
        // Without a current level the first comes next (the last before); past either end it wraps.
        index = (index < 0) ? (step > 0 ? 0 : files.Count - 1) : (index + files.Count + step) % files.Count;
        loadLevelLayoutFromAsset(files[index]);
    }

    private void loadLevelLayoutFromAsset(TextAsset asset)
    {
        LevelEditorOrganizer organizer = gameObject.GetComponent<LevelEditorOrganizer>();
        if (asset == null || organizer == null)
        {
            Debug.LogWarning("Unable to load level layout: no layout file or no organizer");
            return;
        }
        // The mode is switched before the old layout is cleared and the new entries are spawned.
        updateMode();

        // The file holds its own start and end, so everything goes.
        clearLayout(true);
        List<LevelLayoutLoader.ObstacleEntry> entries = LevelLayoutLoader.Instance.loadObstacles(asset);
        // spawnObstacles returns the names it had no prefab for; the other entries are still
        // placed and the load goes on.
        List<string> missing = organizer.spawnObstacles(entries);
        if (missing.Count > 0)
        {
            Debug.LogWarningFormat("Level layout {0}: no prefab for {1}", asset.name, string.Join(", ", missing));
        }
        organizer.reflowLevel();

        // clearLayout has just emptied currentLevelFile, so it is set again here to the asset name
        // that loadLevelBeside matches on.
        currentLevelFile = asset.name;
    }

    public void loadLevelLayout()
    {
        // currentLevelFile is a file (one saved before, or one the caller names) or a shipped level,
        // read through Resources by its path or by its name under Levels/.
        string file = currentLevelFile;
        TextAsset asset = null;
        // A path that exists on disk wins over a Resources name. The text is wrapped in a
        // TextAsset named after the file, so matching by name still works.
        if (file.Length > 0 && System.IO.File.Exists(file))
        {
            asset = new TextAsset(System.IO.File.ReadAllText(file));
            asset.name = System.IO.Path.GetFileNameWithoutExtension(file);
        }
        else if (file.Length > 0)
        {
            // Resources paths are relative to a Resources folder and have no extension; the bare
            // name is tried first, then the name under Levels/.
            asset = Resources.Load<TextAsset>(file);
            if (asset == null)
            {
                asset = Resources.Load<TextAsset>("Levels/" + file);
            }
        }
        // When nothing is found, the scene and currentLevelFile stay as they were.
        if (asset == null)
        {
            Debug.LogWarningFormat("Unable to find level layout '{0}'", file);
            return;
        }

        loadLevelLayoutFromAsset(asset);
        // A file keeps its full path, so saving writes back to it.
        currentLevelFile = file;
    }

    public void saveLevelLayout(bool isNew)
    {
        // Saving over a layout needs a current file; saving a new one always proceeds.
        if (!isNew && !canSaveExistingLayout())
        {
            Debug.LogWarning("No level file to save into: save it as a new layout");
            return;
        }

        // Stacked layouts place items themselves, so positions are kept only when the layout
        // asks for them or an item has its own offset.
        LevelEditorOrganizer organizer = gameObject.GetComponent<LevelEditorOrganizer>();
        // Without an organizer positions are not forced, so only items with a non-zero startPos
        // get a "pos" entry.
        bool savePos = organizer != null && organizer.forceSavePos();
        Newtonsoft.Json.Linq.JArray list = new Newtonsoft.Json.Linq.JArray();
        foreach (LevelItem item in collectLevelItems())
        {
            Newtonsoft.Json.Linq.JObject entry = new Newtonsoft.Json.Linq.JObject();
            // Items without a spawn name fall back to the object name with Unity's "(Clone)"
            // suffix removed, so "Wall(Clone)" is saved as "Wall".
            entry["name"] = string.IsNullOrEmpty(item.spawnName) ? item.gameObject.name.Replace("(Clone)", "") : item.spawnName;
            // Numbers are rounded to four decimal places, so 0.123456 is written as 0.1235.
            entry["size"] = System.Math.Round(item.size, 4);
            entry["speed"] = System.Math.Round(item.speed, 4);
            entry["difficulty"] = (int)item.difficulty;
            // A negative custom difficulty is left out of the file.
            if (item.customDifficulty >= 0)
            {
                entry["customDiff"] = System.Math.Round(item.customDifficulty, 4);
            }
            // With savePos every item gets its local position; otherwise startPos is written only
            // when it is not zero.
            Vector3 pos = savePos ? item.transform.localPosition : item.startPos;
            if (savePos || pos != Vector3.zero)
            {
                entry["pos"] = new Newtonsoft.Json.Linq.JArray(System.Math.Round(pos.x, 4), System.Math.Round(pos.y, 4), System.Math.Round(pos.z, 4));
            }
            // Rotation and scale are written only when they differ from zero angles and unit
            // scale.
            Vector3 rot = item.transform.localEulerAngles;
            if (rot != Vector3.zero)
            {
                entry["rot"] = new Newtonsoft.Json.Linq.JArray(System.Math.Round(rot.x, 4), System.Math.Round(rot.y, 4), System.Math.Round(rot.z, 4));
            }
            Vector3 scale = item.transform.localScale;
            if (scale != Vector3.one)
            {
                entry["scale"] = new Newtonsoft.Json.Linq.JArray(System.Math.Round(scale.x, 4), System.Math.Round(scale.y, 4), System.Math.Round(scale.z, 4));
            }
            if (item.endlessForceSwitch != ColorModel.Preset.Default)
            {
                entry["forceColor"] = item.endlessForceSwitch.ToString();
            }
            if (item.transparencyInclude)
            {
                entry["transparencyInclude"] = true;
            }
            LevelItemStart start = item as LevelItemStart;
            // Transparency settings are written only for the start item, and only when its mode is
            // not Off.
            if (start != null && start.transparencyMode != LevelItemStart.TransparencyMode.Off)
            {
                entry["transparencyMode"] = (int)start.transparencyMode;
                entry["transparencyStep"] = System.Math.Round(start.transparencyObstacleStep, 4);
                Vector3 blend = start.transCycleOnOffBlend;
                entry["transparencyBlend"] = new Newtonsoft.Json.Linq.JArray(System.Math.Round(blend.x, 4), System.Math.Round(blend.y, 4), System.Math.Round(blend.z, 4));
            }
            Collectible collectible = item as Collectible;
            if (collectible != null && collectible.respawnAfterCollect)
            {
                Newtonsoft.Json.Linq.JObject custom = new Newtonsoft.Json.Linq.JObject();
                custom["respawnOnCollect"] = true;
                custom["respawnTime"] = System.Math.Round(collectible.timeToRespawn, 4);
                entry["customParams"] = custom;
            }
            list.Add(entry);
        }

        // A new layout goes beside the current file (or under the data folder's Levels) as the
        // first free <mode>-<n>.json; a shipped level is saved as a copy of the same name there.
        string folder = System.IO.Path.IsPathRooted(currentLevelFile) ? System.IO.Path.GetDirectoryName(currentLevelFile)
            : System.IO.Path.Combine(Application.persistentDataPath, "Levels");
        // An empty or relative currentLevelFile is not a rooted path, so such saves go to the
        // Levels folder under persistentDataPath.
        string path;
        if (isNew)
        {
            // Numbers count up from 1 until a name is free. For ClassicChallenge, with
            // classicchallenge-1.json already present, the file becomes classicchallenge-2.json.
            int n = 1;
            do
            {
                path = System.IO.Path.Combine(folder, targetMode.ToString().ToLowerInvariant() + "-" + n + ".json");
                n++;
            } while (System.IO.File.Exists(path));
        }
        else if (System.IO.Path.IsPathRooted(currentLevelFile))
        {
            path = currentLevelFile;
        }
        else
        {
            // A shipped level's copy keeps its name, so loadLevelBeside still finds its place in
            // the catalog.
            path = System.IO.Path.Combine(folder, System.IO.Path.GetFileNameWithoutExtension(currentLevelFile) + ".json");
        }

        Newtonsoft.Json.Linq.JObject layout = new Newtonsoft.Json.Linq.JObject();
        layout["obstacles"] = list;
        // The folder is created first; CreateDirectory does nothing when it already exists.
        System.IO.Directory.CreateDirectory(folder);
        System.IO.File.WriteAllText(path, layout.ToString());
        // From here on the layout is tied to the written file, so the next save without isNew
        // overwrites it.
        currentLevelFile = path;
        Debug.LogFormat("Saved level layout {0} ({1} items)", path, list.Count);
    }

    public void clearLayout(bool clearStartEnd)
    {
        // Objects are gathered first and destroyed afterwards, because DestroyImmediate removes a
        // child at once and would shift the indexes of this loop.
        List<GameObject> killList = new List<GameObject>();

        Transform t = transform;
        int numPoints = t.childCount;
        for (int n = 0; n < numPoints; n++)
        {

            Transform child = t.GetChild(n);
            LevelItem item = child.gameObject.GetComponent<LevelItem>();
            if (item != null)
            {
                // With clearStartEnd false, the start and end items stay in place.
                if (clearStartEnd || ( !item.isEnd && !item.isStart) )
                {
                    killList.Add(child.gameObject);
                }
            }
            else
            {
                // Children without a LevelItem are logged and kept.
                Debug.LogFormat("Error, unable to find level item in object {0}",child.gameObject.name);
            }
        }

        foreach(GameObject kill in killList)
        {
            DestroyImmediate(kill);
        }

        // Even a partial clear detaches the layout from its file, so canSaveExistingLayout is
        // false until the next load or new save.
        currentLevelFile = string.Empty;
    }

    public bool canSaveExistingLayout()
    {
        return (currentLevelFile.Length > 0);
    }

    /// <summary>
    /// Direct children in sibling order only; this order becomes the order of entries in the saved
    /// file.
    /// </summary>
    List<LevelItem> collectLevelItems()
    {
        List<LevelItem> items = new List<LevelItem>();

        Transform t = transform;
        int numPoints = t.childCount;
        for (int n = 0; n < numPoints; n++)
        {

            Transform child = t.GetChild(n);
            LevelItem item = child.gameObject.GetComponent<LevelItem>();
            if (item != null)
            {
                items.Add(item);
            }
            else
            {
                Debug.LogFormat("Error, unable to find level item in object {0}", child.gameObject.name);
            }
        }

        return items;
    }

}
