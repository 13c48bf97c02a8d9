using UnityEngine;
using UnityEngine.UI;
using Tether;

/// <summary>
/// The sound and music switches. Buttons call show or hide (open/close the panel) and
/// toggleSound / toggleMusic; each switch is saved at once. The panel is open while its object is
/// active.
/// </summary>
public class AudioPanel : MonoBehaviour {
	public Text soundLabel;			// "SOUND ON" / "SOUND OFF"
	public Text musicLabel;			// "MUSIC ON" / "MUSIC OFF"
	public GameObject soundOnIcon;
	public GameObject soundOffIcon;
	public GameObject musicOnIcon;
	public GameObject musicOffIcon;

	IAudioPanelDelegate del;
	bool alwaysShown;

	/// <summary>
	/// Loads the settings and shows them. With alwaysShown (an in-game panel) the panel stays as it
	/// is and the back button leaves it alone; otherwise it starts closed.
	/// </summary>
	public void init(IAudioPanelDelegate newDel, bool alwaysShown = false) {
		del = newDel;
		this.alwaysShown = alwaysShown;

		AudioModel.loadSettings();
		refresh();

		if (!alwaysShown) {
			gameObject.SetActive(false);
		}
	}

	void Update() {
		if (!alwaysShown && Input.GetKeyDown(KeyCode.Escape)) {
			hide();
		}
	}

	public void show() {
		if (gameObject.activeSelf) {
			return;
		}
		gameObject.SetActive(true);
		refresh();
		if (del != null) {
			del.audioPanelShown();
		}
	}

	public void hide() {
		if (!gameObject.activeSelf) {
			return;
		}
		gameObject.SetActive(false);
		if (del != null) {
			del.audioPanelHidden();
		}
	}

	public void toggleSound() {
		AudioModel.audioEnabled = !AudioModel.audioEnabled;
		AudioModel.saveSettings();
		refresh();
		MasterAudioModel.playButtonTap();
	}

	public void toggleMusic() {
		AudioModel.musicEnabled = !AudioModel.musicEnabled;
		AudioModel.saveSettings();
		refresh();
		MasterAudioModel.playButtonTap();
	}

	void refresh() {
		bool sound = AudioModel.audioEnabled;
		bool music = AudioModel.musicEnabled;

		if (soundLabel != null) {
			soundLabel.text = sound ? "SOUND ON" : "SOUND OFF";
		}
		if (musicLabel != null) {
			musicLabel.text = music ? "MUSIC ON" : "MUSIC OFF";
		}
		setShown(soundOnIcon, sound);
		setShown(soundOffIcon, !sound);
		setShown(musicOnIcon, music);
		setShown(musicOffIcon, !music);
	}

	static void setShown(GameObject go, bool on) {
		if (go != null && go.activeSelf != on) {
			go.SetActive(on);
		}
	}
}
