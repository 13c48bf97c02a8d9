/*
 * Tests the mode select scene and the endless mode select scene by running them through Play. Play
 * is a scripted session: Do runs lines of commands such as press, key, wait and tap, and show
 * returns a text dump of the scene, its texts in order, its buttons and its open dialogs. Each
 * test sets up progress with Saved or ProgressModel, then Restarts so the scene starts from what
 * was stored. It then walks from home with ToModes or ToEndless and checks substrings of the dump.
 * The assertions match neighbouring lines exactly, so a change to text order or button order in a
 * scene breaks them.
 */
using System.Linq;
using Tether;
using UnityEngine;
using Xunit;
using static Play;
using Diff = GameModeModel.LevelDifficulty;
using Mode = Tether.AppModel.Mode;

/// <summary>The mode select scene (modes, level lists, unlocks, reset) and the endless mode select scene.</summary>
public class MenuTests
{
	/// <summary>
	/// In production the list shows only the offered modes. The grand total counts done levels over
	/// all of them: one saved level gives 1 / 660. A level mode shows its done count and
	/// percentage, so 1 of 100 levels gives 1%. An endless mode puts its best score where the
	/// percentage would go.
	/// </summary>
	[Fact]
	public void ModeListShowsOfferedModesWithCountsAndHighlightsTheNewModeUntilSeen()
	{
		using (Play play = new Play()) {
			// Saved marks level indexes done. Index 0 is the tile labelled 1, so this makes the
			// count 1 / 100.
			Saved(Mode.ClassicChallenge, Diff.Easy, 0);
			ProgressModel.Instance.setTopScore(Mode.StarEndless, 12);
			ProgressModel.Instance.save(true);
			// The restart makes the scene read the progress that was just saved, not what the
			// running session already holds.
			play.Restart();
			string list = play.Do(ToModes + "show");
			Assert.Contains("scene: switchModeSelectScene", list);
			Assert.Contains("text TotalCounter: 1 / 660\n", list);
			Assert.Contains("text ModeName: CHALLENGE\ntext LevelCount: 1 / 100\ntext LevelPct: 1%\n", list);
			// No LevelCount line sits between the name and LevelPct, so an endless row shows only
			// its score.
			Assert.Contains("text ModeName: STAR\ntext LevelPct: 12\n", list);
			Assert.Contains("buttons: Back, ClassicEndless, ClassicChallenge, Phoenix, PhoenixEndless, Launch, LaunchEndless, Brick, Rebound, Gravity, GravityEndless, Star, StarEndless, Summer\n", list);
			// The newest mode's stats are covered by the badge until a mode list has been opened.
			Assert.Contains("text ModeName: OCEAN\nbuttons: ", list);
			Assert.NotNull(GameObject.Find("NewModeBadge"));

			// The Summer button is the mode shown as OCEAN. Opening its list is what counts as
			// having seen the new mode.
			Assert.Contains("text ModeTitle: OCEAN", play.Do("press Summer\nwait 1\nshow"));
			string seen = play.Do("key escape\nwait 1\nshow");
			// Once seen, the badge is gone and the production count of 40 levels shows under the
			// name.
			Assert.Contains("text ModeName: OCEAN\ntext LevelCount: 0 / 40\ntext LevelPct: 0%\n", seen);
			Assert.Null(GameObject.Find("NewModeBadge"));
			play.NoExceptions();
		}
		// Sandbox: home's NewMode opens the newest mode's levels at once, with its debug rules; debug-only modes join the list.
		using (Play play = new Play(AppModel.Environment.Sandbox)) {
			// The home screen's tutorial must be closed before NewMode can be pressed.
			string jumped = play.Do("wait 1.5\npress CloseTutorial\npress NewMode\nwait 1\nshow");
			// With sandbox rules the same mode has 64 levels, not the 40 it has in production.
			Assert.Contains("text ModeTitle: OCEAN\ntext LevelsDone: 0\ntext LevelsMax: 64\n", jumped);
			string debug = play.Do("press LevelsBack\nwait 1\nshow");
			// The sandbox list adds the debug-only modes and ends with the ResetProgress button.
			Assert.Contains("Summer, SummerEndless, Paper, PaperEndless, WorldCup, WorldCupEndless, Lava, LavaEndless, ResetProgress\n", debug);
			Assert.Contains("text ModeName: OCEAN\ntext LevelCount: 0 / 64\n", debug);
			Assert.Null(GameObject.Find("NewModeBadge"));
			play.NoExceptions();
		}
	}

