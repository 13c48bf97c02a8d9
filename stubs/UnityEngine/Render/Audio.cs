// Stand-in for UnityEngine's AudioSource, AudioClip and AudioListener: they keep their values and play state; no sound.
using System;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        internal int m_Samples, m_Channels = 1, m_Frequency = 44100;

        public AudioClip() { }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, m_Samples = lengthSamples, m_Channels = channels, m_Frequency = frequency };

        public float length => m_Frequency > 0 ? (float)m_Samples / m_Frequency : 0f;
        public int samples => m_Samples;
        public int channels => m_Channels;
        public int frequency => m_Frequency;
    }

    public sealed class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
    }

    // isPlaying is set by Play and cleared by Stop/Pause or deactivation; a non-looping clip with a length ends after it (unscaled time).
    public sealed class AudioSource : Behaviour
    {
        internal bool m_Playing;
        internal float m_StartTime;
        internal int m_PlayCount; // Play and PlayOneShot calls, for checks

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public int priority { get; set; } = 128;
        public bool ignoreListenerPause { get; set; }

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

        public float time
        {
            get => m_Playing ? Time.unscaledTime - m_StartTime : 0f;
            set => m_StartTime = Time.unscaledTime - value;
        }

        public void Play() { m_Playing = true; m_StartTime = Time.unscaledTime; m_PlayCount++; }
        public void Play(ulong delay) => Play();
        public void PlayDelayed(float delay) => Play();
        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);
        public void PlayOneShot(AudioClip clip, float volumeScale) { m_PlayCount++; }
        public void Stop() { m_Playing = false; }
        public void Pause() { m_Playing = false; }
        public void UnPause() { if (!m_Playing) { m_Playing = true; } }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { }
        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume) { }

        internal override void OnEngineEnable() { if (playOnAwake && clip != null) Play(); }
        internal override void OnEngineDisable() { m_Playing = false; }
    }
}
