using UnityEngine;

/// <summary>
/// Sounds of the spring mode. Play respects the sound setting.
/// </summary>
public class ModeAudioModelSpring : MonoBehaviour {
	public AudioSource tapBall;

	public void Play(AudioSource source) {
		if (source != null && Tether.AudioModel.audioEnabled) {
			source.Play();
		}
	}
}
