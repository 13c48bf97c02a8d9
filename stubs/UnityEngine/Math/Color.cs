// Stand-in for UnityEngine's Color and Gradient (with its colour/alpha keys).
using System;
using System.Globalization;

namespace UnityEngine
{
    public struct Color : IEquatable<Color>
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public Color(float r, float g, float b) : this(r, g, b, 1f) { }

        public static Color red => new Color(1, 0, 0, 1);
        public static Color green => new Color(0, 1, 0, 1);
        public static Color white => new Color(1, 1, 1, 1);
        public static Color black => new Color(0, 0, 0, 1);
        public static Color yellow => new Color(1, 0.9215686f, 0.01568628f, 1);
        public static Color cyan => new Color(0, 1, 1, 1);
        public static Color gray => new Color(0.5f, 0.5f, 0.5f, 1);

        public static Color Lerp(Color a, Color b, float t) => LerpUnclamped(a, b, Mathf.Clamp01(t));
        public static Color LerpUnclamped(Color a, Color b, float t) =>
            new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);

        public static bool operator ==(Color x, Color y) => (Vector4)x == (Vector4)y;
        public static bool operator !=(Color x, Color y) => !(x == y);
        public static implicit operator Vector4(Color c) => new Vector4(c.r, c.g, c.b, c.a);

        public static Color HSVToRGB(float H, float S, float V) => HSVToRGB(H, S, V, true);
        public static Color HSVToRGB(float H, float S, float V, bool hdr)
        {
            Color c = white;
            if (S == 0f) { c.r = V; c.g = V; c.b = V; }
            else if (V == 0f) { c.r = 0; c.g = 0; c.b = 0; }
            else
            {
                float h6 = H * 6f;
                int sector = (int)Math.Floor(h6);
                float t = h6 - sector;
                float p = V * (1f - S), q = V * (1f - S * t), u = V * (1f - S * (1f - t));
                switch (sector)
                {
                    case 0: c.r = V; c.g = u; c.b = p; break;
                    case 1: c.r = q; c.g = V; c.b = p; break;
                    case 2: c.r = p; c.g = V; c.b = u; break;
                    case 3: c.r = p; c.g = q; c.b = V; break;
                    case 4: c.r = u; c.g = p; c.b = V; break;
                    case 5: c.r = V; c.g = p; c.b = q; break;
                    case 6: c.r = V; c.g = u; c.b = p; break;
                    case -1: c.r = V; c.g = p; c.b = q; break;
                }
                if (!hdr) { c.r = Mathf.Clamp01(c.r); c.g = Mathf.Clamp01(c.g); c.b = Mathf.Clamp01(c.b); }
            }
            return c;
        }

        public bool Equals(Color o) => r.Equals(o.r) && g.Equals(o.g) && b.Equals(o.b) && a.Equals(o.a);
        public override bool Equals(object o) => o is Color c && Equals(c);
        public override int GetHashCode() => ((Vector4)this).GetHashCode();
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);
    }

    public struct GradientColorKey
    {
        public Color color;
        public float time;
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    public enum GradientMode { Blend = 0, Fixed = 1 }

    // A new Gradient is white and opaque from 0 to 1. Keys are kept sorted by time; getters return copies.
    [Serializable]
    public class Gradient : IEquatable<Gradient>
    {
        GradientColorKey[] m_ColorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        GradientAlphaKey[] m_AlphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public GradientMode mode { get; set; } = GradientMode.Blend;

        public GradientColorKey[] colorKeys
        {
            get => (GradientColorKey[])m_ColorKeys.Clone();
            set
            {
                var k = value == null || value.Length == 0 ? new[] { new GradientColorKey(Color.white, 0f) } : (GradientColorKey[])value.Clone();
                Array.Sort(k, (p, q) => p.time.CompareTo(q.time));
                m_ColorKeys = k;
            }
        }

        public GradientAlphaKey[] alphaKeys
        {
            get => (GradientAlphaKey[])m_AlphaKeys.Clone();
            set
            {
                var k = value == null || value.Length == 0 ? new[] { new GradientAlphaKey(1f, 0f) } : (GradientAlphaKey[])value.Clone();
                Array.Sort(k, (p, q) => p.time.CompareTo(q.time));
                m_AlphaKeys = k;
            }
        }

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            this.colorKeys = colorKeys;
            this.alphaKeys = alphaKeys;
        }

        public Color Evaluate(float time)
        {
            var k = m_ColorKeys;
            Color c = k[k.Length - 1].color;
            if (time <= k[0].time) c = k[0].color;
            else
                for (int i = 0; i < k.Length - 1; i++)
                    if (time <= k[i + 1].time)
                    {
                        if (mode == GradientMode.Fixed) { c = k[i + 1].color; break; }
                        float span = k[i + 1].time - k[i].time;
                        float t = span > 0f ? (time - k[i].time) / span : 1f;
                        c = Color.LerpUnclamped(k[i].color, k[i + 1].color, t);
                        break;
                    }
            var ak = m_AlphaKeys;
            float a = ak[ak.Length - 1].alpha;
            if (time <= ak[0].time) a = ak[0].alpha;
            else
                for (int i = 0; i < ak.Length - 1; i++)
                    if (time <= ak[i + 1].time)
                    {
                        if (mode == GradientMode.Fixed) { a = ak[i + 1].alpha; break; }
                        float span = ak[i + 1].time - ak[i].time;
                        float t = span > 0f ? (time - ak[i].time) / span : 1f;
                        a = ak[i].alpha + (ak[i + 1].alpha - ak[i].alpha) * t;
                        break;
                    }
            return new Color(c.r, c.g, c.b, a);
        }

        public bool Equals(Gradient o)
        {
            if (o is null) return false;
            if (ReferenceEquals(this, o)) return true;
            if (mode != o.mode || m_ColorKeys.Length != o.m_ColorKeys.Length || m_AlphaKeys.Length != o.m_AlphaKeys.Length) return false;
            for (int i = 0; i < m_ColorKeys.Length; i++)
                if (!m_ColorKeys[i].color.Equals(o.m_ColorKeys[i].color) || m_ColorKeys[i].time != o.m_ColorKeys[i].time) return false;
            for (int i = 0; i < m_AlphaKeys.Length; i++)
                if (m_AlphaKeys[i].alpha != o.m_AlphaKeys[i].alpha || m_AlphaKeys[i].time != o.m_AlphaKeys[i].time) return false;
            return true;
        }
        public override bool Equals(object o) => o is Gradient g && Equals(g);
        public override int GetHashCode() => m_ColorKeys.Length ^ (m_AlphaKeys.Length << 8);
    }
}
