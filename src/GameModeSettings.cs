/*
 * Holds the level rules for each game mode in two lookup tables, which init fills once and the
 * constructor triggers. getRules checks the debug table first, but only when SettingsModel reports
 * debug features allowed. It then falls back to the regular table, so a debug entry overrides a
 * regular one for the same mode. The two getters return fixed values held in fields.
 */
using System.Collections.Generic;
using UnityEngine;
using Tether;

public class GameModeSettings {
	/// <summary>
	/// Rules for every caller; a mode missing here and from debugModes makes getRules return null.
	/// </summary>
	Dictionary<AppModel.Mode, ModeRules> modes;
	/// <summary>
	/// Consulted only when debug features are allowed; its entries win over modes for the same key,
	/// as with Summer.
	/// </summary>
	Dictionary<AppModel.Mode, ModeRules> debugModes;
	/// <summary>
	/// Set by the first init, so later calls keep the tables already built.
	/// </summary>
	bool isLoaded;
	int newestBuildNumber = 15;
	AppModel.Mode newestMode = AppModel.Mode.Summer;

	public class ModeRules {
		public bool endless;
		public int easyLevels;
		public int mediumLevels;
		public int hardLevels;
		public int secretLevels;
		public bool forceSecrets;

		/// <summary>
		/// Finite mode; forceSecrets keeps its default false here, as it does in newEndlessMode.
		/// </summary>
		public static ModeRules newMode(int easy, int medium, int hard, int secret = 0) { return new ModeRules { endless = false, easyLevels = easy, mediumLevels = medium, hardLevels = hard, secretLevels = secret }; }
		/// <summary>
		/// All counts are zero, so countLevels returns 0 for endless modes.
		/// </summary>
		public static ModeRules newEndlessMode() { return new ModeRules { endless = true, easyLevels = 0, mediumLevels = 0, hardLevels = 0, secretLevels = 0 }; }

		/// <summary>
		/// Star: 20+20+20 gives 60, or 61 with includeSecret.
		/// </summary>
		public int countLevels(bool includeSecret = false) { return easyLevels + mediumLevels + hardLevels + (includeSecret ? secretLevels : 0); }
	}

	public GameModeSettings() { init(); }

	public ModeRules getRules(AppModel.Mode whichMode) {
		// With debug allowed, Summer yields 24, 16, 24 (64 levels); otherwise it yields the
		// regular 24, 16, 0 (40).
		if(SettingsModel.Instance.debugFeaturesAllowed() && debugModes.ContainsKey(whichMode))
			return debugModes[whichMode];
		return modes.ContainsKey(whichMode) ? modes[whichMode] : null;
	}

    public void init() {
		if(isLoaded)
			return;
		isLoaded = true;

		modes = new Dictionary<AppModel.Mode, ModeRules>();
		debugModes = new Dictionary<AppModel.Mode, ModeRules>();
		
		modes[AppModel.Mode.ClassicChallenge] = ModeRules.newMode(32, 40, 28);
		modes[AppModel.Mode.Phoenix] = ModeRules.newMode(24, 24, 32);
		modes[AppModel.Mode.Launch] = ModeRules.newMode(24, 32, 24);
		modes[AppModel.Mode.Brick] = ModeRules.newMode(24, 36, 40);
		modes[AppModel.Mode.Rebound] = ModeRules.newMode(24, 36, 40);
		modes[AppModel.Mode.Star] = ModeRules.newMode(20, 20, 20, 1);
		modes[AppModel.Mode.Gravity] = ModeRules.newMode(24, 36, 40);
		modes[AppModel.Mode.Summer] = ModeRules.newMode(24, 16, 0);
		
		modes[AppModel.Mode.ClassicEndless] = ModeRules.newEndlessMode();
		modes[AppModel.Mode.PhoenixEndless] = ModeRules.newEndlessMode();
		modes[AppModel.Mode.LaunchEndless] = ModeRules.newEndlessMode();
		modes[AppModel.Mode.StarEndless] = ModeRules.newEndlessMode();
		modes[AppModel.Mode.GravityEndless] = ModeRules.newEndlessMode();
		
		debugModes[AppModel.Mode.BrickEndless] = ModeRules.newEndlessMode();
		debugModes[AppModel.Mode.ReboundEndless] = ModeRules.newEndlessMode();
		debugModes[AppModel.Mode.RetroEndless] = ModeRules.newEndlessMode();
		debugModes[AppModel.Mode.SpringEndless] = ModeRules.newEndlessMode();
		debugModes[AppModel.Mode.LiteBriteEndless] = ModeRules.newEndlessMode();
		debugModes[AppModel.Mode.SummerEndless] = ModeRules.newEndlessMode();
		debugModes[AppModel.Mode.PaperEndless] = ModeRules.newEndlessMode();
		debugModes[AppModel.Mode.WorldCupEndless] = ModeRules.newEndlessMode();
		debugModes[AppModel.Mode.LavaEndless] = ModeRules.newEndlessMode();

		debugModes[AppModel.Mode.Retro] = ModeRules.newMode(1, 0, 0);
		debugModes[AppModel.Mode.Spring] = ModeRules.newMode(1, 0, 0);
		debugModes[AppModel.Mode.LiteBrite] = ModeRules.newMode(1, 0, 0);
		debugModes[AppModel.Mode.Summer] = ModeRules.newMode(24, 16, 24);
		debugModes[AppModel.Mode.Paper] = ModeRules.newMode(19, 0, 7);
		debugModes[AppModel.Mode.WorldCup] = ModeRules.newMode(14, 0, 0);
        debugModes[AppModel.Mode.Lava] = ModeRules.newMode(5, 0, 0);
    }

    public int GetNewBuildNumber()
    {
        return this.newestBuildNumber;
    }

    public AppModel.Mode GetNewMode()
    {
        return this.newestMode;
    }


}
