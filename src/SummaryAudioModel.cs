using UnityEngine;

/// <summary>
/// Sounds of the round summary view; Play respects the sound setting.
/// </summary>
public class SummaryAudioModel : MonoBehaviour {
	public void Play(AudioSource source) {
		if (source != null && Tether.AudioModel.audioEnabled) {
			source.Play();
		}
	}
}
