// Stand-in for UnityEngine's Camera (perspective/orthographic projection from its Transform), GeometryUtility and CullingGroup.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    // View space: x right, y up, z along the camera's forward (depth). Viewport (0,0) bottom-left to (1,1) top-right.
    public sealed class Camera : Behaviour
    {
        /// <summary>
        /// Camera converts points between world, view, viewport and screen space using its
        /// Transform and the screen size. GeometryUtility takes six frustum planes from a
        /// view-projection matrix, and CullingGroup tests its spheres against those planes each
        /// frame to track which are inside.
        /// </summary>
        internal float m_Aspect = -1f; // negative: follow the pixel size

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public Color backgroundColor { get; set; } = new Color(0.1921569f, 0.3019608f, 0.4745098f, 0f);
        public Rect rect { get; set; } = new Rect(0, 0, 1, 1);

        public float aspect { get => m_Aspect > 0f ? m_Aspect : (float)pixelWidth / pixelHeight; set => m_Aspect = value; }
        public int pixelWidth => Math.Max(1, (int)(Screen.width * rect.width));
        public int pixelHeight => Math.Max(1, (int)(Screen.height * rect.height));

        // First (in creation order) enabled camera on an active object tagged "MainCamera".
        public static Camera main
        {
            get
            {
                foreach (var c in FindObjectsOfType<Camera>()) if (c.enabled && c.gameObject.tag == "MainCamera") return c;
                return null;
            }
        }

        Vector3 Pos => transform.position;
        Quaternion Rot => transform.rotation;
        float TanHalf => (float)Math.Tan(fieldOfView * Mathf.Deg2Rad * 0.5f);

        public Matrix4x4 worldToCameraMatrix => Matrix4x4.Scale(new Vector3(1, 1, -1)) * Matrix4x4.TRS(Pos, Rot, Vector3.one).inverse;
        public Matrix4x4 projectionMatrix
        {
            get
            {
                if (!orthographic) return Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane);
                float h = orthographicSize, w = h * aspect;
                return Matrix4x4.Ortho(-w, w, -h, h, nearClipPlane, farClipPlane);
            }
        }

        // View-space point at viewport (vx, vy) and depth z.
        Vector3 ViewportToView(float vx, float vy, float z)
        {
            float nx = vx * 2f - 1f, ny = vy * 2f - 1f;
            if (orthographic) return new Vector3(nx * orthographicSize * aspect, ny * orthographicSize, z);
            float t = TanHalf;
            return new Vector3(nx * z * t * aspect, ny * z * t, z);
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 v = Quaternion.Inverse(Rot) * (position - Pos);
            if (orthographic)
                return new Vector3(v.x / (orthographicSize * aspect) * 0.5f + 0.5f, v.y / orthographicSize * 0.5f + 0.5f, v.z);
            float t = TanHalf;
            return new Vector3(v.x / (v.z * t * aspect) * 0.5f + 0.5f, v.y / (v.z * t) * 0.5f + 0.5f, v.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position) => Pos + Rot * ViewportToView(position.x, position.y, position.z);

        public Vector3 ViewportToScreenPoint(Vector3 p) => new Vector3(p.x * pixelWidth + rect.x * Screen.width, p.y * pixelHeight + rect.y * Screen.height, p.z);
        public Vector3 ScreenToViewportPoint(Vector3 p) => new Vector3((p.x - rect.x * Screen.width) / pixelWidth, (p.y - rect.y * Screen.height) / pixelHeight, p.z);

        public Vector3 WorldToScreenPoint(Vector3 position) => ViewportToScreenPoint(WorldToViewportPoint(position));

        // The ray starts on the near plane; perspective rays point away from the camera position.
        public Ray ViewportPointToRay(Vector3 position)
        {
            Vector3 origin = Pos + Rot * ViewportToView(position.x, position.y, nearClipPlane);
            Vector3 dir = orthographic ? Rot * Vector3.forward : origin - Pos;
            return new Ray(origin, dir);
        }
        public Ray ScreenPointToRay(Vector3 position) => ViewportPointToRay(ScreenToViewportPoint(position));
    }

    public static class GeometryUtility
    {
        // Order: left, right, bottom, top, near, far; normals point into the frustum.
        public static Plane[] CalculateFrustumPlanes(Camera camera) => CalculateFrustumPlanes(camera.projectionMatrix * camera.worldToCameraMatrix);

        public static Plane[] CalculateFrustumPlanes(Matrix4x4 worldToProjectionMatrix)
        {
            var planes = new Plane[6];
            CalculateFrustumPlanes(worldToProjectionMatrix, planes);
            return planes;
        }

        public static void CalculateFrustumPlanes(Matrix4x4 m, Plane[] planes)
        {
            Vector4 r0 = m.GetRow(0), r1 = m.GetRow(1), r2 = m.GetRow(2), r3 = m.GetRow(3);
            planes[0] = Make(r3 + r0);
            planes[1] = Make(r3 - r0);
            planes[2] = Make(r3 + r1);
            planes[3] = Make(r3 - r1);
            planes[4] = Make(r3 + r2);
            planes[5] = Make(r3 - r2);
        }

        static Plane Make(Vector4 v)
        {
            var n = new Vector3(v.x, v.y, v.z);
            float len = n.magnitude;
            return new Plane(n, v.w / len);
        }
    }

    public struct BoundingSphere
    {
        public Vector3 position;
        public float radius;
        public BoundingSphere(Vector3 pos, float rad) { position = pos; radius = rad; }
    }

    /// <summary>
    /// Unlike Unity's CullingGroupEvent, this one carries no sphere index or distance, so a handler
    /// cannot tell which sphere changed.
    /// </summary>
    public struct CullingGroupEvent
    {
        bool m_IsVisible, m_WasVisible;

        internal CullingGroupEvent(bool wasVisible, bool isVisible) { m_WasVisible = wasVisible; m_IsVisible = isVisible; }

        public bool hasBecomeVisible => m_IsVisible && !m_WasVisible;
        public bool hasBecomeInvisible => !m_IsVisible && m_WasVisible;
    }

    // Spheres start invisible; each frame (EngineLoop calls UpdateAllGroups after LateUpdate) they are tested
    // against the target camera's frustum and onStateChanged reports every change. The sphere array is read live.
    public class CullingGroup : IDisposable
    {
        public delegate void StateChanged(CullingGroupEvent sphere);

        static readonly List<CullingGroup> s_Groups = new List<CullingGroup>();

        BoundingSphere[] m_Spheres;
        bool[] m_Visible = new bool[0];
        int m_Count;
        bool m_Disposed;

        public Camera targetCamera { get; set; }
        public StateChanged onStateChanged { get; set; }
        public bool enabled { get; set; } = true;

        public CullingGroup() { s_Groups.Add(this); }

        public void Dispose()
        {
            m_Disposed = true;
            s_Groups.Remove(this);
            m_Spheres = null;
            onStateChanged = null;
            targetCamera = null;
        }

        public void SetBoundingSpheres(BoundingSphere[] array)
        {
            m_Spheres = array;
            m_Count = array != null ? array.Length : 0;
            if (m_Visible.Length < m_Count) Array.Resize(ref m_Visible, m_Count);
        }

        public void SetBoundingSphereCount(int count)
        {
            if (count < 0 || m_Spheres == null || count > m_Spheres.Length) throw new ArgumentOutOfRangeException(nameof(count));
            m_Count = count;
        }

        internal static void UpdateAllGroups()
        {
            foreach (var g in s_Groups.ToArray()) g.Update();
        }

        void Update()
        {
            if (m_Disposed || !enabled || m_Spheres == null) return;
            Camera cam = targetCamera;
            if (!cam || !cam.isActiveAndEnabled) return;
            Plane[] planes = GeometryUtility.CalculateFrustumPlanes(cam);
            for (int i = 0; i < m_Count && i < m_Spheres.Length; i++)
            {
                BoundingSphere s = m_Spheres[i];
                bool vis = true;
                foreach (var p in planes) if (p.GetDistanceToPoint(s.position) < -s.radius) { vis = false; break; }
                bool was = m_Visible[i];
                if (vis == was) continue;
                m_Visible[i] = vis;
                onStateChanged?.Invoke(new CullingGroupEvent(was, vis));
                if (m_Disposed || m_Spheres == null) return;
            }
        }
    }
}
