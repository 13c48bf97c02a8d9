// Stand-in for UnityEngine.Application and SystemInfo: an Android device with a settable data folder; OpenURL and Quit are recorded.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXPlayer = 1, IPhonePlayer = 8, Android = 11, tvOS = 31
    }

    public enum NetworkReachability { NotReachable, ReachableViaLocalAreaNetwork }

    public static class Application
    {
        public delegate void AdvertisingIdentifierCallback(string advertisingId, bool trackingEnabled, string errorMsg);

        static string dataPath = Path.Combine(Directory.GetCurrentDirectory(), "data");

        // Stand-in additions: what OpenURL was asked to open, and whether Quit was called.
        public static readonly List<string> OpenedUrls = new List<string>();
        public static bool QuitRequested;

        public static RuntimePlatform platform => RuntimePlatform.Android;
        public static int targetFrameRate { get; set; } = -1;
        public static NetworkReachability internetReachability => NetworkReachability.ReachableViaLocalAreaNetwork;
        public static string persistentDataPath => dataPath;

        // Stand-in addition: where PlayerPrefs, saves and the device id live.
        public static void SetPersistentDataPath(string path) => dataPath = Path.GetFullPath(path);

        public static void OpenURL(string url)
        {
            Debug.Log("OpenURL: " + url);
            OpenedUrls.Add(url);
        }

        public static void Quit() => QuitRequested = true;

        public static bool RequestAdvertisingIdentifierAsync(AdvertisingIdentifierCallback delegateMethod)
        {
            delegateMethod?.Invoke("00000000-0000-0000-0000-000000000000", false, null);
            return true;
        }
    }

    public static class SystemInfo
    {
        static string cachedId, cachedFor;

        // A random id made once and kept in a file under persistentDataPath.
        public static string deviceUniqueIdentifier
        {
            get
            {
                string dir = Application.persistentDataPath;
                if (cachedFor == dir) return cachedId;
                string file = Path.Combine(dir, "device_id.txt");
                cachedId = File.Exists(file) ? File.ReadAllText(file).Trim() : null;
                if (string.IsNullOrEmpty(cachedId))
                {
                    cachedId = Guid.NewGuid().ToString("N");
                    Directory.CreateDirectory(dir);
                    File.WriteAllText(file, cachedId);
                }
                cachedFor = dir;
                return cachedId;
            }
        }
    }
}
