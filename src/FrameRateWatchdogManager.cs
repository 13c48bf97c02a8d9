using UnityEngine;

/// <summary>
/// Watches for slow frames so effects can scale themselves down.
/// </summary>
public class FrameRateWatchdogManager {
	static FrameRateWatchdogManager _instance = null;

	public static FrameRateWatchdogManager Instance {
		get {
			if (_instance == null) {
				_instance = new FrameRateWatchdogManager();
			}
			return _instance;
		}
	}

	public float lowPerfFrameTime = 1f / 20f;	// a frame slower than this counts as low performance

	/// <summary>
	/// True while the device is running slow frames (the last frame took longer than
	/// lowPerfFrameTime).
	/// </summary>
	public bool isLowPerfRecordPending() {
		return Time.unscaledDeltaTime > lowPerfFrameTime;
	}
}
