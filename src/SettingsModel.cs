using UnityEngine;
using Tether;
using System;
using System.Globalization;

public class SettingsModel
{
    public enum InvincibleLevel
    {
        Off,
        On
    }

    // More debug
    public bool veryFirstRun;                             // Have we seen the game before, or not?

    /// <summary>
    /// 300 seconds, the default window for newbie().
    /// </summary>
    public const int newbieTimeWindow = 5 * 60;           // Seconds to count as a new player

    private static SettingsModel _instance;
    public static SettingsModel Instance
    {
        get {
            if(_instance == null)
            {
                _instance = new SettingsModel();
                _instance.load();
            }
            return _instance;
        }
    }

    // Shared features
    public InvincibleLevel invincLevel;
    public bool screenshotMode;
    public bool showFpsCounter;
    public bool lowGravity;

    public string customBallName = "ball0";

    // Methods
    protected void load()
    {
        customBallName = PlayerPrefs.GetString("Settings-customBall", "ball0");

        // Debug prefs are read only in the Sandbox environment. Elsewhere the fields are reset in
        // memory, and the stored prefs stay as they are.
        if (debugFeaturesAllowed()) {
            invincLevel = (InvincibleLevel)PlayerPrefs.GetInt("Settings-invinciBall", (int)InvincibleLevel.Off);
            showFpsCounter = (PlayerPrefs.GetInt("Settings-showFpsCounter", 0) != 0) ? true : false;
            screenshotMode = (PlayerPrefs.GetInt("Settings-screenshot", 0) != 0) ? true : false;
            lowGravity = (PlayerPrefs.GetInt("Settings-lowGravity", 0) != 0) ? true : false;
        }
        else {
            disableDebugFeatures();
        }
    }

    /// <summary>
    /// Changes only the in-memory values; PlayerPrefs and lowGravity are left alone.
    /// </summary>
    public void disableDebugFeatures()
    {
        invincLevel = InvincibleLevel.Off;
        showFpsCounter = false;
        screenshotMode = false;
        // app stays in dev mode until restart
    }

    public void setInvincibleLevel(InvincibleLevel which)
    {
        invincLevel = which;
        int val = (int)invincLevel;
        PlayerPrefs.SetInt("Settings-invinciBall", val);
    }

    public void setFpsCounter(bool enabled)
    {
        showFpsCounter = enabled;
        PlayerPrefs.SetInt("Settings-showFpsCounter", (showFpsCounter ? 1 : 0));
    }

    // Save it, so can offer temporary unlock or similar later.
    public void setCustomBall(string ballID)
    {
        customBallName = ballID;
        PlayerPrefs.SetString("Settings-customBall", ballID);
    }

    public void setScreenshotMode(bool isOn)
    {
        screenshotMode = isOn;
        PlayerPrefs.SetInt("Settings-screenshot", (isOn ? 1 : 0));
    }

    public bool debugFeaturesAllowed()
    {
        // Settings and dev tools only show up in a game built from the Dev env
        // Launch a Dev-env build, then open up some new functionality
        // With E2E should get to pick what you play and the target environment with no fuss (or even at once)
        return (AppModel.ActiveEnv == AppModel.Environment.Sandbox) ? true : false;
    }

    public void toggleGravity()
    {
        lowGravity = !lowGravity;
        PlayerPrefs.SetInt("Settings-lowGravity", (lowGravity ? 1 : 0));
    }

    // Debug-only setup switch for panels that contain features for making the game "only good for testing"
    public bool enableDebugFeatures(GameObject[] debugFeatureParents, GameObject[] productionFeatureParents = null)
    {
        // Goes through the singleton rather than this object, so the result depends only on the
        // active environment.
        bool dbgActive = Instance.debugFeaturesAllowed();
        bool prodActive = !dbgActive;           // have to reverse any debug features

        foreach (GameObject parent in debugFeatureParents) {
            if (parent != null) {
                // SetActive is called only on a real change; null entries are skipped.
                if (parent.activeSelf != dbgActive) {
                    parent.SetActive(dbgActive);
                }
            }
        }

        if (productionFeatureParents != null) {
            foreach (GameObject parent in productionFeatureParents) {
                if (parent != null) {
                    if (parent.activeSelf != prodActive) {
                        parent.SetActive(prodActive);
                    }
                }
            }
        }

        return dbgActive;
    }