	/// <summary>
	/// Tapping an endless row starts a round at once, at Easy and level 0. A level mode instead
	/// opens its list, grouped by difficulty.
	/// </summary>
	[Fact]
	public void EndlessRowPlaysAtOnceAndALevelModeListsItsLevelsByStatus()
	{
		using (Play play = new Play()) {
			Saved(Mode.ClassicChallenge, Diff.Easy, 0);
			play.Restart();
			// Level 1 is done. Level 2 follows an open level, so it can be unlocked. Level 3 stays
			// locked.
			string levels = play.Do(ToModes + "press ClassicChallenge\nwait 1\nshow");
			// Done, open, unlockable (after an open one), locked.
			Assert.Contains("text ModeTitle: CHALLENGE\ntext LevelsDone: 1\ntext LevelsMax: 100\ntext GroupTitle: EASY\n"
				+ "text LevelLabel: 1\ntext Done: DONE\ntext LevelLabel: 2\ntext Unlockable: VIDEO UNLOCK\ntext Lock: LOCKED\n", levels);
			// Medium starts at label 33, so Easy holds 32 levels. Each group's first level can be
			// unlocked by video without the one before it.
			Assert.Contains("text GroupTitle: MEDIUM\ntext LevelLabel: 33\ntext Unlockable: VIDEO UNLOCK\n", levels);
			// The group headers come first in the button order, then LevelsBack, then the level
			// tiles.
			Assert.Contains("buttons: EasyHeader, MediumHeader, HardHeader, EndlessHeader, LevelsBack, Level1, Level2,", levels);

			string back = play.Do("press LevelsBack\nwait 1\nshow");
			Assert.Contains("text TotalCounter: ", back);
			Assert.DoesNotContain("ModeTitle", back);

			// The endless row on the mode list starts the game scene directly, without a level
			// list.
			Assert.Contains("scene: Scenes/switchGameScene", play.Do("press ClassicEndless\nwait 1\nshow"));
			Assert.Equal(Mode.ClassicEndless, AppModel.ActiveMode);
			Assert.Equal(Diff.Easy, AppModel.ActiveDifficulty);
			Assert.Equal(0, AppModel.ActiveLevel);
			play.NoExceptions();
		}
	}

	/// <summary>
	/// Star has 20 levels per difficulty, 60 in all. With 59 done there is no secret group.
	/// Finishing the last one adds level 61 under SECRET.
	/// </summary>
	[Fact]
	public void SecretGroupJoinsOnceEveryOtherLevelIsDoneAndIsRevealedOnce()
	{
		using (Play play = new Play()) {
			Saved(Mode.Star, Diff.Easy, Enumerable.Range(0, 20).ToArray());
			Saved(Mode.Star, Diff.Medium, Enumerable.Range(0, 20).ToArray());
			Saved(Mode.Star, Diff.Hard, Enumerable.Range(0, 19).ToArray());
			play.Restart();
			string before = play.Do(ToModes + "press Star\nwait 1\nshow");
			Assert.Contains("text LevelsDone: 59\ntext LevelsMax: 60\n", before);
			Assert.DoesNotContain("GroupTitle: SECRET", before);
			// Every fourth level of the star modes is a star level.
			Assert.Contains("text LevelLabel: 3\ntext Done: DONE\ntext Done: DONE\ntext StarLevel: STAR\ntext LevelLabel: 5", before);

			// Saving Hard index 19 completes all 60 levels. That arms the reveal, which the next
			// opening of the list uses up.
			Saved(Mode.Star, Diff.Hard, 19);
			Assert.True(GameModeModel.Instance.ShouldRevealSecret(Mode.Star));
			// The list is left and opened again so that it is rebuilt with the new progress. The
			// longer wait lets the reveal finish.
			string after = play.Do("press LevelsBack\nwait 1\npress Star\nwait 2\nshow");
			Assert.Contains("text LevelsDone: 60\ntext LevelsMax: 61\n", after);
			Assert.Contains("text GroupTitle: SECRET\ntext LevelLabel: 61\n", after);
			// The reveal runs once: after the list has shown it, the flag is cleared.
			Assert.False(GameModeModel.Instance.ShouldRevealSecret(Mode.Star));
			LevelSelectLevelView secret = GameObject.Find("Level61").GetComponent<LevelSelectLevelView>();
			// Full opacity means the secret tile ended its reveal fully visible.
			Assert.Equal(1f, Tools.getAlpha(secret.gameObject));
			play.NoExceptions();
		}
	}

