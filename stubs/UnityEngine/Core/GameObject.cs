// Stand-in for UnityEngine.GameObject: a named node holding a Transform and components, with active state, tag and layer.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal Transform transformRef;
        internal bool selfActive = true;
        internal bool hierarchyActive;
        internal bool keepOnLoad;
        internal bool hiddenHolder;

        public GameObject(string name) : this(name, null) { }

        public GameObject(string name, params Type[] components)
        {
            bool rect = components != null && Array.IndexOf(components, typeof(RectTransform)) >= 0;
            Init(name, rect);
            hierarchyActive = true;
            if (components == null) return;
            foreach (var t in components)
                if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        // Shell without messages: registers the object, builds its transform; the caller sets the active state.
        internal GameObject(string name, bool rect, bool unused) { Init(name, rect); }

        void Init(string n, bool rect)
        {
            name = n;
            transformRef = rect ? new RectTransform() : new Transform();
            transformRef.go = this;
            components.Add(transformRef);
            EngineLoop.objects.Add(this);
        }

        public Transform transform => transformRef;
        public GameObject gameObject => this;
        public bool activeSelf => selfActive;
        public bool activeInHierarchy => hierarchyActive;
        /// <summary>
        /// The layer accepts any int here, unlike Unity, which logs an error for a layer outside 0
        /// to 31.
        /// </summary>
        public int layer { get; set; }
        public string tag { get; set; } = "Untagged";

        public void SetActive(bool value)
        {
            // Calling SetActive on a destroyed object silently does nothing in this stub, unlike
            // Unity, which throws MissingReferenceException.
            if (selfActive == value || isDestroyed) return;
            selfActive = value;
            EngineLoop.UpdateActive(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            // AddComponent on a destroyed object returns null here, unlike Unity, which throws
            // MissingReferenceException.
            if (isDestroyed) return null;
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type == typeof(RectTransform) && !(transformRef is RectTransform)) transformRef.ReplaceWithRect();
                return transformRef;
            }
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(req.m_Type0) == null) AddComponent(req.m_Type0);
            var c = (Component)Activator.CreateInstance(type, true);
            c.go = this;
            components.Add(c);
            if (c is MonoBehaviour mb) EngineLoop.behaviours.Add(mb);
            EngineLoop.Refresh(c);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (var c in components) if (c is T t) return t;
            return default;
        }

        public Component GetComponent(Type type)
        {
            foreach (var c in components) if (type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T GetComponentInChildren<T>(bool includeInactive = false) => FindInChildren<T>(this, includeInactive);

        static T FindInChildren<T>(GameObject go, bool includeInactive)
        {
            if (!includeInactive && !go.hierarchyActive) return default;
            foreach (var c in go.components) if (c is T t) return t;
            foreach (var child in go.transformRef.children)
            {
                var r = FindInChildren<T>(child.go, includeInactive);
                if (r != null) return r;
            }
            return default;
        }

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            GetComponentsInChildren(includeInactive, list);
            return list.ToArray();
        }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> result)
        {
            result.Clear();
            CollectInChildren(this, includeInactive, result);
        }

        static void CollectInChildren<T>(GameObject go, bool includeInactive, List<T> result)
        {
            if (!includeInactive && !go.hierarchyActive) return;
            foreach (var c in go.components) if (c is T t) result.Add(t);
            foreach (var child in go.transformRef.children) CollectInChildren(child.go, includeInactive, result);
        }

        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (var t = transformRef; t != null; t = t.parentRef)
            {
                if (!includeInactive && !t.go.hierarchyActive) continue;
                foreach (var c in t.go.components) if (c is T r) return r;
            }
            return default;
        }

        // Calls the named message (most-derived declaration) on every MonoBehaviour of this object; no error without a receiver.
        public void SendMessage(string methodName, object value = null)
        {
            if (isDestroyed || !hierarchyActive) return;
            foreach (var c in components.ToArray())
                if (c is MonoBehaviour mb && !mb.isDestroyed) Messages.Send(mb, methodName, value);
        }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            foreach (var go in EngineLoop.objects)
                if (!go.isDestroyed && go.hierarchyActive && go.tag == tag) return go;
            return null;
        }

        // Active object by name, or by path "root/child/..." from an active root.
        public static GameObject Find(string name)
        {
            int slash = name.IndexOf('/');
            foreach (var go in EngineLoop.objects)
            {
                if (go.isDestroyed || !go.hierarchyActive) continue;
                if (slash < 0) { if (go.name == name) return go; continue; }
                if (go.transformRef.parentRef != null || go.name != name.Substring(0, slash)) continue;
                var t = go.transformRef.Find(name.Substring(slash + 1));
                if (t != null && t.go.hierarchyActive) return t.go;
            }
            return null;
        }
    }
}
