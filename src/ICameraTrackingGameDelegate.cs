/// <summary>
/// Hears a ball entering and leaving a camera tracking zone (TriggerCameraTracking).
/// </summary>
public interface ICameraTrackingGameDelegate {
	void ballEnteredCameraTracking(ColorBall ball, TriggerCameraTracking trigger);
	void ballExitedCameraTracking(ColorBall ball, TriggerCameraTracking trigger);
}
