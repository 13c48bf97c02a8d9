using System.Linq;
using Tether;
using UnityEngine;
using Xunit;
using static Play;
using Diff = GameModeModel.LevelDifficulty;
using Mode = Tether.AppModel.Mode;

/// <summary>Playing a challenge level from its layout file to the end item, and on to the next level.</summary>
public class LevelPlayTests
{
	const string ToLevels = ToModes + "press ClassicChallenge\nwait 1\n";
	const string Digits = "text TitleDigit: {0}\ntext TitleDigit: {1}\ntext TitleDigit: {2}\n";

	static ModeTitleView[] Titles()
	{
		return Object.FindObjectsOfType<ModeTitleView>().OrderBy(t => t.transform.position.y).ToArray();
	}

	[Fact]
	public void LevelRunsFromItsLayoutToTheEndItemThenNextPlaysTheFollowingLevel()
	{
		using (Play play = new Play()) {
			string level = play.Do(ToLevels + "press Level1\nwait 1.5\nshow");
			Assert.Contains("camera y 0.00; items: Start@2.0, Star@5.0, gap@5.0, Switch4@7.0, End@10.0\n", level);
			// A title over the start item and one on the end item, each with the mode name and level 001.
			Assert.Equal(new[] { 3f, 10f }, Titles().Select(t => t.transform.position.y));
			Assert.Contains("text TitleLetter: C\ntext TitleLetter: H\ntext TitleLetter: A\n", level);
			Assert.Equal(2, level.Split(string.Format(Digits, 0, 0, 1)).Length - 1);

			// Steady taps: the star, the switcher, then the end item's goal line.
			for (int i = 0; i < 8; i++) {
				play.Do("tap\nwait 0.3");
			}
			string summary = play.Do("wait 4\nshow");
			Assert.Contains("text ModeLabel: CHALLENGE\ntext LevelLabel: 001\ntext ResultLabel: COMPLETED\n", summary);
			Assert.Contains("buttons: Pause, Next, Exit,", summary);
			Assert.Contains("score: 1  stars: 1  mode: ClassicChallenge", summary);
			Assert.True(ProgressModel.Instance.getLevelDone(Mode.ClassicChallenge, Diff.Easy, 0));
			Assert.True(ProgressModel.Instance.getLevelOpen(Mode.ClassicChallenge, Diff.Easy, 1));

			string next = play.Do("press Next\nwait 1.5\nshow");
			Assert.Contains("camera y 0.00; items: Start@2.0, Star@6.0, BarObstacle@6.0, Switch4@9.0, Star@13.0, CircleObstacle@13.0, End@18.0\n", next);
			Assert.Contains(string.Format(Digits, 0, 0, 2), next);
			Assert.Equal(1, AppModel.ActiveLevel);
			Assert.Equal(2, Titles().Length);
			play.NoExceptions();
		}
	}

	[Fact]
	public void FailedLevelStaysUndoneAndRetriesInPlaceAndNextAfterAGroupsLastLevelPlaysTheNextDifficultyThenExitsToTheList()
	{
		using (Play play = new Play()) {
			ProgressModel.Instance.setLevelOpen(Mode.ClassicChallenge, Diff.Easy, 31);
			ProgressModel.Instance.save(true);
			play.Restart();
			// One tap, then the ball falls out of the view below the first obstacle.
			string failed = play.Do(ToLevels + "press Level32\nwait 1.5\ntap\nwait 5\nshow");
			Assert.Contains("text LevelLabel: 032\ntext ResultLabel: FAILED\n", failed);
			Assert.Contains("buttons: Pause, Retry, Exit,", failed);
			Assert.False(ProgressModel.Instance.getLevelDone(Mode.ClassicChallenge, Diff.Easy, 31));

			string retry = play.Do("press Retry\nwait 1\nshow");
			Assert.Contains("state Resting\n", retry);
			Assert.Contains("items: Start@2.0, Star@6.0, BarObstacle@6.0,", retry);
			Assert.Equal(2, Titles().Length);

			// Reaching the end is the first test's part; here the round reports it.
			GameControllerColorSwitch.instance.levelComplete(1.3f, null);
			string medium = play.Do("wait 4\npress Next\nwait 1.5\nshow");
			Assert.True(ProgressModel.Instance.getLevelDone(Mode.ClassicChallenge, Diff.Easy, 31));
			Assert.Equal(Diff.Medium, AppModel.ActiveDifficulty);
			Assert.Equal(0, AppModel.ActiveLevel);
			Assert.Contains(string.Format(Digits, 0, 3, 3), medium);
			Assert.Contains("items: Start@2.0, Star@7.0, CircleObstacle@7.0, Switch4@11.0,", medium);
			// Leaving a level reached by Next goes back to the level list it was entered from.
			string back = play.Do("press Pause\nwait 1\npress PauseHome\nwait 2\nshow");
			Assert.Contains("scene: switchModeSelectScene", back);
			Assert.Contains("text ModeTitle: CHALLENGE\ntext LevelsDone: 1\n", back);
			play.NoExceptions();
		}
	}

	[Fact]
	public void TitleShownAgainDuringItsFadeStaysAndTheOutroShownAtOnceHasTheNewBalance()
	{
		using (Play play = new Play()) {
			play.Do(ToLevels + "press Level1\nwait 1.5");
			ModeTitleView title = Titles()[0];
			title.hide(true);
			play.Do("wait 1.2");
			title.unhide();
			play.Do("wait 1");
			Assert.True(title.gameObject.activeSelf);
			Assert.Equal(1f, title.digits[0].color.a);

			// The level-complete dialog shown without its star animation.
			Inventory.Instance.earn(Inventory.Currency.Stars, 5);
			GameModeOutroDialog outro = new GameObject("Outro").AddComponent<GameModeOutroDialog>();
			outro.animStar = new GameObject("AnimStar").transform;
			outro.starTrail = outro.animStar.gameObject.AddComponent<TrailRenderer>();
			outro.goalSummary = new GameObject("Goal").AddComponent<UnityEngine.UI.Text>();
			outro.starBalance = new GameObject("Balance").AddComponent<UnityEngine.UI.Text>();
			outro.show(false, false, 5, "GOAL");
			Assert.Equal(Formatter.commaSep(Inventory.Instance.getCurrency(Inventory.Currency.Stars)), outro.starBalance.text);
			play.NoExceptions();
		}
	}
}
