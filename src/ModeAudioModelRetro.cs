using UnityEngine;

/// <summary>
/// Sounds of the retro mode. Play respects the sound setting.
/// </summary>
public class ModeAudioModelRetro : MonoBehaviour {
	public AudioSource tapBall;

	public void Play(AudioSource source) {
		if (source != null && Tether.AudioModel.audioEnabled) {
			source.Play();
		}
	}
}
