// Stand-in for the engine's script message dispatch: finds messages by name (most-derived declaration, any access) and calls them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    // Per-script-type lookup of the messages, built once per type.
    internal sealed class MessageTable
    {
        public MethodInfo Awake, OnEnable, Start, OnDisable, OnDestroy;
        public Action<MonoBehaviour> FixedUpdate, Update, LateUpdate;
        public readonly Dictionary<string, Receiver[]> byName = new Dictionary<string, Receiver[]>();
    }

    internal sealed class Receiver
    {
        public MethodInfo method;
        public Type parameter; // null when parameterless
    }

    internal static class Messages
    {
        const BindingFlags Declared = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        static readonly Dictionary<Type, MessageTable> tables = new Dictionary<Type, MessageTable>();
        static readonly MethodInfo wrapMethod = typeof(Messages).GetMethod(nameof(Wrap), BindingFlags.Static | BindingFlags.NonPublic);

        internal static MessageTable For(Type type)
        {
            if (tables.TryGetValue(type, out var t)) return t;
            t = new MessageTable();
            tables[type] = t;
            t.Awake = FindParameterless(t, type, "Awake");
            t.OnEnable = FindParameterless(t, type, "OnEnable");
            t.Start = FindParameterless(t, type, "Start");
            t.OnDisable = FindParameterless(t, type, "OnDisable");
            t.OnDestroy = FindParameterless(t, type, "OnDestroy");
            t.FixedUpdate = Fast(FindParameterless(t, type, "FixedUpdate"));
            t.Update = Fast(FindParameterless(t, type, "Update"));
            t.LateUpdate = Fast(FindParameterless(t, type, "LateUpdate"));
            return t;
        }

        // The methods of that name with at most one parameter, most-derived declaring class first (so it hides the base ones).
        static Receiver[] Lookup(MessageTable table, Type type, string name)
        {
            if (table.byName.TryGetValue(name, out var found)) return found;
            var list = new List<Receiver>();
            for (var k = type; k != null && k != typeof(MonoBehaviour); k = k.BaseType)
            {
                foreach (var m in k.GetMethods(Declared))
                {
                    if (m.Name != name || m.ContainsGenericParameters) continue;
                    var ps = m.GetParameters();
                    if (ps.Length <= 1) list.Add(new Receiver { method = m, parameter = ps.Length == 1 ? ps[0].ParameterType : null });
                }
            }
            return table.byName[name] = list.ToArray();
        }

        static MethodInfo FindParameterless(MessageTable table, Type type, string name)
        {
            foreach (var r in Lookup(table, type, name)) if (r.parameter == null) return r.method;
            return null;
        }

        static Action<MonoBehaviour> Fast(MethodInfo m)
        {
            if (m == null) return null;
            // A non-void Update, FixedUpdate or LateUpdate goes through Call. If it returns an
            // IEnumerator, a new coroutine is started on every call. Unity instead reports that
            // these messages cannot be coroutines.
            if (m.ReturnType != typeof(void)) return mb => Call(mb, m);
            return (Action<MonoBehaviour>)wrapMethod.MakeGenericMethod(m.DeclaringType).Invoke(null, new object[] { m });
        }

        static Action<MonoBehaviour> Wrap<T>(MethodInfo m) where T : MonoBehaviour
        {
            var d = (Action<T>)Delegate.CreateDelegate(typeof(Action<T>), m);
            return mb => d((T)mb);
        }

        // Calls a message; an IEnumerator result is started as a coroutine; exceptions are logged like the engine does.
        internal static void Call(MonoBehaviour mb, MethodInfo m, object arg = null, bool withArg = false)
        {
            if (m == null) return;
            try
            {
                var r = m.Invoke(mb, BindingFlags.DoNotWrapExceptions, null, withArg ? new[] { arg } : null, null);
                if (r is IEnumerator e && !mb.isDestroyed && mb.gameObject.activeInHierarchy) mb.StartCoroutine(e);
            }
            catch (Exception ex) { Debug.LogException(ex); }
        }

        internal static void Run(MonoBehaviour mb, Action<MonoBehaviour> a)
        {
            try { a(mb); }
            catch (Exception ex) { Debug.LogException(ex); }
        }

        // SendMessage: the most-derived declaration that is parameterless or takes the value.
        internal static void Send(MonoBehaviour mb, string name, object value)
        {
            foreach (var r in Lookup(mb.table, mb.GetType(), name))
            {
                if (r.parameter == null) { Call(mb, r.method); return; }
                if (value == null ? !r.parameter.IsValueType : r.parameter.IsInstanceOfType(value))
                {
                    Call(mb, r.method, value, true);
                    return;
                }
            }
        }
    }
}
