// Stand-in for UnityEngine.Transform: local position/rotation/scale in a parent-child hierarchy, world values derived and cached.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        internal Transform parentRef;
        internal readonly List<Transform> children = new List<Transform>();
        internal Vector3 localPos;
        internal Quaternion localRot = Quaternion.identity;
        internal Vector3 localScl = Vector3.one;

        bool worldDirty = true;
        bool inverseDirty = true;
        Matrix4x4 l2w, w2l;
        Quaternion worldRot;

        internal virtual Vector3 GetLocalPosition() => localPos;
        internal virtual void SetLocalPosition(Vector3 v) => localPos = v;

        // Marks this transform and its descendants for recomputation of world values.
        internal void Invalidate()
        {
            if (worldDirty) return;
            worldDirty = true;
            inverseDirty = true;
            foreach (var c in children) c.Invalidate();
        }

        void Refresh()
        {
            if (!worldDirty) return;
            var local = Matrix4x4.TRS(GetLocalPosition(), localRot, localScl);
            if (parentRef == null) { l2w = local; worldRot = localRot; }
            else { l2w = parentRef.localToWorldMatrix * local; worldRot = parentRef.rotation * localRot; }
            worldDirty = false;
            inverseDirty = true;
        }

        public Matrix4x4 localToWorldMatrix { get { Refresh(); return l2w; } }

        public Matrix4x4 worldToLocalMatrix
        {
            get
            {
                Refresh();
                if (inverseDirty) { w2l = l2w.inverse; inverseDirty = false; }
                return w2l;
            }
        }

        public Vector3 localPosition { get => GetLocalPosition(); set { SetLocalPosition(value); Invalidate(); } }
        public Quaternion localRotation { get => localRot; set { localRot = value; Invalidate(); } }
        public Vector3 localScale { get => localScl; set { localScl = value; Invalidate(); } }
        public Vector3 localEulerAngles { get => localRot.eulerAngles; set => localRotation = Quaternion.Euler(value); }

        public Vector3 position
        {
            get { Refresh(); return new Vector3(l2w.m03, l2w.m13, l2w.m23); }
            set => localPosition = parentRef == null ? value : parentRef.worldToLocalMatrix.MultiplyPoint3x4(value);
        }

        public Quaternion rotation
        {
            get { Refresh(); return worldRot; }
            set => localRotation = parentRef == null ? value : Quaternion.Inverse(parentRef.rotation) * value;
        }

        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }

        /// <summary>
        /// Multiplies scales per axis and ignores rotation; Unity derives lossyScale from the world
        /// matrix, so results differ under a rotated, non-uniformly scaled parent.
        /// </summary>
        public Vector3 lossyScale => parentRef == null ? localScl : Vector3.Scale(parentRef.lossyScale, localScl);

        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;

        public Transform parent { get => parentRef; set => SetParent(value, true); }
        public int childCount => children.Count;

        public Transform root
        {
            get { var t = this; while (t.parentRef != null) t = t.parentRef; return t; }
        }

        /// <summary>
        /// A bad index throws the list's ArgumentOutOfRangeException here; Unity throws a
        /// UnityException reporting the child out of bounds.
        /// </summary>
        public Transform GetChild(int index) => children[index];

        // Child by name, or by path "a/b/c"; inactive children included.
        public Transform Find(string path)
        {
            var t = this;
            foreach (var part in path.Split('/'))
            {
                Transform next = null;
                foreach (var c in t.children) if (c.go.name == part) { next = c; break; }
                if (next == null) return null;
                t = next;
            }
            return t;
        }

        public void SetParent(Transform p) => SetParent(p, true);

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (ReferenceEquals(p, parentRef)) return;
            for (var a = p; a != null; a = a.parentRef)
                if (ReferenceEquals(a, this)) { Debug.LogError("SetParent: a transform cannot be parented under itself."); return; }
            Vector3 wp = default, ws = default;
            Quaternion wr = default;
            if (worldPositionStays) { wp = position; wr = rotation; ws = lossyScale; }
            Attach(p, -1);
            if (worldPositionStays)
            {
                if (p != null)
                {
                    var ps = p.lossyScale;
                    ws = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z));
                }
                localScl = ws;
                rotation = wr;
                position = wp;
            }
            if (go != null) EngineLoop.UpdateActive(go);
        }

        static float Div(float a, float b) => b == 0 ? 0 : a / b;

        // Hierarchy change only: no world-position keeping and no messages.
        internal void Attach(Transform p, int index)
        {
            parentRef?.children.Remove(this);
            parentRef = p;
            if (p != null)
            {
                if (index < 0 || index > p.children.Count) p.children.Add(this);
                else p.children.Insert(index, this);
            }
            Invalidate();
        }

        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);
        /// <summary>
        /// A root transform always reports 0 here and SetSiblingIndex ignores it, whereas Unity
        /// orders root objects within the scene.
        /// </summary>
        public int GetSiblingIndex() => parentRef == null ? 0 : parentRef.children.IndexOf(this);

        public void SetSiblingIndex(int index)
        {
            if (parentRef == null) return;
            var list = parentRef.children;
            list.Remove(this);
            list.Insert(Math.Max(0, Math.Min(index, list.Count)), this);
        }

        public Vector3 TransformPoint(Vector3 p) => localToWorldMatrix.MultiplyPoint3x4(p);
        public Vector3 TransformDirection(Vector3 d) => rotation * d;
        public Vector3 TransformVector(Vector3 v) => localToWorldMatrix.MultiplyVector(v);
        public Vector3 InverseTransformVector(Vector3 v) => worldToLocalMatrix.MultiplyVector(v);

        // Copies the local values of another transform (used by Instantiate).
        internal virtual void CopyLocal(Transform src)
        {
            localPos = src.localPos;
            localRot = src.localRot;
            localScl = src.localScl;
            Invalidate();
        }

        // Swaps this plain Transform for a RectTransform keeping values, parent and children.
        internal void ReplaceWithRect()
        {
            var rt = new RectTransform { go = go, localRot = localRot, localScl = localScl };
            if (parentRef != null)
            {
                int i = parentRef.children.IndexOf(this);
                parentRef.children[i] = rt;
                rt.parentRef = parentRef;
                parentRef = null;
            }
            foreach (var c in children) { c.parentRef = rt; rt.children.Add(c); c.Invalidate(); }
            children.Clear();
            go.components[go.components.IndexOf(this)] = rt;
            go.transformRef = rt;
            rt.live = live;
            rt.SetLocalPosition(localPos);
            isDestroyed = true;
            rt.Invalidate();
        }
    }
}
