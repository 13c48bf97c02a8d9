// Stand-in for UnityEngine.PlayerPrefs: int/string settings kept in playerprefs.json under persistentDataPath (written on every change).
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        sealed class Store
        {
            public Dictionary<string, int> ints = new Dictionary<string, int>();
            public Dictionary<string, string> strings = new Dictionary<string, string>();
        }

        static Store store;
        static string loadedFor;

        static string FilePath => Path.Combine(Application.persistentDataPath, "playerprefs.json");

        static Store Data
        {
            get
            {
                if (store != null && loadedFor == Application.persistentDataPath) return store;
                loadedFor = Application.persistentDataPath;
                store = File.Exists(FilePath) ? JsonConvert.DeserializeObject<Store>(File.ReadAllText(FilePath)) : null;
                store ??= new Store();
                return store;
            }
        }

        static void Write()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(store, Formatting.Indented));
        }

        static void Remove(Store s, string key)
        {
            s.ints.Remove(key);
            s.strings.Remove(key);
        }

        /// <summary>
        /// Every set writes the whole file at once here, whereas Unity keeps changes in memory
        /// until Save is called or the application quits.
        /// </summary>
        public static void SetInt(string key, int value) { var s = Data; Remove(s, key); s.ints[key] = value; Write(); }
        public static void SetString(string key, string value) { var s = Data; Remove(s, key); s.strings[key] = value ?? ""; Write(); }

        public static int GetInt(string key, int defaultValue = 0) => Data.ints.TryGetValue(key, out var v) ? v : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Data.strings.TryGetValue(key, out var v) ? v : defaultValue;

        public static void Save() { var _ = Data; Write(); }
    }
}
