using System;
using UnityEngine;

/// <summary>
/// Frame-rate control and screen change events. The frame rate stays at normalFPS except while
/// input or an animation asks for highFPS. update() (run each frame by the app-wide
/// TransitionView) raises onResolutionChanged and onOrientationChanged when the screen changes.
/// </summary>
public static class DeviceMonitor {
	public const int normalFPS = 30;
	public const int highFPSRate = 60;
	public const float highFPSHoldTime = 2f;	// seconds of high frame rate after the last request

	public static event Action<Vector2> onResolutionChanged;
	public static event Action<DeviceOrientation> onOrientationChanged;

	static float highFPSUntil = -1f;
	static int lastWidth = -1;
	static int lastHeight = -1;
	static DeviceOrientation lastOrientation = DeviceOrientation.Unknown;

	/// <summary>
	/// Raises the frame rate for the next few seconds.
	/// </summary>
	public static void highFPS() {
		highFPSUntil = Time.realtimeSinceStartup + highFPSHoldTime;
		Application.targetFrameRate = highFPSRate;
	}

	public static void restoreTargetFPS() {
		highFPSUntil = -1f;
		Application.targetFrameRate = normalFPS;
	}

	public static void update() {
		if (highFPSUntil >= 0f && Time.realtimeSinceStartup >= highFPSUntil) {
			restoreTargetFPS();
		}

		int width = Screen.width;
		int height = Screen.height;
		if (width == lastWidth && height == lastHeight) {
			return;
		}
		bool first = (lastWidth < 0);
		lastWidth = width;
		lastHeight = height;

		DeviceOrientation orientation = (width > height) ? DeviceOrientation.LandscapeLeft : DeviceOrientation.Portrait;
		bool turned = (orientation != lastOrientation);
		lastOrientation = orientation;

		// The first look only records the starting screen.
		if (first) {
			return;
		}
		if (onResolutionChanged != null) {
			onResolutionChanged(new Vector2(width, height));
		}
		if (turned && onOrientationChanged != null) {
			onOrientationChanged(orientation);
		}
	}
}
