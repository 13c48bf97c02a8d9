using UnityEngine;
using Tether;

/// <summary>
/// The app-wide audio player, kept across scenes: the background music and the UI tap sound.
/// Music plays only while AudioModel.musicEnabled is on.
/// </summary>
public class AudioController : MonoBehaviour {
	public static AudioController instance = null;

	public AudioSource music;			// the music player
	public AudioClip normalTrack;		// the track outside special modes
	public AudioSource buttonTap;		// the UI tap sound

	void Awake() {
		if (instance != null && instance != this) {
			Destroy(gameObject);
			return;
		}
		instance = this;
		DontDestroyOnLoad(gameObject);
	}

	void Start() {
		if (instance == this) {
			normalMusic();
		}
	}

	void OnDestroy() {
		if (instance == this) {
			instance = null;
		}
	}

	/// <summary>
	/// Switches back to the normal music track.
	/// </summary>
	public void normalMusic() {
		if (music == null) {
			return;
		}
		if (normalTrack != null && music.clip != normalTrack) {
			music.Stop();
			music.clip = normalTrack;
		}
		music.loop = true;
		updateMusicEnabled();
	}

	/// <summary>
	/// Starts or stops the music to match the player's music switch.
	/// </summary>
	public void updateMusicEnabled() {
		if (music == null) {
			return;
		}
		if (AudioModel.musicEnabled) {
			if (!music.isPlaying && music.clip != null) {
				music.Play();
			}
		} else if (music.isPlaying) {
			music.Stop();
		}
	}

	public void playButtonTap() {
		if (buttonTap != null) {
			buttonTap.Play();
		}
	}
}
