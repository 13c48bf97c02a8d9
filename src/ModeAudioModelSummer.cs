using UnityEngine;

/// <summary>
/// Sounds of the ocean mode. Play respects the sound setting.
/// </summary>
public class ModeAudioModelSummer : MonoBehaviour {
	public AudioSource tapBall;

	public void Play(AudioSource source) {
		if (source != null && Tether.AudioModel.audioEnabled) {
			source.Play();
		}
	}
}
