using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The four play colours (Blue, Gold, Pink, Purple) and how presets map onto them. A ball passes
/// pieces of its own colour only.
/// </summary>
public class ColorModel {
	/// <summary>
	/// None (0) means no colour; Default is the same value, the "no forced colour" of a LevelItem.
	/// Random and Random3 stand for a pick among four or three colours.
	/// </summary>
	public enum Preset {
		None = 0,
		Default = None,
		Custom,
		Random,
		Random3,
		Blue,
		Gold,
		Pink,
		Purple,
		Black,
		Kill
	}

	private static readonly Preset[] playColors = { Preset.Blue, Preset.Gold, Preset.Pink, Preset.Purple };

	private static ColorModel _instance;
	public static ColorModel instance {
		get {
			if (_instance == null) {
				_instance = new ColorModel();
			}
			return _instance;
		}
	}

	/// <summary>
	/// Palette in the order Blue, Gold, Pink, Purple.
	/// </summary>
	private Color[] palette = {
		new Color(0.21f, 0.89f, 0.95f),
		new Color(0.96f, 0.87f, 0.05f),
		new Color(1.00f, 0.00f, 0.50f),
		new Color(0.55f, 0.07f, 0.98f)
	};

	/// <summary>
	/// The colour that random3 leaves out; randomize picks it anew.
	/// </summary>
	private Preset excludedFrom3 = Preset.Purple;

	public static Color getColor(Preset p) {
		switch (p) {
		case Preset.Blue:
		case Preset.Gold:
		case Preset.Pink:
		case Preset.Purple:
			return instance.palette[p - Preset.Blue];
		case Preset.Black:
		case Preset.Kill:
			return Color.black;
		default:
			return Color.white;
		}
	}

	public static Preset random() {
		return playColors[RandomModel.Range(0, playColors.Length)];
	}

	/// <summary>
	/// One of the three colours left after the one randomize excluded.
	/// </summary>
	public static Preset random3() {
		Preset p = playColors[RandomModel.Range(0, playColors.Length - 1)];
		return p == instance.excludedFrom3 ? Preset.Purple : p;
	}

	/// <summary>
	/// Picks again which colour the three-colour presets leave out; called at the start of a level.
	/// </summary>
	public void randomize() {
		excludedFrom3 = random();
	}

	/// <summary>
	/// Installs a mode's palette; it needs four colours, in the order Blue, Gold, Pink, Purple.
	/// </summary>
	public void setColors(Color[] newPalette) {
		if (newPalette == null || newPalette.Length < palette.Length) {
			return;
		}
		for (int i = 0; i < palette.Length; i++) {
			palette[i] = newPalette[i];
		}
	}

	/// <summary>
	/// The colour a switcher gives the ball: one of the switcher's colours (Random and Random3
	/// expand to their sets, none means all four) other than the current one. Where possible it
	/// avoids a colour that would leave the next switcher nothing new to give. Returns current when
	/// there is no other choice.
	/// </summary>
	public Preset getRandomType(Preset[] colors, Preset[] nextColors, Preset current) {
		List<Preset> choices = expand(colors);
		choices.Remove(current);
		if (choices.Count == 0) {
			return current;
		}

		if (nextColors != null) {
			List<Preset> next = expand(nextColors);
			List<Preset> better = choices.FindAll(c => next.Exists(n => n != c));
			if (better.Count > 0) {
				choices = better;
			}
		}
		return choices[RandomModel.Range(0, choices.Count)];
	}

	private List<Preset> expand(Preset[] colors) {
		List<Preset> result = new List<Preset>();
		if (colors != null) {
			foreach (Preset p in colors) {
				if (p == Preset.Random || p == Preset.Random3) {
					foreach (Preset c in playColors) {
						if (p == Preset.Random || c != excludedFrom3) {
							addOnce(result, c);
						}
					}
				} else if (p >= Preset.Blue && p <= Preset.Purple) {
					addOnce(result, p);
				}
			}
		}
		if (result.Count == 0) {
			result.AddRange(playColors);
		}
		return result;
	}

	private static void addOnce(List<Preset> list, Preset p) {
		if (!list.Contains(p)) {
			list.Add(p);
		}
	}
}
