// Stand-in for UnityEngine's AudioSource and AudioClip: they keep their values and play state; no sound.
using System;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        internal int m_Samples, m_Frequency = 44100;

        public AudioClip() { }

        public float length => m_Frequency > 0 ? (float)m_Samples / m_Frequency : 0f;
    }

    // isPlaying is set by Play and cleared by Stop or deactivation; a non-looping clip with a length ends after it (unscaled time).
    public sealed class AudioSource : Behaviour
    {
        internal bool m_Playing;
        internal float m_StartTime;

        public AudioClip clip { get; set; }
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;

        public bool isPlaying
        {
            get
            {
                if (!m_Playing) return false;
                if (!loop && clip != null && clip.length > 0f && Time.unscaledTime - m_StartTime >= clip.length / Math.Max(0.01f, Math.Abs(pitch)))
                    m_Playing = false;
                return m_Playing;
            }
        }

        public void Play() { m_Playing = true; m_StartTime = Time.unscaledTime; }
        public void Stop() { m_Playing = false; }

        internal override void OnEngineEnable() { if (playOnAwake && clip != null) Play(); }
        internal override void OnEngineDisable() { m_Playing = false; }
    }
}
