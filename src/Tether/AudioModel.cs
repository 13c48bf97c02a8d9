using UnityEngine;

namespace Tether
{
    // The player's sound and music switches, kept in PlayerPrefs ("Settings-sound",
    // "Settings-music"; 1 = on, the default). Sound effects check audioEnabled before playing;
    // the music player (AudioController) follows musicEnabled.
    public static class AudioModel
    {
        public enum Impact
        {
            Medium
        }

        private const string SoundKey = "Settings-sound";
        private const string MusicKey = "Settings-music";

        public static bool audioEnabled
        {
            get { return PlayerPrefs.GetInt(SoundKey, 1) != 0; }
            set
            {
                PlayerPrefs.SetInt(SoundKey, value ? 1 : 0);
            }
        }

        public static bool musicEnabled
        {
            get { return PlayerPrefs.GetInt(MusicKey, 1) != 0; }
            set
            {
                PlayerPrefs.SetInt(MusicKey, value ? 1 : 0);
                applyMusic();
            }
        }

        // Reads the stored switches and applies the music one.
        public static void loadSettings()
        {
            applyMusic();
        }

        public static void saveSettings()
        {
            PlayerPrefs.Save();
        }

        static void applyMusic()
        {
            if (AudioController.instance != null)
            {
                AudioController.instance.updateMusicEnabled();
            }
        }

        // Haptic feedback for hits and level ends: the device vibrates.
        public static void TriggerImpact(Impact kind)
        {
            Handheld.Vibrate();
        }
    }
}
