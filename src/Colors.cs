/*
 * Returns the palette as new Color values with fixed RGB. Only white and green take an alpha,
 * opaque by default, and alpha() re-tints any colour: alpha(red(), 0.5f) gives (0.96, 0.22, 0.24,
 * 0.5).
 */
using UnityEngine;

/// <summary>
/// Named colours of the game's palette.
/// </summary>
public static class Colors {
	/// <summary>
	/// c with its alpha replaced by a.
	/// </summary>
	public static Color alpha(Color c, float a) {
		return new Color(c.r, c.g, c.b, a);
	}

	public static Color white(float a = 1f) {
		return new Color(1f, 1f, 1f, a);
	}

	public static Color green(float a = 1f) {
		return new Color(0.30f, 0.85f, 0.39f, a);
	}

	/// <summary>
	/// Always opaque; a translucent black comes from alpha(black(), a).
	/// </summary>
	public static Color black() {
		return new Color(0f, 0f, 0f, 1f);
	}

	public static Color orange() {
		return new Color(1f, 0.58f, 0.12f, 1f);
	}

	public static Color red() {
		return new Color(0.96f, 0.22f, 0.24f, 1f);
	}

	public static Color yellow() {
		return new Color(1f, 0.88f, 0.10f, 1f);
	}

	public static Color switchBlue() {
		return new Color(0.21f, 0.89f, 0.95f, 1f);
	}

	public static Color switchPurple() {
		return new Color(0.55f, 0.07f, 0.98f, 1f);
	}

	public static Color switchGray() {
		return new Color(0.55f, 0.55f, 0.58f, 1f);
	}
}
