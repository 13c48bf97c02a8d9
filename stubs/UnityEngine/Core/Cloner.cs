// Stand-in for the engine's Instantiate: reflective deep copy of a hierarchy, references into the copied hierarchy pointed at the copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        const BindingFlags Declared = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        static readonly Dictionary<Type, FieldInfo[]> ownFields = new Dictionary<Type, FieldInfo[]>();
        static readonly Dictionary<Type, FieldInfo[]> allFields = new Dictionary<Type, FieldInfo[]>();
        static readonly Dictionary<Type, bool> structHasRefs = new Dictionary<Type, bool>();
        static readonly Dictionary<Type, bool> deepClasses = new Dictionary<Type, bool>();

        internal static Object Instantiate(Object original, Transform parent)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject src = original as GameObject ?? (original as Component)?.go;
            if (src == null) return CloneAsset(original, map);

            var pairs = new List<(Component, Component)>();
            var root = Shell(src, map, pairs);
            root.name = src.name + "(Clone)";
            foreach (var (s, d) in pairs) CopyComponent(s, d, map);

            var st = src.transformRef;
            var rt = root.transformRef;
            rt.CopyLocal(st);
            if (parent != null) rt.Attach(parent, -1);
            else { rt.rotation = st.rotation; rt.position = st.position; }
            EngineLoop.UpdateActive(root);
            return (Object)map[original];
        }

        // New objects and components for src and its children, without messages; components' fields are copied afterwards.
        static GameObject Shell(GameObject src, Dictionary<object, object> map, List<(Component, Component)> pairs)
        {
            var g = new GameObject(src.name, src.transformRef is RectTransform, false)
            {
                selfActive = src.selfActive,
                layer = src.layer,
                tag = src.tag
            };
            map[src] = g;
            map[src.transformRef] = g.transformRef;
            foreach (var c in src.components)
            {
                if (c is Transform) continue;
                var d = (Component)Activator.CreateInstance(c.GetType(), true);
                d.go = g;
                g.components.Add(d);
                map[c] = d;
                pairs.Add((c, d));
                if (d is MonoBehaviour mb) EngineLoop.behaviours.Add(mb);
            }
            foreach (var child in src.transformRef.children)
            {
                var cg = Shell(child.go, map, pairs);
                cg.transformRef.CopyLocal(child);
                cg.transformRef.Attach(g.transformRef, -1);
            }
            return g;
        }

        static void CopyComponent(Component s, Component d, Dictionary<object, object> map)
        {
            if (s is Behaviour sb) ((Behaviour)d).enabledFlag = sb.enabledFlag;
            // Copies every declared field, including private and [NonSerialized] ones. Unity
            // copies only serialized fields and leaves the others at their initial values.
            foreach (var f in OwnFields(s.GetType())) f.SetValue(d, Remap(f.GetValue(s), map, true));
        }

        static Object CloneAsset(Object original, Dictionary<object, object> map)
        {
            var copy = (Object)RuntimeHelpers.GetUninitializedObject(original.GetType());
            copy.NewInstanceId();
            map[original] = copy;
            foreach (var f in OwnFields(original.GetType())) f.SetValue(copy, Remap(f.GetValue(original), map, true));
            copy.name = original.name + "(Clone)";
            return copy;
        }

        // Instance fields declared below the core base classes, whose state the core manages itself.
        static FieldInfo[] OwnFields(Type type)
        {
            if (ownFields.TryGetValue(type, out var fields)) return fields;
            var list = new List<FieldInfo>();
            for (var k = type; k != null && k != typeof(Object) && k != typeof(Component) && k != typeof(Behaviour)
                 && k != typeof(MonoBehaviour) && k != typeof(Transform); k = k.BaseType)
                list.AddRange(k.GetFields(Declared));
            return ownFields[type] = list.ToArray();
        }

        static FieldInfo[] AllFields(Type type)
        {
            if (allFields.TryGetValue(type, out var fields)) return fields;
            var list = new List<FieldInfo>();
            for (var k = type; k != null && k != typeof(object); k = k.BaseType) list.AddRange(k.GetFields(Declared));
            return allFields[type] = list.ToArray();
        }

        static bool IsPlain(Type t) => t.IsPrimitive || t.IsEnum || t == typeof(string) || (t.IsValueType && !StructHasRefs(t));

        static bool StructHasRefs(Type t)
        {
            if (structHasRefs.TryGetValue(t, out bool r)) return r;
            structHasRefs[t] = false;
            foreach (var f in AllFields(t))
            {
                var ft = f.FieldType;
                if (ft.IsPrimitive || ft.IsEnum || ft.IsPointer) continue;
                if (!ft.IsValueType || StructHasRefs(ft)) { r = true; break; }
            }
            return structHasRefs[t] = r;
        }

        // Classes copied by value like the engine's serializer does: [Serializable] project classes, events, curves, gradients.
        static bool IsDeepClass(Type t)
        {
            if (deepClasses.TryGetValue(t, out bool r)) return r;
            string ns = t.Namespace ?? "";
            r = ((t.Attributes & TypeAttributes.Serializable) != 0 && !ns.StartsWith("System") && !ns.StartsWith("Microsoft"))
                || ns == "UnityEngine.Events" || t.FullName == "UnityEngine.AnimationCurve" || t.FullName == "UnityEngine.Gradient";
            return deepClasses[t] = r;
        }

        // Copy of a field value: engine objects of the copied hierarchy become their copies, other engine objects stay shared;
        // arrays, List<T> and serializable classes are copied; delegates directly in a component's fields are dropped.
        static object Remap(object v, Dictionary<object, object> map, bool top)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || v is Type) return v;
            // A delegate held directly in a field becomes null here. Unity does not serialize such
            // a field, so its copy would keep whatever its initializer set.
            if (v is Delegate d) return top ? null : Rebind(d, map);
            if (v is Coroutine) return null;
            if (t.IsValueType) return StructHasRefs(t) ? CopyFields(v, t, map) : v;
            if (map.TryGetValue(v, out var done)) return done;
            if (v is Array a)
            {
                var copy = (Array)a.Clone();
                map[v] = copy;
                // Multi-dimensional arrays are cloned here without remapping. Unity does not
                // serialize them, so a Unity copy keeps its own initial value.
                if (a.Rank == 1 && !IsPlain(t.GetElementType()))
                    for (int i = 0; i < a.Length; i++) copy.SetValue(Remap(a.GetValue(i), map, false), i);
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)v;
                var copy = (IList)Activator.CreateInstance(t, list.Count);
                map[v] = copy;
                foreach (var e in list) copy.Add(Remap(e, map, false));
                return copy;
            }
            if (IsDeepClass(t))
            {
                var copy = RuntimeHelpers.GetUninitializedObject(t);
                map[v] = copy;
                return CopyFields(v, t, map, copy);
            }
            // Other reference types, such as a Dictionary, stay shared between original and copy.
            // Unity does not serialize them, and its copy would keep its own initial value.
            return v;
        }

        static object CopyFields(object src, Type t, Dictionary<object, object> map, object dst = null)
        {
            dst ??= src; // a boxed struct is already a private copy
            foreach (var f in AllFields(t)) f.SetValue(dst, Remap(f.GetValue(src), map, false));
            return dst;
        }

        // Delegates inside copied values: calls on copied objects (or lambdas' captured copies) are pointed at the copies.
        static Delegate Rebind(Delegate d, Dictionary<object, object> map)
        {
            Delegate result = null;
            foreach (var call in d.GetInvocationList())
            {
                object target = call.Target, newTarget = target;
                if (target is Object o) { if (map.TryGetValue(o, out var m)) newTarget = m; }
                else if (target != null && target.GetType().IsDefined(typeof(CompilerGeneratedAttribute), false))
                {
                    if (!map.TryGetValue(target, out newTarget))
                    {
                        newTarget = RuntimeHelpers.GetUninitializedObject(target.GetType());
                        map[target] = newTarget;
                        CopyFields(target, target.GetType(), map, newTarget);
                    }
                }
                result = Delegate.Combine(result, ReferenceEquals(newTarget, target) ? call : Delegate.CreateDelegate(d.GetType(), newTarget, call.Method));
            }
            return result;
        }
    }
}
