using UnityEngine;
using System.Collections.Generic;

// WARNING: A bit of trickiness to be sure old saved data files work as-is with a new game version
// When adding mode types or difficulities, of dynamic kind, must update Version so that new entries will be created on load.

namespace Tether {
/// <summary>
/// Stored as a flat string-to-int map: header keys plus one key per level slot, such as "e0" or
/// "m3".
/// </summary>
[System.Serializable]
public class ProgressSaveData
{
    public Dictionary<string, int> data;

    public ProgressSaveData()
    {
    }

    public void copyFrom(ProgressModel.ModeData entry)
    {
        if (data == null) {
            data = new Dictionary<string, int>();
        }

        data["version"] = ProgressModel.Version;
        data["id"] = (int)entry.id;
        // Stored as an int, so fractions are lost: a top score of 12.6 is saved as 13.
        data["top"] = Mathf.RoundToInt(entry.topScore);
        // The counts tell copyTo how many per-level keys to read back.
        data["smax"] = entry.secret.Count;
        data["hmax"] = entry.hard.Count;
        data["mmax"] = entry.med.Count;
        data["emax"] = entry.easy.Count;
        data["cookie"] = entry.cookieCounter;

        for (int i = 0; i < entry.secret.Count; i++) {
            string label = string.Format("s{0}", i);
            data[label] = (int)entry.secret[i];
        }

        for (int i = 0; i < entry.hard.Count; i++) {
            string label = string.Format("h{0}", i);
            data[label] = (int)entry.hard[i];
        }

        for (int i = 0; i < entry.med.Count; i++) {
            string label = string.Format("m{0}", i);
            data[label] = (int)entry.med[i];
        }

        for (int i = 0; i < entry.easy.Count; i++) {
            string label = string.Format("e{0}", i);
            data[label] = (int)entry.easy[i];
        }

        System.GC.Collect();        // Data saver generates garbage, this should dealloc it quickly, as it's short lived
    }

    public void copyTo(ProgressModel.ModeData entry)    // Convert from serializable type to amode data
    {
        // Every key read falls back to 0 when absent, so an older file missing a key loads as zero
        // or Locked.
        entry.topScore = Tools.getInt("top", data, 0);
        entry.cookieCounter = Tools.getInt("cookie", data, 0);

        // Genertic method (but ugly legacy stuff...)
        int emax = Tools.getInt("emax", data, 0);
        int mmax = Tools.getInt("mmax", data, 0);
        int hmax = Tools.getInt("hmax", data, 0);
        int smax = Tools.getInt("smax", data, 0);    // legacy sets can contain some data

        // Sizes each list before the per-slot writes. setStatusValue would also grow it on demand.
        entry.setAvailable(GameModeModel.LevelDifficulty.Easy, emax);
        entry.setAvailable(GameModeModel.LevelDifficulty.Medium, mmax);
        entry.setAvailable(GameModeModel.LevelDifficulty.Hard, hmax);
        entry.setAvailable(GameModeModel.LevelDifficulty.Secret, smax);

        for (int i = 0; i < emax; i++) {
            string label = string.Format("e{0}", i);
            int value = Tools.getInt(label, data, 0);  // If e1, e2 missing, eg for older builds, default to locked
            // Only a value of exactly Done (2) becomes Done|Open (3). Values such as Done|Star are
            // kept unchanged.
            if (value == (int)ProgressModel.LevelStatus.Done) {
                value |= (int)ProgressModel.LevelStatus.Open;
            }
            entry.setStatusValue(entry.easy, i, value);
        }

        for (int i = 0; i < mmax; i++) {
            string label = string.Format("m{0}", i);
            int value = Tools.getInt(label, data, 0);
            if (value == (int)ProgressModel.LevelStatus.Done) {
                value |= (int)ProgressModel.LevelStatus.Open;       // Make sure next level gets unlocked in legacy mode
            }
            entry.setStatusValue(entry.med, i, value);
        }

        for (int i = 0; i < hmax; i++) {
            string label = string.Format("h{0}", i);
            int value = Tools.getInt(label, data, 0);
            if (value == (int)ProgressModel.LevelStatus.Done) {
                value |= (int)ProgressModel.LevelStatus.Open;       // Make sure next level gets unlocked in legacy mode
            }
            entry.setStatusValue(entry.hard, i, value);
        }

        for (int i = 0; i < smax; i++) {
            string label = string.Format("s{0}", i);
            int value = Tools.getInt(label, data, 0);
            if (value == (int)ProgressModel.LevelStatus.Done) {
                value |= (int)ProgressModel.LevelStatus.Open;       // Make sure next level gets unlocked in legacy mode
            }
            entry.setStatusValue(entry.secret, i, value);
        }
    }
}
}  // tether namespace
