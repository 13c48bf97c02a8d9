using UnityEngine;
using Tether;

/// <summary>
/// The level layout files of a mode's challenge levels, one array per difficulty, on the mode's
/// controller object.
/// </summary>
public class ModeLevelCatalog : MonoBehaviour {
	public TextAsset[] easyLevels;
	public TextAsset[] mediumLevels;
	public TextAsset[] hardLevels;
	public TextAsset[] secretLevels;

	/// <summary>
	/// The layout of a level (0-based within its difficulty); null when the difficulty has none.
	/// A level past the end of its array wraps around, with a warning.
	/// </summary>
	public TextAsset getLayout(AppModel.Mode mode, GameModeModel.LevelDifficulty difficulty, int level) {
		TextAsset[] levels;
		switch (difficulty) {
		case GameModeModel.LevelDifficulty.Easy:
			levels = easyLevels;
			break;
		case GameModeModel.LevelDifficulty.Medium:
			levels = mediumLevels;
			break;
		case GameModeModel.LevelDifficulty.Hard:
			levels = hardLevels;
			break;
		case GameModeModel.LevelDifficulty.Secret:
			levels = secretLevels;
			break;
		default:
			levels = null;
			break;
		}

		if (levels == null || levels.Length == 0) {
			Debug.LogWarningFormat("No level layouts for {0} {1}", mode, difficulty);
			return null;
		}
		if (level < 0 || level >= levels.Length) {
			Debug.LogWarningFormat("No layout for {0} {1} level {2}, using level {3}", mode, difficulty, level, Mathf.Abs(level) % levels.Length);
		}
		return levels[Mathf.Abs(level) % levels.Length];
	}
}
