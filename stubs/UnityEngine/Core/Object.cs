// Stand-in for UnityEngine.Object: base of engine objects; destroyed objects compare equal to null; Instantiate, Destroy, Find.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        static int lastId;
        internal int instanceId = ++lastId;
        internal bool isDestroyed;
        internal bool destroyQueued;
        internal bool destroying;
        string objectName = "";

        /// <summary>
        /// Reading the name of a destroyed object returns the stored name here, unlike Unity, which
        /// throws MissingReferenceException.
        /// </summary>
        public string name { get => GetName(); set => SetName(value); }
        internal virtual string GetName() => objectName;
        internal virtual void SetName(string value) => objectName = value ?? "";
        internal void NewInstanceId() => instanceId = ++lastId;

        public int GetInstanceID() => instanceId;

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.isDestroyed, bNull = b is null || b.isDestroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !(o is null) && !o.isDestroyed;
        public override bool Equals(object other) => (other is null || other is Object) && this == (Object)other;
        public override int GetHashCode() => instanceId;
        public override string ToString() => name + " (" + GetType().FullName + ")";

        // Instantiate: deep copy of a GameObject hierarchy (or of a component's GameObject), see Cloner.
        public static Object Instantiate(Object original, Transform parent) => Cloner.Instantiate(original, parent);
        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Instantiate(original, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Instantiate(original, parent);

        // Destroy takes effect at the end of the current (or next) frame.
        public static void Destroy(Object obj)
        {
            if (obj is null || obj.isDestroyed || obj.destroyQueued) return;
            obj.destroyQueued = true;
            EngineLoop.destroyQueue.Add(obj);
        }

        public static void DestroyImmediate(Object obj) => EngineLoop.DestroyNow(obj);

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go is null) return;
            go.transform.root.gameObject.keepOnLoad = true;
        }

        public static T[] FindObjectsOfType<T>()
        {
            var result = new List<T>();
            foreach (var go in EngineLoop.objects)
            {
                if (go.isDestroyed || !go.activeInHierarchy) continue;
                foreach (var c in go.components)
                    if (c is T t && !c.isDestroyed) result.Add(t);
            }
            return result.ToArray();
        }

        public static T FindObjectOfType<T>()
        {
            foreach (var go in EngineLoop.objects)
            {
                if (go.isDestroyed || !go.activeInHierarchy) continue;
                foreach (var c in go.components)
                    if (c is T t && !c.isDestroyed) return t;
            }
            return default;
        }
    }
}
