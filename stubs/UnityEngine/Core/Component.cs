// Stand-in for UnityEngine.Component, Behaviour and MonoBehaviour: parts attached to a GameObject; scripts with messages and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject go;
        internal bool live; // OnEnable (or OnEngineEnable) delivered and not yet undone

        public GameObject gameObject => go;
        public Transform transform => go?.transformRef;

        internal override string GetName() => go?.name ?? "";
        internal override void SetName(string value) { if (go != null) go.name = value; }
        internal virtual bool EnabledFlag => true;

        // Engine components override these to react when they become active-and-enabled or stop being so.
        internal virtual void OnEngineEnable() { }
        internal virtual void OnEngineDisable() { }

        public T GetComponent<T>() => go.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => go.GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => go.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => go.GetComponentInParent<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        internal bool enabledFlag = true;

        public bool enabled
        {
            get => enabledFlag;
            set { if (enabledFlag == value) return; enabledFlag = value; EngineLoop.Refresh(this); }
        }

        public bool isActiveAndEnabled => enabledFlag && go != null && go.hierarchyActive;
        internal override bool EnabledFlag => enabledFlag;
    }

    public class MonoBehaviour : Behaviour
    {
        internal MessageTable messageTable;
        internal bool awoken, started, pendingActivation;

        internal MessageTable table => messageTable ??= Messages.For(GetType());

        /// <summary>
        /// Only the IEnumerator form exists here. Unity's MonoBehaviour also starts coroutines by
        /// method name and stops them by name or by IEnumerator.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("StartCoroutine: routine is null");
            if (go == null || !go.hierarchyActive)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(this, routine);
            EngineLoop.coroutines.Add(co);
            Coroutines.Step(co);
            return co;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null && ReferenceEquals(routine.owner, this)) routine.Stop();
        }

        public void StopAllCoroutines() => Coroutines.StopAll(this);
    }
}
