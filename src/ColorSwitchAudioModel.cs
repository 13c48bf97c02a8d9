using UnityEngine;

/// <summary>
/// The game scene's sounds. Play and PlayMusic respect the sound and music settings.
/// </summary>
public class ColorSwitchAudioModel : MonoBehaviour {
	public AudioSource buttonTap;
	public AudioSource collectStar;
	public AudioSource collectSwitch;
	public AudioSource continueEffectStart;
	public AudioSource continueReady;
	public AudioSource gameDoneComplete;
	public AudioSource hitObstacle;

	public void Play(AudioSource source) {
		if (source != null && Tether.AudioModel.audioEnabled) {
			source.Play();
		}
	}

	public void PlayMusic(AudioSource source, bool loop) {
		if (source != null && Tether.AudioModel.musicEnabled) {
			source.loop = loop;
			source.Play();
		}
	}
}