    // Versioned checkpoints. Use to wipe away saved info after some new feature(s) being added to the game.
    // Return true if it already hit the checkpoint
    public static bool checkCheckpointVersion(string label, int curVersion)
    {
        // A missing key reads as 0. With 2 stored and curVersion 3, it stores 3 and returns false,
        // and later calls return true.
        int versionSeen = PlayerPrefs.GetInt(label + "-Version", 0);

        if (versionSeen < curVersion) {
            // Was marked before a certain game feature update, wipe it out
            PlayerPrefs.SetInt(label + "-Version", curVersion);
            return false;   
        }

        return true;
    }

    // Record a time for when a checkpoint was recorded
    public static void markCheckpoint(string label)
    {
        DateTime timestamp = System.DateTime.Now;
        // The "r" pattern gives a culture-independent string that getCheckpointTime parses back
        // with the same pattern.
        PlayerPrefs.SetString(label + "-DateTime", timestamp.ToString("r"));
    }

    // Mode check, when a certain mode is first used
    // eg mode-endless, if stored, allow ui to show it.
    public static void markCheckpoint(AppModel.Mode mode)
    {
        markCheckpoint("Mode-" + mode.ToString());
    }

    // Mode check, with extra label info
    // eg mode-endless-arrow, if stored, allow ui to show it.
    public static void markCheckpoint(AppModel.Mode mode, string suffix)
    {
        markCheckpoint("Mode-" + mode.ToString() + "-" + suffix);
    }

    public static bool checkCheckpoint(string label, bool mark = false)
    {
        // A checkpoint counts as set when its "-DateTime" key holds a non-empty string.
        string key = label + "-DateTime";

        // Marks a point if not marked, returns false first time.
        string val = PlayerPrefs.GetString(key);
        if (string.IsNullOrEmpty(val)) {   // Either never or an empty check point
            if (mark)
            {
                // Mark it so we know this point was passed once before
                markCheckpoint(label);
            }
            return false;   // did not check
        }
        return true;        // was already stored
    }

    public static bool checkCheckpoint(AppModel.Mode mode, bool mark = false)
    {
        return checkCheckpoint("Mode-" + mode.ToString(), mark);
    }

    public static bool checkCheckpoint(AppModel.Mode mode, string suffix, bool mark = false)
    {
        return checkCheckpoint("Mode-" + mode.ToString() + "-" + suffix, mark);
    }

    public static DateTime getCheckpointTime(string label)
    {
        string rawstr = PlayerPrefs.GetString(label + "-DateTime");
        if (string.IsNullOrEmpty(rawstr)) {
            // MinValue makes the elapsed time in newbie() huge, so an unmarked or unreadable time
            // never counts as new.
            return DateTime.MinValue;
        }
        // From markCheckpoint, store a DateTime.Now.ToString("r")
        // From string: ToString("r") 
        DateTime result;
        try {
            result = System.DateTime.ParseExact(rawstr, "r", System.Globalization.CultureInfo.InvariantCulture);
        }
        catch (FormatException) {
            Debug.LogErrorFormat("getCheckpointTime: Unable to convert '{0}' to a date.", rawstr);
            return DateTime.MinValue;
        }
        return result;
    }

    // Test for the very first game session.. indicator, convenience functions for querying PlayerPrefs
    public static bool setFirstRun()
    {
        // The first call marks the checkpoint and yields true; every later call, in any session,
        // yields false.
        Instance.veryFirstRun = !checkCheckpoint("FirstTime", true);
        return Instance.veryFirstRun;
    }

    public static bool getFirstRun()
    {
        return Instance.veryFirstRun;
    }

    public static void clearFirstRun()
    {
        Instance.veryFirstRun = false;
    }

    public static bool newbie(int seconds = newbieTimeWindow)
    {
        // Elapsed time since the first-run mark, compared in seconds with the given window.
        TimeSpan diff = DateTime.Now.Subtract(getCheckpointTime("FirstTime"));
        return diff.TotalSeconds < seconds ? true : false;
    }
}
