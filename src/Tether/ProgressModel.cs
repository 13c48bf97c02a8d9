using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

// Track colecting cookies, top scores, level status (locked, open, done)

namespace Tether {
public class ProgressModel
{
    /// <summary>
    /// Flag bits combine, e.g. Open|Done = 3. Locked is zero, so a bit test can never find it;
    /// compare the whole value instead.
    /// </summary>
    [Flags] public enum LevelStatus
    {
        Locked = 0,
        Open = 1 << 0,        // available to start playing
        Done = 1 << 1,        // finished at least once
        Star = 1 << 2,        // done and perfect play
    }

    [System.Serializable]
    public class ModeData
    {
        public AppModel.Mode id;

        public float topScore;

        // indexed by level for each difficulty level available
        public List<LevelStatus> easy;
        public List<LevelStatus> med;
        public List<LevelStatus> hard;
        public List<LevelStatus> secret;
        public int cookieCounter;

        // Methods (simple properties)

        public ModeData()
        {
            topScore = 0f;
            cookieCounter = 0;

            easy = new List<LevelStatus>();
            med = new List<LevelStatus>();
            hard = new List<LevelStatus>();
            secret = new List<LevelStatus>();
        }

        /// <summary>
        /// Grows the list so index toLevel is valid, filling new slots with Locked. Count 2 and
        /// toLevel 4 adds three entries, giving count 5. Existing entries are never touched or
        /// removed.
        /// </summary>
        private void expandList(List<LevelStatus> list, int toLevel)
        {
            if (list.Count <= toLevel) {
                // Need to add to the list
                for (int i = list.Count; i <= toLevel; ++i) {
                    list.Add(LevelStatus.Locked);
                }
            }
        }

        // Generic method to set a status bit or check the value
        public bool setStatusFlag(List<LevelStatus> list, int level, LevelStatus statusBit)
        {
            expandList(list, level);
            int curValue = (int)list[level];
            int bitValue = (int)statusBit;

            if ((curValue & bitValue) == 0) {
                list[level] = (LevelStatus)(curValue | bitValue);
                return true;
            }
            return false;
        }

        // Set an entire state value (used to deserialize)
        public void setStatusValue(List<LevelStatus> list, int level, int statusValue)
        {
            expandList(list, level);
            list[level] = (LevelStatus)statusValue;
        }

        /// <summary>
        /// Sizes the list to levels + 1 slots: levels 10 gives indices 0..10. An unlisted
        /// difficulty does nothing.
        /// </summary>
        public void setAvailable(GameModeModel.LevelDifficulty diff, int levels)
        {
            switch (diff) {
                case GameModeModel.LevelDifficulty.Secret:
                    expandList(secret, levels);
                    break;
                case GameModeModel.LevelDifficulty.Hard:
                    expandList(hard, levels);
                    break;
                case GameModeModel.LevelDifficulty.Medium:
                    expandList(med, levels);
                    break;
                case GameModeModel.LevelDifficulty.Easy:
                    expandList(easy, levels);
                    break;
            }
        }

        /// <summary>
        /// Out-of-range levels, negative included, read as false and never grow the list.
        /// </summary>
        private bool getStatusFlag(List<LevelStatus> list, int level, LevelStatus whichBit)
        {
            if (level < 0 || level >= list.Count) {
                return false;
            }

            // A nonzero AND means the bit is set. The three flags are low positive bits, so > 0 is
            // enough.
            return ((int)list[level] & (int)whichBit) > 0;
        }

        public bool setOpen(GameModeModel.LevelDifficulty diff, int level)
        {
            return setFlag(diff, level, LevelStatus.Open);
        }

        public bool getOpen(GameModeModel.LevelDifficulty diff, int level)
        {
            return getFlag(diff, level, LevelStatus.Open);
        }

        public bool setDone(GameModeModel.LevelDifficulty diff, int level)
        {
            return setFlag(diff, level, LevelStatus.Done);
        }

        public bool getDone(GameModeModel.LevelDifficulty diff, int level)
        {
            return getFlag(diff, level, LevelStatus.Done);
        }

        public bool setFlag(GameModeModel.LevelDifficulty diff, int level, LevelStatus flag)
        {
            switch (diff) {
                case GameModeModel.LevelDifficulty.Secret:
                    return setStatusFlag(secret, level, flag);
                case GameModeModel.LevelDifficulty.Hard:
                    return setStatusFlag(hard, level, flag);
                case GameModeModel.LevelDifficulty.Medium:
                    return setStatusFlag(med, level, flag);
                case GameModeModel.LevelDifficulty.Easy:
                    return setStatusFlag(easy, level, flag);
            }
            return false;
        }

