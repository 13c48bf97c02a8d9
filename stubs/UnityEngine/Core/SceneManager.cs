// Stand-in for UnityEngine.SceneManagement: scenes are builder actions registered by name; loading replaces the scene's objects.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
        public int buildIndex { get; internal set; }
    }

    public static class SceneManager
    {
        static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        static readonly List<string> order = new List<string>();

        // Stand-in addition: the builder that creates the scene's objects.
        public static void RegisterScene(string name, Action build)
        {
            if (!builders.ContainsKey(name)) order.Add(name);
            builders[name] = build;
        }

        // Deferred to the end of the frame when called inside one; at once otherwise.
        public static void LoadScene(string sceneName)
        {
            if (sceneName == null || !builders.ContainsKey(sceneName))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return;
            }
            if (EngineLoop.inFrame || EngineLoop.buildDepth > 0) EngineLoop.pendingScene = sceneName;
            else EngineLoop.LoadSceneNow(sceneName, builders[sceneName]);
        }

        internal static Action BuilderFor(string name) => builders[name];

        public static Scene GetActiveScene()
        {
            string n = EngineLoop.CurrentSceneName;
            return new Scene { name = n ?? "", buildIndex = n == null ? -1 : order.IndexOf(n) };
        }
    }
}
