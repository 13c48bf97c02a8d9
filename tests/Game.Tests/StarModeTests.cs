using System.Linq;
using Tether;
using UnityEngine;
using Xunit;
using static Play;
using Diff = GameModeModel.LevelDifficulty;
using Mode = Tether.AppModel.Mode;

/// <summary>The Star, Retro and Spring modes in the game scene, and the star mode's endless schedule.</summary>
public class StarModeTests
{
	const string ThreeTaps = "tap\nwait 0.3\ntap\nwait 0.3\ntap\nwait 0.3\n";


	static string[] LiveNames()
	{
		return Object.FindObjectsOfType<LevelItem>().OrderBy(i => i.transform.position.y).Select(i => i.name.Replace("(Clone)", "")).ToArray();
	}

	[Fact]
	public void StarLevelHasItsBackgroundTitlesAndShowsCollectedStarsCollected()
	{
		using (Play play = new Play()) {
			Saved(Mode.Star, Diff.Easy, 0, 1, 2);
			play.Restart();
			// Level 4 is a star level: its big star floats in the gap above the start.
			string level = play.Do(ToModes + "press Star\nwait 1\npress Level4\nwait 1\nshow");
			Assert.Contains("mode: Star\n", level);
			Assert.Contains("items: Start@2.0, BigStar@5.0, gap@5.0, Star@9.0", level);
			Assert.NotNull(Camera.main.transform.Find("StarBackground(Clone)"));
			// Both titles read STAR 004 and show the big star still to collect.
			Assert.Equal(2, Count(level, "text TitleLetter: R\ntext TitleDigit: 0\ntext TitleDigit: 0\ntext TitleDigit: 4\n"));
			TitleStars(true, false);

			Assert.Contains("score: 1  stars: 1", play.Do(ThreeTaps + "show"));
			Assert.True(ProgressModel.Instance.getLevelFlag(Mode.Star, Diff.Easy, 3, ProgressModel.LevelStatus.Star));
			// Played again, the collected big star shows in its collected look and cannot be taken again.
			string again = play.Do("wait 3\npress Retry\nwait 1\nshow");
			Assert.Contains("items: Start@2.0, StarCollected@5.0, BigStar@5.0, gap@5.0", again);
			Assert.Contains("score: 0  stars: 0", play.Do(ThreeTaps + "show"));
			// Opened again, the titles show it collected.
			play.Do("wait 3\npress Exit\nwait 1.5\npress Modes\nwait 1\npress Star\nwait 1\npress Level4\nwait 1");
			TitleStars(false, true);

			// The secret level: each star taken counts into the mode's cookie count, and that many show collected.
			Saved(Mode.Star, Diff.Easy, Enumerable.Range(0, 20).ToArray());
			Saved(Mode.Star, Diff.Medium, Enumerable.Range(0, 20).ToArray());
			Saved(Mode.Star, Diff.Hard, Enumerable.Range(0, 20).ToArray());
			play.Restart();
			Assert.Contains("items: Start@2.0, Star@5.0, gap@5.0", play.Do(ToModes + "press Star\nwait 2\npress Level61\nwait 1\nshow"));
			Assert.Equal(Diff.Secret, AppModel.ActiveDifficulty);
			play.Do(ThreeTaps);
			Assert.Equal(1, ProgressModel.Instance.getCookieCount(Mode.Star));
			play.Do("wait 3\npress Retry\nwait 1");
			Assert.Single(LiveNames(), n => n == "StarCollected");
			play.NoExceptions();
		}
	}

	/// <summary>Both titles' big-star icons: the one to collect, the collected one.</summary>
	static void TitleStars(bool active, bool collected)
	{
		ModeTitleView[] titles = Object.FindObjectsOfType<ModeTitleView>();
		Assert.Equal(2, titles.Length);
		Assert.All(titles, t => Assert.Equal(new[] { active, collected },
			new[] { t.transform.Find("Canvas/stars-active").gameObject.activeSelf, t.transform.Find("Canvas/stars-collected").gameObject.activeSelf }));
	}