        public bool getFlag(GameModeModel.LevelDifficulty diff, int level, LevelStatus flag)
        {
            switch (diff) {
                case GameModeModel.LevelDifficulty.Secret:
                    return getStatusFlag(secret, level, flag);
                case GameModeModel.LevelDifficulty.Hard:
                    return getStatusFlag(hard, level, flag);
                case GameModeModel.LevelDifficulty.Medium:
                    return getStatusFlag(med, level, flag);
                case GameModeModel.LevelDifficulty.Easy:
                    return getStatusFlag(easy, level, flag);
            }
            return false;
        }

        /// <summary>
        /// Counts entries that have the bit, across all four lists. Passing Locked always gives 0.
        /// </summary>
        public int countStatusFlags(LevelStatus whichStatus)
        {
            int answer = 0;
            int whichFlag = (int)whichStatus;

            for (int i = 0; i < secret.Count; i++) {
                answer += ((int)secret[i] & whichFlag) > 0 ? 1 : 0;
            }
            for (int i = 0; i < hard.Count; i++) {
                answer += ((int)hard[i] & whichFlag) > 0 ? 1 : 0;
            }
            for (int i = 0; i < med.Count; i++) {
                answer += ((int)med[i] & whichFlag) > 0 ? 1 : 0;
            }
            for (int i = 0; i < easy.Count; i++) {
                answer += ((int)easy[i] & whichFlag) > 0 ? 1 : 0;
            }
            return answer;
        }

        public int countOpen()
        {
            return countStatusFlags(LevelStatus.Open);
        }

        public int countDone()
        {
            return countStatusFlags(LevelStatus.Done);
        }

        public int countStar()
        {
            return countStatusFlags(LevelStatus.Star);
        }

        public float getTopScore()
        {
            return topScore;
        }

        public int getCookieCount()
        {
            return cookieCounter;
        }
    }

    // Only allow the save data and core library types when reading progress files
    private sealed class ProgressBinder : SerializationBinder
    {
        /// <summary>
        /// Resolves the named type. Anything other than ProgressSaveData or a core library type
        /// throws, and load treats that file as unreadable.
        /// </summary>
        public override Type BindToType(string assemblyName, string typeName)
        {
            Type found = Type.GetType(typeName + ", " + assemblyName);
            if (found != null && (found == typeof(ProgressSaveData) || found.Assembly == typeof(object).Assembly)) {
                return found;
            }
            throw new SerializationException("Unexpected type in progress data: " + typeName);
        }
    }

    // Version number for data file compatibility.
    // MUST bump up when the data file format changes, so that it will be rebuilt in the game
    public static int Version = 3;      // v3 - 2020.1

    private static ProgressModel _instance;
    /// <summary>
    /// The first access builds the model and loads every mode file, which may also flag a save.
    /// There is no locking around creation.
    /// </summary>
    public static ProgressModel Instance
    {
        get {
            if(_instance == null)
            {
                _instance = new ProgressModel();
                _instance.load();
            }
            return _instance;
        }
    }

    /// <summary>
    /// Set by requestSave and cleared by save. Nothing is written to disk until save runs.
    /// </summary>
    public bool saveNeeded;
    public List<ModeData> modeData;

    // Methods

    public ProgressModel()
    {
    }

    // Mode data is stored per mode, one file. Better to do the loads/saves a little more often.

    protected string progressFilename(AppModel.Mode modeID)
    {
        // One file per mode, named by the enum's int value: mode 2 maps to progress_m2.dat under
        // the persistent data path.
        return Application.persistentDataPath + "/progress_m" + ((int)modeID).ToString() + ".dat";
    }

    protected string legacyFilename()
    {
        // Legacy from pre 2020.1
        return Application.persistentDataPath + "/progress.dat";
    }

    /// <summary>
    /// Appends to modeData, which must already exist. Endless modes keep empty lists. Other modes
    /// get group-count + 1 slots per challenge difficulty, with only level 0 opened.
    /// </summary>
    private ModeData createModeData(AppModel.Mode modeID)
    {
        // Make a new blank Mode entry
        ModeData newEntry = new ModeData();
        newEntry.id = modeID;
        modeData.Add(newEntry);

        if (!GameModeModel.isEndless(modeID)) {  // Endless mode doesn't have predefined levels
            foreach (GameModeModel.LevelDifficulty gameDiff in GameModeModel.ChallengeDifficulties) {
                newEntry.setAvailable(gameDiff, GameModeModel.Instance.getLevelsForGroup(modeID, gameDiff));
                newEntry.setOpen(gameDiff, 0);
            }
        }

        return newEntry;
    }

