using UnityEngine;

/// <summary>
/// Sounds of the star mode. Play respects the sound setting.
/// </summary>
public class ModeAudioModelStar : MonoBehaviour {
	public AudioSource tapBall;

	public void Play(AudioSource source) {
		if (source != null && Tether.AudioModel.audioEnabled) {
			source.Play();
		}
	}
}