	/// <summary>
	/// Unlocking one level by video opens it and makes the next one unlockable. Owning UnlockLevels
	/// opens every level in every group.
	/// </summary>
	[Fact]
	public void LockedLevelUnlocksByVideoThenPlaysAndOwningUnlockLevelsOpensAll()
	{
		using (Play play = new Play()) {
			// A locked level that is not next to an open one only bounces.
			Assert.DoesNotContain("WatchVideo", play.Do(ToModes + "press ClassicChallenge\nwait 1\npress Level3\nshow"));
			// Level 2 is unlockable, so pressing it opens the offer. Its two buttons join the end
			// of the button list.
			Assert.Contains("Level100, ClassicEndless, WatchVideo, CancelUnlock\n", play.Do("press Level2\nshow"));
			// The offer is cancelled and reopened to check that cancelling leaves it usable. The
			// wait gives the video time to finish and open the level.
			play.Do("press CancelUnlock\npress Level2\npress WatchVideo\nwait 2");
			// Index 1 is the tile labelled 2.
			Assert.True(ProgressModel.Instance.getLevelOpen(Mode.ClassicChallenge, Diff.Easy, 1));
			// Level 2 is now plainly open, so level 3 moves from locked to unlockable.
			Assert.Contains("text LevelLabel: 1\ntext LevelLabel: 2\ntext Unlockable: VIDEO UNLOCK\ntext Lock: LOCKED\n", play.Do("show"));

			Assert.Contains("scene: Scenes/switchGameScene", play.Do("press Level2\nwait 1\nshow"));
			Assert.Equal(Mode.ClassicChallenge, AppModel.ActiveMode);
			Assert.Equal(Diff.Easy, AppModel.ActiveDifficulty);
			Assert.Equal(1, AppModel.ActiveLevel);

			// UnlockLevels is granted as an inventory item. The restart rebuilds the menus with
			// every level open.
			Inventory.Instance.grantItem(new Inventory.InventoryItem { itemID = IAPItem.UnlockLevels.ToString() });
			play.Restart();
			string all = play.Do("wait 1\npress Modes\nwait 1\npress ClassicChallenge\nwait 1\nshow");
			Assert.Contains("text LevelLabel: 100\n", all);
			Assert.DoesNotContain("LOCKED", all);
			Assert.DoesNotContain("VIDEO UNLOCK", all);
			// Label 40 is list index 39. Medium starts at index 32, so this is Medium level 39 −
			// 32 = 7.
			play.Do("press Level40\nwait 1");
			Assert.Equal(Diff.Medium, AppModel.ActiveDifficulty);
			Assert.Equal(7, AppModel.ActiveLevel);
			Assert.Equal(39, AppModel.ActiveDisplayLevel);
			play.NoExceptions();
		}
	}

