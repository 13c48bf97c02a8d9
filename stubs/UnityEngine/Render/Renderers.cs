// Stand-in for UnityEngine's renderers and their assets (Renderer, SpriteRenderer, MeshRenderer, TrailRenderer, LineRenderer, Material, Shader, Texture, Texture2D, Sprite): values only, no drawing.
using System;

namespace UnityEngine
{
    public class Shader : Object
    {
    }

    public class Texture : Object
    {
    }

    public class Texture2D : Texture
    {
    }

    public class Material : Object
    {
        public Shader shader { get; set; }
        public Color color { get; set; } = Color.white;
        public Texture mainTexture { get; set; }
        public int renderQueue { get; set; } = -1;

        public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }
        public Material(Material source)
        {
            shader = source.shader; color = source.color; mainTexture = source.mainTexture; renderQueue = source.renderQueue;
            name = source.name;
        }
    }

    // A placeholder sprite (new Sprite()) is 100x100 pixels at 100 pixels per unit, pivot in the centre.
    public sealed class Sprite : Object
    {
        public Texture2D texture { get; internal set; }
        public Rect rect { get; internal set; } = new Rect(0, 0, 100, 100);
        public Vector2 pivot { get; internal set; } = new Vector2(50, 50);
        public float pixelsPerUnit { get; internal set; } = 100f;

        /// <summary>
        /// Unity offers no public Sprite constructor and builds sprites from a texture with
        /// Sprite.Create; here new Sprite() gives a sprite with no texture.
        /// </summary>
        public Sprite() { name = "Sprite"; }

        public Bounds bounds
        {
            get
            {
                Vector2 size = rect.size / pixelsPerUnit;
                Vector2 centre = (rect.size * 0.5f - pivot) / pixelsPerUnit;
                return new Bounds(centre, size);
            }
        }
    }

    public class Renderer : Component
    {
        internal Material m_SharedMaterial;
        internal int m_InstancedFor; // instance id of the renderer that owns m_SharedMaterial as its own copy

        public bool enabled { get; set; } = true;
        public string sortingLayerName { get; set; } = "Default";

        // As in Unity, reading material gives this renderer its own copy of the shared material.
        public Material material
        {
            get
            {
                if (m_InstancedFor != GetInstanceID())
                {
                    m_SharedMaterial = m_SharedMaterial != null ? new Material(m_SharedMaterial) { name = m_SharedMaterial.name + " (Instance)" } : new Material((Shader)null);
                    m_InstancedFor = GetInstanceID();
                }
                return m_SharedMaterial;
            }
            set { m_SharedMaterial = value; m_InstancedFor = GetInstanceID(); }
        }

        /// <summary>
        /// Every renderer without its own override, MeshRenderer included, reports a fixed unit
        /// cube around its local origin; Unity takes a mesh renderer's bounds from the mesh it
        /// draws.
        /// </summary>
        internal virtual Bounds LocalBounds => new Bounds(Vector3.zero, Vector3.one);

        public Bounds bounds => WorldBounds;

        // World-space box around the local bounds.
        internal virtual Bounds WorldBounds
        {
            get
            {
                Bounds lb = LocalBounds;
                Transform t = transform;
                if (t == null) return lb;
                Vector3 c = lb.center, e = lb.extents;
                var b = new Bounds(t.TransformPoint(c), Vector3.zero);
                for (int i = 0; i < 8; i++)
                    b.Encapsulate(t.TransformPoint(c + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z)));
                return b;
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public enum SpriteDrawMode { Simple = 0 }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public SpriteDrawMode drawMode { get; set; }
        public Vector2 size { get; set; } = Vector2.one;

        internal override Bounds LocalBounds =>
            sprite == null ? new Bounds(Vector3.zero, Vector3.zero)
            : drawMode != SpriteDrawMode.Simple ? new Bounds(Vector3.zero, size) : sprite.bounds;
    }

        // Gradient handling shared by the line and trail renderers: colorGradient is copied in and out, as Unity does.
    internal static class LineColors
    {
        internal static Gradient Copy(Gradient src)
        {
            var g = new Gradient { mode = src.mode };
            g.SetKeys(src.colorKeys, src.alphaKeys);
            return g;
        }

        internal static Gradient Ends(Color s, Color e)
        {
            var g = new Gradient();
            g.SetKeys(new[] { new GradientColorKey(s, 0f), new GradientColorKey(e, 1f) },
                      new[] { new GradientAlphaKey(s.a, 0f), new GradientAlphaKey(e.a, 1f) });
            return g;
        }
    }

    public sealed class TrailRenderer : Renderer
    {
        internal Gradient m_Gradient = new Gradient();

        public Gradient colorGradient { get => LineColors.Copy(m_Gradient); set => m_Gradient = value == null ? new Gradient() : LineColors.Copy(value); }
        /// <summary>
        /// Clear has an empty body here, since no trail points are kept; Unity's Clear removes all
        /// points of the trail.
        /// </summary>
        public void Clear() { }
    }

    public sealed class LineRenderer : Renderer
    {
        internal Gradient m_Gradient = new Gradient();
        internal Vector3[] m_Positions = { Vector3.zero, new Vector3(0, 0, 1) };

        public Gradient colorGradient { get => LineColors.Copy(m_Gradient); set => m_Gradient = value == null ? new Gradient() : LineColors.Copy(value); }
        public Color startColor { get => m_Gradient.Evaluate(0f); set => m_Gradient = LineColors.Ends(value, endColor); }
        public Color endColor { get => m_Gradient.Evaluate(1f); set => m_Gradient = LineColors.Ends(startColor, value); }
        public bool useWorldSpace { get; set; } = true;

        public int positionCount
        {
            get => m_Positions.Length;
            set { if (value < 0) value = 0; var p = new Vector3[value]; Array.Copy(m_Positions, p, Math.Min(value, m_Positions.Length)); m_Positions = p; }
        }

        public void SetPosition(int index, Vector3 position) { m_Positions[index] = position; }
        public Vector3 GetPosition(int index) => m_Positions[index];

        internal override Bounds WorldBounds
        {
            get
            {
                if (m_Positions.Length == 0) return new Bounds(transform.position, Vector3.zero);
                Vector3 P(Vector3 v) => useWorldSpace ? v : transform.TransformPoint(v);
                var b = new Bounds(P(m_Positions[0]), Vector3.zero);
                foreach (var p in m_Positions) b.Encapsulate(P(p));
                return b;
            }
        }
    }
}
