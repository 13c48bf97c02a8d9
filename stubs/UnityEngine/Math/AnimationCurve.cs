// Stand-in for UnityEngine's AnimationCurve, Keyframe and WrapMode (cubic Hermite evaluation).
using System;

namespace UnityEngine
{
    /// <summary>
    /// Unity also defines Default, Once and Clamp; here any mode other than Loop or PingPong
    /// clamps.
    /// </summary>
    public enum WrapMode { Loop = 2, PingPong = 4, ClampForever = 8 }

    public struct Keyframe
    {
        public float time, value, inTangent, outTangent;
    }

    // Empty curve evaluates to 0; outside the key range the curve wraps per pre/postWrapMode (clamps by default).
    [Serializable]
    public class AnimationCurve : IEquatable<AnimationCurve>
    {
        Keyframe[] m_Keys = new Keyframe[0];

        public WrapMode preWrapMode { get; set; } = WrapMode.ClampForever;
        public WrapMode postWrapMode { get; set; } = WrapMode.ClampForever;

        public int length => m_Keys.Length;

        public float Evaluate(float time)
        {
            var k = m_Keys;
            if (k.Length == 0) return 0f;
            if (k.Length == 1) return k[0].value;
            float t0 = k[0].time, t1 = k[k.Length - 1].time, span = t1 - t0;
            if (time < t0) time = Wrap(time, t0, span, preWrapMode);
            else if (time > t1) time = Wrap(time, t0, span, postWrapMode);
            if (time <= t0) return k[0].value;
            if (time >= t1) return k[k.Length - 1].value;
            int i = 0;
            while (i < k.Length - 2 && time > k[i + 1].time) i++;
            return Hermite(k[i], k[i + 1], time);
        }

        static float Wrap(float time, float start, float span, WrapMode mode)
        {
            if (span <= 0f) return start;
            if (mode == WrapMode.Loop) return start + Mathf.Repeat(time - start, span);
            if (mode == WrapMode.PingPong) return start + Mathf.PingPong(time - start, span);
            return time;
        }

        static float Hermite(Keyframe a, Keyframe b, float time)
        {
            float dt = b.time - a.time;
            if (dt <= 0f) return b.value;
            if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent)) return a.value;
            float t = (time - a.time) / dt, t2 = t * t, t3 = t2 * t;
            float m0 = a.outTangent * dt, m1 = b.inTangent * dt;
            return (2f * t3 - 3f * t2 + 1f) * a.value + (t3 - 2f * t2 + t) * m0 + (-2f * t3 + 3f * t2) * b.value + (t3 - t2) * m1;
        }

        public bool Equals(AnimationCurve o)
        {
            if (o is null) return false;
            if (ReferenceEquals(this, o)) return true;
            if (m_Keys.Length != o.m_Keys.Length || preWrapMode != o.preWrapMode || postWrapMode != o.postWrapMode) return false;
            for (int i = 0; i < m_Keys.Length; i++) if (!m_Keys[i].Equals(o.m_Keys[i])) return false;
            return true;
        }
        public override bool Equals(object o) => o is AnimationCurve c && Equals(c);
        public override int GetHashCode() => m_Keys.Length;
    }
}