	/// <summary>
	/// Escape closes the unlock offer together with the level list, and the next list opened starts
	/// without it.
	/// </summary>
	[Fact]
	public void BackClosesTheUnlockOfferWithTheLevelList()
	{
		using (Play play = new Play()) {
			Assert.Contains("WatchVideo, CancelUnlock\n", play.Do(ToModes + "press ClassicChallenge\nwait 1\npress Level2\nshow"));
			string modes = play.Do("key escape\nwait 1\nshow");
			Assert.Contains("text TotalCounter: ", modes);
			Assert.DoesNotContain("WatchVideo", modes);
			Assert.DoesNotContain("WatchVideo", play.Do("press Star\nwait 1\nshow"));
			play.NoExceptions();
		}
	}

	/// <summary>
	/// A level mode's list ends with an ENDLESS group. Its row shows the endless variant's best
	/// score and plays that variant.
	/// </summary>
	[Fact]
	public void LevelListEndsWithTheModesEndlessRowThatPlaysIt()
	{
		using (Play play = new Play()) {
			string star = play.Do(ToModes + "press Star\nwait 1\nshow");
			Assert.Contains("text GroupTitle: ENDLESS\ntext ModeName: STAR\ntext BestScore: 0\n", star);
			// SecretHeader is among the header buttons even while the secret group itself is not
			// shown.
			Assert.Contains("buttons: EasyHeader, MediumHeader, HardHeader, SecretHeader, EndlessHeader, LevelsBack,", star);
			Assert.Contains("Level60, StarEndless\n", star);
			// A mode without an endless variant shows neither.
			Assert.DoesNotContain("Endless", play.Do("key escape\nwait 1\npress Rebound\nwait 1\nshow"));
			// Pressing the endless row in the level list switches the active mode to StarEndless.
			Assert.Contains("mode: StarEndless", play.Do("key escape\nwait 1\npress Star\nwait 1\npress StarEndless\nwait 1\nshow"));
			play.NoExceptions();
		}
	}

	/// <summary>
	/// Finishing a level and pressing Next returns to the level list it came from, with that level
	/// marked done.
	/// </summary>
	[Fact]
	public void CompletedLastLevelIsShownDoneInTheLevelListItReturnsTo()
	{
		using (Play play = new Play()) {
			Inventory.Instance.grantItem(new Inventory.InventoryItem { itemID = IAPItem.UnlockLevels.ToString() });
			play.Restart();
			// Label 100 is Hard index 27, since Hard starts at index 72. The tap starts the round.
			play.Do("wait 1\npress Modes\nwait 1\npress ClassicChallenge\nwait 1\npress Level100\nwait 1.5\ntap");
			Assert.Equal(Diff.Hard, AppModel.ActiveDifficulty);
			Assert.Equal(27, AppModel.ActiveLevel);
			// Reaching the end item is the game scene's part; here the round reports the level complete.
			GameControllerColorSwitch.instance.levelComplete(1.3f, null);
			// The wait of 4 covers the end-of-level screen before Next can be pressed.
			string list = play.Do("wait 4\npress Next\nwait 2\nshow");
			Assert.Contains("scene: switchModeSelectScene", list);
			Assert.Contains("text ModeTitle: CHALLENGE\ntext LevelsDone: 1\n", list);
			Assert.Contains("text LevelLabel: 100\ntext Done: DONE\n", list);
			play.NoExceptions();
		}
	}

