using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

namespace Tether
{
    // Lifetime stat counters keyed by name ("GamePlayed", "TotalPoints", "TimePlayed",
    // "LastGameDay", "ConsecGameDays"). Kept in achievestats.json under the persistent data path;
    // changes are written by save (TransitionView.saveIfNeeded saves them on scene changes and
    // when the app goes to the background).
    public class AchieveStats
    {
        private static AchieveStats _instance = null;

        // Loaded on first use.
        public static AchieveStats Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new AchieveStats();
                    _instance.load();
                }
                return _instance;
            }
        }

        public bool saveNeeded;

        private Dictionary<string, double> stats = new Dictionary<string, double>();

        private string filename()
        {
            return Path.Combine(Application.persistentDataPath, "achievestats.json");
        }

        private void load()
        {
            // No file, or an unreadable one, counts as no stats yet.
            stats = Tools.readJsonFile<Dictionary<string, double>>(filename()) ?? new Dictionary<string, double>();
        }

        // Whole part of the stat (float stats such as TimePlayed are truncated).
        public int getInt(string key, int defaultValue)
        {
            double value;
            if (stats.TryGetValue(key, out value))
            {
                return (int)value;
            }
            return defaultValue;
        }

        public void setValue(string key, int value)
        {
            stats[key] = value;
            saveNeeded = true;
        }

        public void increment(string key, float amount)
        {
            double value;
            stats.TryGetValue(key, out value);
            stats[key] = value + amount;
            saveNeeded = true;
        }

        public void requestSave()
        {
            saveNeeded = true;
        }

        public void save()
        {
            saveNeeded = false;
            File.WriteAllText(filename(), JsonConvert.SerializeObject(stats, Formatting.Indented));
        }

        // Forgets every stat and removes the file.
        public void deleteAllData()
        {
            stats.Clear();
            saveNeeded = false;
            string file = filename();
            if (File.Exists(file))
            {
                File.Delete(file);
            }
        }
    }
}