    protected void load()
    {
        bool wasChanged = false;  // If any file has not been loaded ok, force a save at the end

        if (modeData == null) {
            modeData = new List<ModeData>();
        }
        // Cleared so that a reload, as in deleteAllData, starts from no entries.
        modeData.Clear();

        var modes = Enum.GetValues(typeof(AppModel.Mode));
        foreach (AppModel.Mode modeID in modes) {

            string playerFile = progressFilename(modeID);

            bool loadOk = false;
            if (File.Exists(playerFile)) {
                // Open the existing file
                BinaryFormatter bf = new BinaryFormatter();
                bf.Binder = new ProgressBinder();
                // Opened outside the try, so a failure to open the file is not caught here.
                FileStream file = File.Open(playerFile, FileMode.Open);
                try {
                    // Try to load it
                    ProgressSaveData saveData = (ProgressSaveData)bf.Deserialize(file);
                    if (saveData != null) {
                        // Assume file is ok, load it.
                        ModeData entry = findMode(modeID);
                        if (entry == null) {
                            // The entry starts with defaults (level 0 open), and copyTo then
                            // overwrites each saved slot with the file's value.
                            entry = createModeData(modeID);
                        }
                        saveData.copyTo(entry);
                        loadOk = true;
                    }
                    file.Close();
                }
                catch (Exception ex) {
                    // Loading a file failed, assume progess is lost. Delete the file and force save later
                    Debug.LogException(ex);
                    // Closed before deleting, since the open stream would hold the file. A fresh
                    // entry is then made below.
                    file.Close();
                    File.Delete(playerFile);
                }
            }

            // Covers a missing file, an unreadable one and a null result alike.
            if (!loadOk) {
                // Create a fresh entry, open the lowest level
                createModeData(modeID);
                wasChanged = true;
            }
        }

        if (wasChanged) {
            // Mark a data file writeout request, either we made new entries, or missing ones.
            requestSave();
        }
    }

    // Request a progress data file writeout
    public void requestSave()
    {
        saveNeeded = true;
    }

    // Save current progress to a file if needed.
    // Locks up for a little bit, try to call it when there's no animations running, ie before beginning a level.
    // Write just once so that an abort/kill won't turn up a half-written file
    public void save(bool forced = false)
    {
        // Without forced, writes happen only after requestSave.
        if (!forced && !saveNeeded) {
            return;
        }
        // Cleared before writing, so if a write throws, nothing retries until another requestSave.
        saveNeeded = false;

        BinaryFormatter bf = new BinaryFormatter();
        // One save object is reused for every mode; copyFrom rewrites its keys for each entry.
        ProgressSaveData saveData = new ProgressSaveData();
        foreach (ModeData entry in modeData) {
            // FileMode.Create truncates any existing file before writing.
            FileStream file = File.Open(progressFilename(entry.id), FileMode.Create);
            if (file != null) {
                try {
                    saveData.copyFrom(entry);
                    bf.Serialize(file, saveData);
                }
                finally {
                    file.Close();
                }
                file = null;
            }
        }
    }

    public void deleteAllData()
    {
        // Remove all saved files one by one
        var modes = Enum.GetValues(typeof(AppModel.Mode));

        // Wipe legacy file
        string filename = legacyFilename();
        if (File.Exists(filename)) {
            File.Delete(filename);
        }

        foreach (AppModel.Mode modeID in modes) {
            filename = progressFilename(modeID);
            // Wipe save file
            if (File.Exists(filename)) {
                File.Delete(filename);
            }
        }

        // Reinitialize from scratch
        load();     // generates a new default ProgressModel with 1st level unlocked and nothing else
        // Resets the active selection to match the freshly reset progress.
        AppModel.ActiveDifficulty = GameModeModel.LevelDifficulty.Easy;
        AppModel.ActiveLevel = 0;
        AppModel.ActiveDisplayLevel = 0;
    }

    /// <summary>
    /// With addIfMissing, a missing mode gets a fresh entry and a save request; otherwise it
    /// returns null.
    /// </summary>
    private ModeData findMode(AppModel.Mode id, bool addIfMissing = false)
    {
        foreach (ModeData entry in modeData) {
            if (entry.id == id) {
                return entry;
            }
        }
        if (addIfMissing) {
            // Not found, assume we've played a new mode
            ModeData newEntry = createModeData(id);
            requestSave();
            return newEntry;
        }

        return null;
    }