	/// <summary>
	/// ResetProgress exists only in sandbox. Its dialog has three confirms: one clears level
	/// progress, one clears achievement stats, and one clears both.
	/// </summary>
	[Fact]
	public void ModeListResetDialogClearsWhatItNamesInSandboxOnly()
	{
		using (Play play = new Play()) {
			Assert.DoesNotContain("ResetProgress", play.Do(ToModes + "show"));
			// Two done levels are saved before the sandbox restart, so clearing progress shows a
			// visible drop to 0.
			Saved(Mode.ClassicChallenge, Diff.Easy, 0, 1);
			play.Restart(AppModel.Environment.Sandbox);
			AchieveStats.Instance.setValue("GamesPlayed", 5);
			Assert.Contains("dialogs: ResetDialog", play.Do("wait 1\npress Modes\nwait 1\npress ResetProgress\nshow"));
			string progress = play.Do("press ConfirmResetProgress\nshow");
			Assert.Contains("dialogs: (none)", progress);
			Assert.Contains("text TotalCounter: 0 / ", progress);
			Assert.Contains("text ModeName: CHALLENGE\ntext LevelCount: 0 / 100\n", progress);
			// Clearing progress leaves the achievement stats untouched.
			Assert.Equal(5, AchieveStats.Instance.getInt("GamesPlayed", 0));

			play.Do("press ResetProgress\npress ConfirmResetAchievements");
			Assert.Equal(0, AchieveStats.Instance.getInt("GamesPlayed", 0));

			AchieveStats.Instance.setValue("GamesPlayed", 5);
			ProgressModel.Instance.setLevelDone(Mode.Phoenix, Diff.Easy, 0);
			// The progress is set again just before, so this checks that ConfirmResetAll clears
			// both kinds at once.
			play.Do("press ResetProgress\npress ConfirmResetAll");
			Assert.Equal(0, ProgressModel.Instance.countDone(Mode.Phoenix));
			Assert.Equal(0, AchieveStats.Instance.getInt("GamesPlayed", 0));
			play.NoExceptions();
		}
	}

	/// <summary>
	/// The endless list shows each offered endless mode's best score. Escape goes home, and sandbox
	/// adds more modes and the reset button.
	/// </summary>
	[Fact]
	public void EndlessListShowsOfferedModesWithBestScoresAndBackGoesHome()
	{
		using (Play play = new Play()) {
			// The score is saved before Restart so the list reads it from storage.
			ProgressModel.Instance.setTopScore(Mode.GravityEndless, 17);
			ProgressModel.Instance.save(true);
			play.Restart();
			string list = play.Do(ToEndless + "show");
			Assert.Contains("scene: switchEndlessModeSelectScene", list);
			Assert.Contains("text ModeName: GRAVITY\ntext BestScore: 17\n", list);
			Assert.Contains("buttons: Back, ClassicEndless, PhoenixEndless, LaunchEndless, GravityEndless, StarEndless\n", list);
			Assert.Contains("scene: switchHomeScene", play.Do("key escape\nwait 1\nshow"));

			play.Restart(AppModel.Environment.Sandbox);
			Assert.Contains("buttons: Back, ClassicEndless, PhoenixEndless, LaunchEndless, ReboundEndless, GravityEndless, RetroEndless, SpringEndless, StarEndless, LiteBriteEndless, SummerEndless, PaperEndless, WorldCupEndless, LavaEndless, ResetProgress\n",
				play.Do("wait 1\npress Endless\nwait 1\nshow"));
			play.NoExceptions();
		}
	}

	/// <summary>
	/// Tapping an endless row plays that mode at Easy level 0 whatever level was active before.
	/// After the round, the row shows the new best score.
	/// </summary>
	[Fact]
	public void EndlessRowPlaysItsModeAndTheRowShowsABetterScoreAfterTheRound()
	{
		// The round's colours are random: start from the seed a fresh player process has.
		Random.InitState(0x5EED);
		using (Play play = new Play()) {
			// A non-zero level is set first so the check below proves the row resets it.
			AppModel.ActiveLevel = 3;
			play.Do(ToEndless + "press ClassicEndless\nwait 1.5");
			Assert.Equal(Mode.ClassicEndless, AppModel.ActiveMode);
			Assert.Equal(Diff.Easy, AppModel.ActiveDifficulty);
			Assert.Equal(0, AppModel.ActiveLevel);
			// Up to 12 taps, a quarter second apart. The loop stops as soon as one point is
			// scored, so the score is exactly 1.
			for (int i = 0; i < 12 && GameControllerColorSwitch.instance.game.score < 1; i++) {
				play.Do("tap\nwait 0.25");
			}
			Assert.Equal(1, GameControllerColorSwitch.instance.game.score);
			// The wait lets the round end before Exit leads back to the endless list.
			string back = play.Do("wait 5\npress Exit\nwait 1.5\nshow");
			Assert.Contains("scene: switchEndlessModeSelectScene", back);
			Assert.Contains("text ModeName: CLASSIC\ntext BestScore: 1\n", back);
			play.NoExceptions();
		}
	}

