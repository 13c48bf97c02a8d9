using UnityEngine;

/// <summary>
/// Sounds of the in-game timer view; Play respects the sound setting.
/// </summary>
public class TimerAudioModel : MonoBehaviour {
	public void Play(AudioSource source) {
		if (source != null && Tether.AudioModel.audioEnabled) {
			source.Play();
		}
	}
}
