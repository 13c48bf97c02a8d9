/// <summary>
/// Told when the audio panel opens and closes.
/// </summary>
public interface IAudioPanelDelegate {
	void audioPanelShown();
	void audioPanelHidden();
}