	/// <summary>
	/// On the endless list, clearing achievements keeps best scores, while clearing progress sets
	/// them back to 0.
	/// </summary>
	[Fact]
	public void EndlessResetDialogClearsWhatItNames()
	{
		using (Play play = new Play()) {
			ProgressModel.Instance.setTopScore(Mode.StarEndless, 9);
			ProgressModel.Instance.save(true);
			play.Restart(AppModel.Environment.Sandbox);
			AchieveStats.Instance.setValue("GamesPlayed", 5);
			Assert.Contains("text ModeName: STAR\ntext BestScore: 9\n", play.Do("wait 1\npress Endless\nwait 1\nshow"));
			play.Do("press ResetProgress\npress ConfirmResetAchievements");
			Assert.Equal(0, AchieveStats.Instance.getInt("GamesPlayed", 0));
			// The best score is still 9 after the achievement reset.
			Assert.Contains("text BestScore: 9\n", play.Do("show"));
			string reset = play.Do("press ResetProgress\npress ConfirmResetProgress\nshow");
			Assert.Contains("dialogs: (none)", reset);
			Assert.Contains("text ModeName: STAR\ntext BestScore: 0\n", reset);
			play.NoExceptions();
		}
	}

	/// <summary>
	/// A level list opened with a requested jump scrolls to that level. The request is used up, and
	/// scrolling still works after the list is closed.
	/// </summary>
	[Fact]
	public void LevelListScrollsToTheLevelItIsSentBackToAndToItsEnd()
	{
		using (Play play = new Play()) {
			// The jump is requested before the scene opens, since the list reads it when it is
			// built.
			GameModeSelectController.requestJumpTo(Mode.ClassicChallenge, 5);
			play.Do(ToModes);
			GameModeLevelSelectController levels = GameModeLevelSelectController.instance;
			float jumped = levels.levelParent.localPosition.y;
			levels.scrollToStart(false);
			float start = levels.levelParent.localPosition.y;
			// The jumped position differs from the start, so the jump really moved the list.
			Assert.NotEqual(start, jumped);
			// The request is cleared to 0 once used, so the next opening starts at the top.
			Assert.Equal(0, GameModeLevelSelectController.jumpToLevel);
			levels.scrollToEnd();
			Assert.NotEqual(start, levels.levelParent.localPosition.y);
			// With the list closed no group header is left; scrolling to the first group still works.
			play.Do("press LevelsBack\nwait 1");
			// Record.Exception returns null when the call throws nothing.
			Assert.Null(Record.Exception(() => levels.scrollToHeader(0)));
			play.NoExceptions();
		}
	}

	[Fact]
	public void ALevelTileShowsOnlyTheIconsOfItsNewLevel()
	{
		using (Play play = new Play()) {
			play.Do(ToModes + "press Star\nwait 1");
			LevelSelectLevelView open = GameObject.Find("Level1").GetComponent<LevelSelectLevelView>();
			LevelSelectLevelView unlockable = GameObject.Find("Level2").GetComponent<LevelSelectLevelView>();
			LevelSelectLevelView star = GameObject.Find("Level4").GetComponent<LevelSelectLevelView>();
			// The open tile becomes an open star level, the star tile a plain open one, the unlockable a locked star.
			open.setLevel(Diff.Easy, 3, 3, false, false, false);
			star.setLevel(Diff.Easy, 2, 2, false, false, false);
			unlockable.setLevel(Diff.Easy, 7, 7, true, false, false);
			// Index 3 is a star level. A star tile shows no number, so the label is hidden.
			Assert.False(open.levelLabel.gameObject.activeSelf);
			Assert.False(star.starIcon.activeSelf);
			Assert.False(unlockable.unlockableIcon.activeSelf);
			play.NoExceptions();
		}
	}
}
