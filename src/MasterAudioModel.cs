using Tether;

/// <summary>
/// App-wide UI sounds.
/// </summary>
public static class MasterAudioModel {
	/// <summary>
	/// The UI tap sound, played through the app-wide AudioController when sound is on.
	/// </summary>
	public static void playButtonTap() {
		if (!AudioModel.audioEnabled || AudioController.instance == null) {
			return;
		}
		AudioController.instance.playButtonTap();
	}
}