	static int Count(string text, string part)
	{
		return text.Split(part).Length - 1;
	}

	[Fact]
	public void StarEndlessDropsStarLinesByItsScheduleAndStartsOverWithTheRound()
	{
		using (Play play = new Play()) {
			// A line of stars once a run, right after the start (behind a gap).
			Assert.Contains("items: Start@2.0, gap-big@5.5, Star@7.8, StarLine@9.0, Star@9.0, Star@10.2, CircleObstacle@14.0",
				play.Do(ToEndless + "press StarEndless\nwait 1\nshow"));
			SettingsModel.Instance.invincLevel = SettingsModel.InvincibleLevel.On;
			for (int i = 0; i < 45; i++) {
				play.Do("tap\nwait 0.22");
			}
			// Ten stars spawned (the line's three, one per obstacle): two more lines, one after the other.
			string[] names = LiveNames().Where(n => !n.StartsWith("gap") && n != "Star").ToArray();
			int first = System.Array.IndexOf(names, "StarLine");
			Assert.True(first > 0, string.Join(", ", names));
			Assert.Equal(new[] { "StarLine", "StarLine" }, names.Skip(first).Take(2));
			Assert.DoesNotContain("StarLine", names.Skip(first + 2));

			SettingsModel.Instance.invincLevel = SettingsModel.InvincibleLevel.Off;
			play.Do("wait 3\npress NoThanks\nwait 3\npress Restart\nwait 1");
			Assert.Contains("items: Start@2.0, gap-big@5.5, Star@7.8, StarLine@9.0", play.Show());
			play.NoExceptions();
		}
	}

	[Fact]
	public void RetroAndSpringTapsPlayTheirOwnTapSound()
	{
		using (Play play = new Play(AppModel.Environment.Sandbox)) {
			play.Do(ToModes + "press Retro\nwait 1\npress Level1\nwait 1");
			AudioSource retroTap = ((GameModeControllerRetro)Game.activeMode).audioModel.tapBall;
			Assert.False(retroTap.isPlaying);
			play.Do("tap\nwait 0.1");
			Assert.True(retroTap.isPlaying);
			// A tap the game refuses (paused) stays silent.
			retroTap.Stop();
			play.Do("press Pause\nwait 0.5\ntap\nwait 0.1");
			Assert.False(retroTap.isPlaying);

			play.Do("press PauseHome\nwait 1.5\npress LevelsBack\nwait 1\npress SpringEndless\nwait 1");
			Assert.Equal(Mode.SpringEndless, AppModel.ActiveMode);
			AudioSource springTap = ((GameModeControllerSpring)Game.activeMode).audioModel.tapBall;
			play.Do("tap\nwait 0.1");
			Assert.True(springTap.isPlaying);
			play.NoExceptions();
		}
	}

	static EndlessStarScheduleEntry Entry(int modulus, int repeats, GameObject prefab)
	{
		EndlessStarScheduleEntry entry = (EndlessStarScheduleEntry)System.Activator.CreateInstance(typeof(EndlessStarScheduleEntry), true);
		entry.starModulus = modulus;
		entry.repeats = repeats;
		entry.prefab = prefab;
		return entry;
	}

	[Fact]
	public void ScheduleCountsAMultipleOfItsModulusThatTheStarCountJumpsOver()
	{
		EngineLoop.Reset();
		GameObject every = new GameObject("Every5");
		LevelCompositionDelegateStar star = new LevelCompositionDelegateStar();
		star.setSchedule(new[] { Entry(5, 1, every) });
		star.init(false);
		// 4 to 6 jumps over 5: still counts, once.
		Assert.Equal(new GameObject[] { null, every, null }, new[] { star.getEndlessCompositionItem(4, 0), star.getEndlessCompositionItem(6, 0), star.getEndlessCompositionItem(9, 0) });
		EngineLoop.Reset();
	}
}
