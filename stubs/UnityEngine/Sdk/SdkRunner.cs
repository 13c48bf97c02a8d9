// Stand-in helper for the SDK stand-ins: a hidden DontDestroyOnLoad object that runs their callbacks on later frames, plus log formatting.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    internal sealed class SdkRunner : MonoBehaviour
    {
        static SdkRunner instance;
        static readonly List<KeyValuePair<int, Action>> queue = new List<KeyValuePair<int, Action>>();

        // Runs the action in the Update of the frame `frames` after the current one.
        internal static void Later(Action action, int frames = 1)
        {
            if (!instance)
            {
                queue.Clear(); // a destroyed runner (EngineLoop.Reset) drops what was pending
                var go = new GameObject("SdkRunner");
                DontDestroyOnLoad(go);
                instance = go.AddComponent<SdkRunner>();
            }
            queue.Add(new KeyValuePair<int, Action>(Time.frameCount + Math.Max(1, frames), action));
        }

        void Update()
        {
            if (instance != this) return;
            for (int i = 0; i < queue.Count;)
            {
                if (queue[i].Key > Time.frameCount) { i++; continue; }
                var action = queue[i].Value;
                queue.RemoveAt(i);
                action();
            }
        }
    }

    // Shared formatting for the SDK stand-ins' log lines.
    internal static class SdkLog
    {
        internal static string Describe(IDictionary<string, object> props)
        {
            if (props == null || props.Count == 0) return "";
            var parts = new List<string>();
            foreach (var kv in props) parts.Add(kv.Key + "=" + Convert.ToString(kv.Value, System.Globalization.CultureInfo.InvariantCulture));
            return " {" + string.Join(", ", parts) + "}";
        }
    }
}
