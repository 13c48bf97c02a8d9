using UnityEngine;
using System.Collections;

/// <summary>
/// Sounds of the goal mode. Play respects the sound setting and can wait before playing.
/// </summary>
public class ModeAudioModelWorldCup : MonoBehaviour {
	public AudioSource ballHitSpeedupTrigger;
	public AudioSource ballTeleported;

	/// <summary>
	/// Plays the source after delay seconds (scaled time); 0 or less plays it at once.
	/// </summary>
	public void Play(AudioSource source, float delay) {
		if (source == null || !Tether.AudioModel.audioEnabled) {
			return;
		}
		if (delay <= 0f || !gameObject.activeInHierarchy) {
			source.Play();
		} else {
			StartCoroutine(playDelayed(source, delay));
		}
	}

	private IEnumerator playDelayed(AudioSource source, float delay) {
		yield return new WaitForSeconds(delay);
		source.Play();
	}
}