    public ModeData findMode(AppModel.Mode id)
    {
        return findMode(id, false);
    }

    public void setLevelFlag(AppModel.Mode id, GameModeModel.LevelDifficulty diff, int level, LevelStatus flag)
    {
        // Setters create the mode entry if needed, while getters below never do and just return
        // false or 0.
        ModeData entry = findMode(id, true);
        if (entry != null) {
            entry.setFlag(diff, level, flag);
            requestSave();
        }
    }

    public bool getLevelFlag(AppModel.Mode id, GameModeModel.LevelDifficulty diff, int level, LevelStatus flag)
    {
        ModeData entry = findMode(id);
        if (entry != null) {
            return entry.getFlag(diff, level, flag);
        }
        return false;
    }

    public void setLevelOpen(AppModel.Mode id, GameModeModel.LevelDifficulty diff, int level)
    {
        ModeData entry = findMode(id, true);
        if (entry != null) {
            entry.setOpen(diff, level);
            requestSave();
        }
    }

    public bool getLevelOpen(AppModel.Mode id, GameModeModel.LevelDifficulty diff, int level)
    {
        ModeData entry = findMode(id);
        if (entry != null) {
            return entry.getOpen(diff, level);
        }
        return false;
    }

    public void setLevelDone(AppModel.Mode id, GameModeModel.LevelDifficulty diff, int level)
    {
        ModeData entry = findMode(id, true);
        if (entry != null) {
            entry.setDone(diff, level);
            // open the next level too
            // let game model check if it's at the end of the set and needs a bump up a diff level
            entry.setOpen(diff, level + 1);
            requestSave();
        }
    }

    public bool getLevelDone(AppModel.Mode id, GameModeModel.LevelDifficulty diff, int level)
    {
        ModeData entry = findMode(id);
        if (entry != null) {
            return entry.getDone(diff, level);
        }
        return false;
    }

    public int countDone(AppModel.Mode id)
    {
        ModeData entry = findMode(id);
        if (entry != null) {
            return entry.countDone();
        }
        return 0;
    }

    public int countStar(AppModel.Mode id)
    {
        ModeData entry = findMode(id);
        if (entry != null) {
            return entry.countStar();
        }
        return 0;
    }

    public bool setCookieCount(AppModel.Mode id, int count)
    {
        ModeData entry = findMode(id, true);
        // Only raises the count; an equal or lower count leaves it and returns false.
        if (entry != null && entry.cookieCounter < count) {
            entry.cookieCounter = count;
            requestSave();
            return true;   // It's a new high score in this play!
        }
        return false;
    }

    public int getCookieCount(AppModel.Mode id)
    {
        ModeData entry = findMode(id);
        if (entry != null) {
            return entry.getCookieCount();
        }
        return 0;
    }

    public bool setTopScore(AppModel.Mode id, float score)
    {
        ModeData entry = findMode(id, true);
        // Only raises the score; an equal or lower score returns false.
        if (entry != null && entry.topScore < score) {
            entry.topScore = score;
            requestSave();
            return true;   // It's a new high score in this play!
        }
        return false;
    }

    public float getTopScore(AppModel.Mode id)
    {
        ModeData entry = findMode(id);
        if (entry != null) {
            return entry.getTopScore();
        }
        return 0f;
    }

    public int countScoresNotClassic()
    {
        // Add up high scores for all modes that aren't classic (to get an overall "high score")
        float scoreTotal = 0f;
        // Sums only modes that are endless and not Classic, then rounds; 10.4 + 20.3 gives 31.
        for (int i = 0; i < modeData.Count; ++i) {
            ModeData entry = modeData[i];
            if (entry.id != AppModel.Mode.ClassicEndless  &&  GameModeModel.isEndless(entry.id)) {
                scoreTotal += entry.getTopScore();
            }
        }
        return Mathf.RoundToInt(scoreTotal);
    }

    public int countDoneAll()
    {
        // Add up levels complete in all modes except for Endless ones.
        // Note: Counting in non-unlocked modes. intentional for now.
        int levelsDone = 0;
        // Counts Done levels in every non-endless mode present, whether or not that mode is
        // unlocked.
        for (int i = 0; i < modeData.Count; ++i) {
            ModeData entry = modeData[i];
            if (!GameModeModel.isEndless(entry.id)) {
                levelsDone += entry.countDone();
            }
        }
        return levelsDone;
    }
}
}   // namespace Tether
