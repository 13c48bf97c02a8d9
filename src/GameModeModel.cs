using System.Collections.Generic;
using Tether;

/// <summary>
/// Level structure of the modes, worked out from GameModeSettings' rules and the saved progress.
/// A mode's challenge levels come in groups by difficulty (Easy, Medium, Hard, then Secret); the
/// global index runs through them in that order.
/// </summary>
public class GameModeModel {
	/// <summary>
	/// (int) values index the level-select header buttons (4 = Endless), and the next difficulty
	/// is (int)+1, so the order matters. None is last and indexes nothing.
	/// </summary>
	public enum LevelDifficulty {
		Easy,
		Medium,
		Hard,
		Secret,
		Endless,
		BeyondLast,
		None
	}

	static readonly LevelDifficulty[] challengeDifficulties = {
		LevelDifficulty.Easy,
		LevelDifficulty.Medium,
		LevelDifficulty.Hard,
		LevelDifficulty.Secret
	};

	static GameModeSettings settings;
	static GameModeModel _instance;

	public static GameModeSettings Settings {
		get {
			if (settings == null) {
				settings = new GameModeSettings();
			}
			return settings;
		}
	}

	public static GameModeModel Instance {
		get {
			if (_instance == null) {
				_instance = new GameModeModel();
			}
			return _instance;
		}
	}

	/// <summary>
	/// The difficulties that hold challenge levels, in play order.
	/// </summary>
	public static IEnumerable<LevelDifficulty> ChallengeDifficulties {
		get { return challengeDifficulties; }
	}

	/// <summary>
	/// True for an endless mode. Modes without rules (debug-only ones in a normal build) go by
	/// their name.
	/// </summary>
	public static bool isEndless(AppModel.Mode m) {
		GameModeSettings.ModeRules rules = Settings.getRules(m);
		if (rules != null) {
			return rules.endless;
		}
		return m.ToString().EndsWith("Endless");
	}

	/// <summary>
	/// Number of levels of one difficulty (0 for endless modes and unknown modes).
	/// </summary>
	public int getLevelsForGroup(AppModel.Mode mode, LevelDifficulty diff) {
		GameModeSettings.ModeRules rules = Settings.getRules(mode);
		if (rules == null || rules.endless) {
			return 0;
		}
		switch (diff) {
			case LevelDifficulty.Easy:
				return rules.easyLevels;
			case LevelDifficulty.Medium:
				return rules.mediumLevels;
			case LevelDifficulty.Hard:
				return rules.hardLevels;
			case LevelDifficulty.Secret:
				return rules.secretLevels;
			default:
				return 0;
		}
	}

	/// <summary>
	/// Levels left to play after this one: the rest of its group plus every later group (secret
	/// levels only once unlocked). 0 means the mode is finished.
	/// </summary>
	public int getLevelsAfter(AppModel.Mode mode, LevelDifficulty diff, int level) {
		int after = 0;
		bool later = false;
		foreach (LevelDifficulty d in challengeDifficulties) {
			if (d == diff) {
				after += System.Math.Max(0, getLevelsForGroup(mode, d) - (level + 1));
				later = true;
			} else if (later) {
				if (d == LevelDifficulty.Secret && !AreSecretsUnlocked(mode)) {
					continue;
				}
				after += getLevelsForGroup(mode, d);
			}
		}
		return after;
	}

	/// <summary>
	/// Endless modes show a running score; challenge levels do not.
	/// </summary>
	public bool ShowScore(AppModel.Mode mode) {
		return isEndless(mode);
	}

	/// <summary>
	/// Secret levels open once every Easy, Medium and Hard level of the mode is done (or when the
	/// mode's rules force them open).
	/// </summary>
	public bool AreSecretsUnlocked(AppModel.Mode mode) {
		GameModeSettings.ModeRules rules = Settings.getRules(mode);
		if (rules == null || rules.endless || rules.secretLevels <= 0) {
			return false;
		}
		if (rules.forceSecrets) {
			return true;
		}
		ProgressModel.ModeData data = ProgressModel.Instance.findMode(mode);
		if (data == null) {
			return false;
		}
		foreach (LevelDifficulty d in challengeDifficulties) {
			if (d == LevelDifficulty.Secret) {
				continue;
			}
			int count = getLevelsForGroup(mode, d);
			for (int i = 0; i < count; i++) {
				if (!data.getDone(d, i)) {
					return false;
				}
			}
		}
		return true;
	}

	/// <summary>
	/// True once the secret levels are open and their reveal has not been shown yet.
	/// </summary>
	public bool ShouldRevealSecret(AppModel.Mode mode) {
		return AreSecretsUnlocked(mode) && !SettingsModel.checkCheckpoint(mode, SecretRevealedSuffix);
	}

	public void MarkRevealedSecret(AppModel.Mode mode) {
		SettingsModel.markCheckpoint(mode, SecretRevealedSuffix);
	}

	const string SecretRevealedSuffix = "SecretRevealed";

	/// <summary>
	/// Number of difficulty groups with levels (the secret group only once unlocked).
	/// </summary>
	public int countGroups(AppModel.Mode mode) {
		int groups = 0;
		foreach (LevelDifficulty d in challengeDifficulties) {
			if (d == LevelDifficulty.Secret && !AreSecretsUnlocked(mode)) {
				continue;
			}
			if (getLevelsForGroup(mode, d) > 0) {
				groups++;
			}
		}
		return groups;
	}

	public int countLevels(AppModel.Mode mode, bool includeSecrets) {
		GameModeSettings.ModeRules rules = Settings.getRules(mode);
		if (rules == null || rules.endless) {
			return 0;
		}
		return rules.countLevels(includeSecrets);
	}

	/// <summary>
	/// The difficulty group of a global level index; BeyondLast past the last level.
	/// </summary>
	public LevelDifficulty getDifficultyForLevel(AppModel.Mode mode, int globalIndex) {
		if (globalIndex < 0) {
			return LevelDifficulty.Easy;
		}
		int index = globalIndex;
		foreach (LevelDifficulty d in challengeDifficulties) {
			int count = getLevelsForGroup(mode, d);
			if (index < count) {
				return d;
			}
			index -= count;
		}
		return LevelDifficulty.BeyondLast;
	}

	/// <summary>
	/// The global (0-based) index of a level within its group: the levels of the earlier groups
	/// plus the level.
	/// </summary>
	public int getDisplayLevel(AppModel.Mode mode, LevelDifficulty diff, int level) {
		int before = 0;
		foreach (LevelDifficulty d in challengeDifficulties) {
			if (d == diff) {
				return before + level;
			}
			before += getLevelsForGroup(mode, d);
		}
		return level;
	}
}
