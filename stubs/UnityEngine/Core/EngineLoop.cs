// Stand-in for the engine's player loop (stand-in addition): frames, message order, build mode, prefabs, destruction and scene loads.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class EngineLoop
    {
        /// <summary>
        /// Every frame here advances time by exactly 1/60 s, unlike Unity, where the frame length
        /// follows the real time that has passed.
        /// </summary>
        internal const double FrameSeconds = 1.0 / 60;

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Object> destroyQueue = new List<Object>();
        static readonly List<MonoBehaviour> pending = new List<MonoBehaviour>();
        internal static int buildDepth;
        static GameObject prefabHolder;
        internal static bool inFrame;
        internal static string pendingScene;

        public static string CurrentSceneName { get; private set; }

        // One frame of 1/60 s.
        public static void Frame()
        {
            if (inFrame) throw new InvalidOperationException("EngineLoop.Frame called inside a frame.");
            inFrame = true;
            try
            {
                Time.BeginFrame(FrameSeconds);
                while (Time.BeginFixedStep())
                {
                    try
                    {
                        StartPending();
                        RunScripts(0);
                        Physics2D.Simulate(Time.fixedDeltaTime);
                        Physics.Simulate(Time.fixedDeltaTime);
                        Coroutines.Resume(Coroutine.Wait.Fixed);
                    }
                    finally { Time.EndFixedStep(); }
                }
                StartPending();
                RunScripts(1);
                Coroutines.Resume(Coroutine.Wait.Frame);
                RunScripts(2);
                CullingGroup.UpdateAllGroups();
                Coroutines.Resume(Coroutine.Wait.EndOfFrame);
                ProcessDestroyQueue();
                if (pendingScene != null)
                {
                    string s = pendingScene;
                    pendingScene = null;
                    LoadSceneNow(s, SceneManagement.SceneManager.BuilderFor(s));
                }
                Input.EndFrame();
            }
            finally { inFrame = false; }
            Compact();
        }

        // Frames until that many (unscaled) seconds have passed.
        public static void Run(float seconds)
        {
            int frames = (int)Math.Ceiling(seconds / FrameSeconds - 1e-6);
            for (int i = 0; i < frames; i++) Frame();
        }

        // Runs the action in build mode: Awake/OnEnable of the scripts it activates wait until it returns, then run in creation order.
        public static void Build(Action action)
        {
            buildDepth++;
            try { action(); }
            finally
            {
                buildDepth--;
                if (buildDepth == 0) ActivatePending();
            }
        }

        // An object that is activeSelf but sits under a hidden inactive holder: a template for Instantiate.
        public static GameObject NewPrefab(string name, params Type[] components)
        {
            if (prefabHolder == null)
                prefabHolder = new GameObject("[prefabs]", false, false) { selfActive = false, hiddenHolder = true, keepOnLoad = true };
            bool rect = components != null && Array.IndexOf(components, typeof(RectTransform)) >= 0;
            var go = new GameObject(name, rect, false);
            go.transformRef.Attach(prefabHolder.transformRef, -1);
            if (components != null)
                foreach (var t in components)
                    if (!typeof(Transform).IsAssignableFrom(t)) go.AddComponent(t);
            return go;
        }

        // Active root objects in creation order.
        public static List<GameObject> AllRoots()
        {
            var list = new List<GameObject>();
            foreach (var go in objects)
                if (!go.isDestroyed && go.transformRef.parentRef == null && go.selfActive && !go.hiddenHolder) list.Add(go);
            return list;
        }

        // Sends a message to every script of every active object.
        public static void Broadcast(string message, object arg)
        {
            foreach (var mb in behaviours.ToArray())
                if (!mb.isDestroyed && mb.go.hierarchyActive) Messages.Send(mb, message, arg);
        }

        // Destroys everything (also kept objects and prefabs) and resets the clock and input; scene and Resources registries stay.
        public static void Reset()
        {
            buildDepth = 0;
            pending.Clear();
            inFrame = true; // scene loads asked for by OnDisable/OnDestroy are deferred, then dropped
            foreach (var go in objects.ToArray())
                if (!go.isDestroyed && go.transformRef.parentRef == null) DestroyNow(go);
            pendingScene = null;
            objects.Clear();
            behaviours.Clear();
            coroutines.Clear();
            destroyQueue.Clear();
            prefabHolder = null;
            CurrentSceneName = null;
            inFrame = false;
            Time.ResetClock();
            Input.ResetState();
            Application.OpenedUrls.Clear();
            Application.QuitRequested = false;
            Debug.Exceptions.Clear();
        }

        internal static void LoadSceneNow(string name, Action build)
        {
            foreach (var go in objects.ToArray())
                if (!go.isDestroyed && go.transformRef.parentRef == null && !go.keepOnLoad) DestroyNow(go);
            CurrentSceneName = name;
            Time.LevelLoaded();
            Build(build);
            if (!inFrame) Compact();
        }

        static void StartPending()
        {
            int n = behaviours.Count;
            for (int i = 0; i < n; i++)
            {
                var mb = behaviours[i];
                if (mb.live && !mb.started) StartNow(mb);
            }
        }

        static void StartNow(MonoBehaviour mb)
        {
            mb.started = true;
            Messages.Call(mb, mb.table.Start);
        }

        // 0 = FixedUpdate, 1 = Update, 2 = LateUpdate, on active and enabled scripts (Start first if still due).
        static void RunScripts(int kind)
        {
            int n = behaviours.Count;
            for (int i = 0; i < n; i++)
            {
                var mb = behaviours[i];
                if (!mb.live) continue;
                if (!mb.started)
                {
                    if (kind == 2) continue; // Start comes before the first Update, in the next frame
                    StartNow(mb);
                    if (!mb.live) continue;
                }
                var t = mb.table;
                var a = kind == 0 ? t.FixedUpdate : kind == 1 ? t.Update : t.LateUpdate;
                if (a != null) Messages.Run(mb, a);
            }
        }

        static void ActivatePending()
        {
            while (pending.Count > 0)
            {
                var batch = pending.ToArray();
                pending.Clear();
                Array.Sort(batch, (a, b) => a.instanceId.CompareTo(b.instanceId));
                foreach (var mb in batch)
                {
                    mb.pendingActivation = false;
                    Refresh(mb);
                }
            }
        }

        // Brings a component's notified state in line with its object's active state and its enabled flag.
        internal static void Refresh(Component c)
        {
            if (c.isDestroyed || c.destroying || c.go == null) return;
            var go = c.go;
            var mb = c as MonoBehaviour;
            if (mb != null)
            {
                if (buildDepth > 0)
                {
                    if (!mb.pendingActivation) { mb.pendingActivation = true; pending.Add(mb); }
                    return;
                }
                if (!mb.awoken)
                {
                    if (!go.hierarchyActive) return;
                    mb.awoken = true;
                    Messages.Call(mb, mb.table.Awake);
                    if (mb.isDestroyed || mb.destroying) return;
                }
            }
            bool want = go.hierarchyActive && c.EnabledFlag;
            if (want == c.live) return;
            c.live = want;
            if (mb != null) Messages.Call(mb, want ? mb.table.OnEnable : mb.table.OnDisable);
            else if (want) c.OnEngineEnable();
            else c.OnEngineDisable();
        }

        // Recomputes activeInHierarchy below go and sends the resulting messages.
        internal static void UpdateActive(GameObject go)
        {
            var changed = new List<GameObject>();
            CollectActive(go, changed);
            foreach (var g in changed)
            {
                if (!g.hierarchyActive) Coroutines.StopAll(g);
                foreach (var c in g.components.ToArray()) Refresh(c);
            }
        }

        static void CollectActive(GameObject g, List<GameObject> changed)
        {
            var p = g.transformRef.parentRef;
            bool now = g.selfActive && !g.isDestroyed && (p == null || p.go.hierarchyActive);
            if (now == g.hierarchyActive) return;
            g.hierarchyActive = now;
            changed.Add(g);
            foreach (var child in g.transformRef.children) CollectActive(child.go, changed);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is null || obj.isDestroyed || obj.destroying) return;
            switch (obj)
            {
                case GameObject go: DestroyObject(go); break;
                case Transform t: DestroyObject(t.go); break;
                case Component c: DestroyComponent(c); break;
                default: obj.isDestroyed = true; break;
            }
        }

        static void Disable(Component c)
        {
            if (!c.live) return;
            c.live = false;
            if (c is MonoBehaviour mb) Messages.Call(mb, mb.table.OnDisable);
            else c.OnEngineDisable();
        }

        static void DestroyComponent(Component c)
        {
            c.destroying = true;
            var mb = c as MonoBehaviour;
            if (mb != null) Coroutines.StopAll(mb);
            Disable(c);
            if (mb != null && mb.awoken) Messages.Call(mb, mb.table.OnDestroy);
            c.go.components.Remove(c);
            c.isDestroyed = true;
        }

        static void DestroyObject(GameObject root)
        {
            var tree = new List<GameObject>();
            CollectTree(root, tree);
            foreach (var g in tree)
            {
                g.destroying = true;
                foreach (var c in g.components) c.destroying = true;
                Coroutines.StopAll(g);
            }
            foreach (var g in tree)
                foreach (var c in g.components.ToArray()) Disable(c);
            foreach (var g in tree)
                foreach (var c in g.components.ToArray())
                    if (c is MonoBehaviour mb && mb.awoken) Messages.Call(mb, mb.table.OnDestroy);
            root.transformRef.Attach(null, -1);
            foreach (var g in tree)
            {
                g.isDestroyed = true;
                g.hierarchyActive = false;
                foreach (var c in g.components) c.isDestroyed = true;
            }
        }

        static void CollectTree(GameObject g, List<GameObject> tree)
        {
            if (g.isDestroyed || g.destroying) return;
            tree.Add(g);
            foreach (var child in g.transformRef.children) CollectTree(child.go, tree);
        }

        static void ProcessDestroyQueue()
        {
            for (int round = 0; round < 100 && destroyQueue.Count > 0; round++)
            {
                var batch = destroyQueue.ToArray();
                destroyQueue.Clear();
                foreach (var o in batch) DestroyNow(o);
            }
        }

        static void Compact()
        {
            objects.RemoveAll(g => g.isDestroyed);
            behaviours.RemoveAll(b => b.isDestroyed);
            coroutines.RemoveAll(c => c.done);
        }
    }
}
