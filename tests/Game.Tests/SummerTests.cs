using System.Linq;
using Tether;
using UnityEngine;
using Xunit;
using static Play;
using Diff = GameModeModel.LevelDifficulty;
using Mode = Tether.AppModel.Mode;

/// <summary>The Summer (Ocean) mode: a floating ball, gravity switches, currents and camera turns.</summary>
public class SummerTests
{
	const string ToSummer = ToModes + "press Summer\nwait 1\n";

	static GameModeControllerSummer Summer { get { return (GameModeControllerSummer)Game.activeMode; } }
	static Vector3 RayDir { get { return Game.gameCamera.trackingRay.direction; } }

	static T Live<T>(string name = null) where T : Component
	{
		return Object.FindObjectsOfType<T>().First(c => name == null || c.name.StartsWith(name));
	}

	/// <summary>Opens the level (0-based within its difficulty) and plays it from the start.</summary>
	static void PlayLevel(Play play, Diff diff, int level, string button)
	{
		ProgressModel.Instance.setLevelOpen(Mode.Summer, diff, level);
		ProgressModel.Instance.save(true);
		play.Restart();
		play.Do(ToSummer + "press " + button + "\nwait 1");
	}

	/// <summary>Puts the ball at (x, y), the camera with it.</summary>
	static void Place(Play play, float x, float y)
	{
		Ball.teleport(new Vector3(x, y, 0));
		Game.gameCamera.snapToPosition(Ball.transform.position);
		play.Do("wait 0.05");
	}

	static void Near(Vector2 expected, Vector3 actual)
	{
		Assert.True(Vector2.Distance(expected, actual) < 0.01f, "expected " + expected + ", was " + actual);
	}

	[Fact]
	public void LevelChainsItsSectionsAndStartsWithTheStartItemsGravityAndCameraAndTheTutorialOnce()
	{
		using (Play play = new Play()) {
			PlayLevel(play, Diff.Easy, 1, "Level2");
			string level = play.Show();
			Assert.Contains("ball: (0.00, 1.00) colour ", level);
			Assert.Contains("state Resting\n", level);
			Assert.NotNull(GameObject.Find("OceanTutorial(Clone)"));
			// Chained: the turned sections (and the end) go on to the right from the turn at (0, 12).
			Assert.Equal(new[] { "Start (0, 2)", "OceanRing (0, 4)", "GravityTurn (0, 12)", "OceanBars (4, 12)", "OceanRing (10, 12)", "End (20, 12)" },
				LevelLayoutModel.Instance.GetComponentsInChildren<LevelItem>().Where(i => i.transform.parent == LevelLayoutModel.Instance.transform)
					.Select(i => string.Format("{0} ({1:0.#}, {2:0.#})", i.name.Replace("(Clone)", ""), i.transform.position.x, i.transform.position.y)));
			Near(Vector2.down, Ball.customGravityDir);
			Near(Vector2.up, RayDir);
			Near(new Vector2(0, 1), Game.gameCamera.trackingRay.origin);
			play.Do("wait 4");
			Assert.Null(GameObject.Find("OceanTutorial(Clone)"));
			// The tutorial shows only the first time.
			Assert.Contains("mode: Summer\n", play.Do("press Pause\npress PauseHome\nwait 1\npress Modes\nwait 1\npress Summer\nwait 1\npress Level1\nwait 1\nshow"));
			Assert.Null(GameObject.Find("OceanTutorial(Clone)"));
			play.NoExceptions();
		}
	}

	[Fact]
	public void EndlessHasNoBestScoreLine()
	{
		using (Play play = new Play(AppModel.Environment.Sandbox)) {
			ProgressModel.Instance.setTopScore(Mode.SummerEndless, 1);
			play.Do(ToEndless + "press SummerEndless\nwait 0.5");
			SettingsModel.Instance.invincLevel = SettingsModel.InvincibleLevel.On;
			for (int i = 0; i < 6; i++) {
				play.Do("tap 300 960\nwait 0.15\ntap 800 960\nwait 0.15");
			}
			// Past the first star (the best score is 1): no best-score line.
			string endless = play.Show();
			Assert.Contains("score: 1 ", endless);
			Assert.DoesNotContain("HighScore", endless);
			play.NoExceptions();
		}
	}

	[Fact]
	public void TapJumpsAgainstGravityToTheSideOfTheBallThatWasTappedWithSplashAndSound()
	{
		using (Play play = new Play()) {
			play.Do(ToSummer + "press Level1\nwait 1\ntap 800 960\nwait 0.1");
			Assert.Equal(ColorBall.BallState.Floating, Ball.getState());
			Assert.True(Ball.transform.position.x > 0.5f && Ball.transform.position.y > 1.5f, Ball.transform.position.ToString());
			Assert.True(Summer.audioModel.tapBall.isPlaying);
			FollowTrackedObject splash = Summer.GetComponentsInChildren<FollowTrackedObject>().Single();
			Assert.Equal("WaterJump(Clone)", splash.name);
			Assert.Equal(Ball.transform.position.x, splash.transform.position.x, 3);

			// Right of the screen's centre but left of the ball: a jump to the left.
			play.Do("wait 0.3");
			float x = Ball.transform.position.x;
			Vector3 onScreen = Game.gameCamera.WorldToScreen(Ball.transform.position);
			Assert.True(onScreen.x > 640, onScreen.ToString());
			play.Do("tap 600 960\nwait 0.2");
			Assert.True(Ball.transform.position.x < x - 0.5f, x + " -> " + Ball.transform.position.x);
			// Without taps the ball sinks out of the view.
			Assert.Contains("ResultLabel: FAILED", play.Do("wait 4\nshow"));
			play.NoExceptions();
		}
	}

	[Fact]
	public void GravitySwitchTurnsGravityAndCameraOnceACurrentCarriesWhileInside()
	{
		using (Play play = new Play()) {
			// Medium 1: a right turn at (0, 12), a current turned down across x 6..8, a turn back up at (10, 12).
			PlayLevel(play, Diff.Medium, 0, "Level25");
			TriggerSwitchGravity[] turns = Object.FindObjectsOfType<TriggerSwitchGravity>().OrderBy(t => t.transform.position.x).ToArray();
			Place(play, 0, 12.5f);
			Near(Vector2.left, Ball.customGravityDir);
			Near(Vector2.right, RayDir);
			Assert.Equal(1, turns[0].timesUsed);
			Assert.Equal(ColorBall.BallState.Floating, Ball.getState());
			// A tap now jumps to the right, against the new gravity.
			play.Do("tap 540 960\nwait 0.2");
			Assert.True(Ball.transform.position.x > 1f, Ball.transform.position.ToString());

			Place(play, 7, 12);
			Assert.Equal(1.5f, Ball.slideSpeed);
			play.Do("wait 0.3");
			Assert.True(Ball.transform.position.y < 11.7f, Ball.transform.position.ToString());
			Place(play, 5, 12);
			Assert.Equal(0f, Ball.slideSpeed);

			Place(play, 10, 13);
			Near(Vector2.down, Ball.customGravityDir);
			Near(Vector2.up, RayDir);
			// A switch that was used keeps its hands off gravity for the rest of the run; the camera zone still turns.
			Place(play, 0, 12.5f);
			Assert.Equal(2, turns[0].timesUsed);
			Near(Vector2.down, Ball.customGravityDir);
			Near(Vector2.right, RayDir);
			play.NoExceptions();
		}
	}

	[Fact]
	public void ContinueReturnsTheBallToASafePlaceAndClearsTheSwitcherThere()
	{
		using (Play play = new Play()) {
			// Easy 3: bars, current, ring (its switcher at y 23.2), bars from y 24.
			PlayLevel(play, Diff.Easy, 2, "Level3");
			Collectible switcher = Live<Collectible>("Switcher");
			Game.game.score = 5;
			ColorObstacle other = Object.FindObjectsOfType<ColorObstacle>().Where(p => p.transform.position.y > 24).First(p => p.colorType != Ball.colorType);
			Place(play, other.transform.position.x, other.transform.position.y);
			Assert.False(Ball.gameObject.activeSelf);
			play.Do("wait 2\npress Continue\nwait 3");
			Assert.True(Ball.gameObject.activeSelf);
			Assert.Equal(ColorBall.BallState.Resting, Ball.getState());
			Near(new Vector2(0, 22.8f), Ball.transform.position);
			Assert.False(switcher.isAvailable() || switcher.autoSpawn);
			play.NoExceptions();
		}
	}

	[Fact]
	public void RetryResetsGravityCameraAndTheSwitchesUses()
	{
		using (Play play = new Play()) {
			PlayLevel(play, Diff.Easy, 1, "Level2");
			TriggerSwitchGravity turn = Live<TriggerSwitchGravity>();
			Place(play, 0, 12.5f);
			Near(Vector2.left, Ball.customGravityDir);
			Assert.Contains("ResultLabel: FAILED", play.Do("wait 5\nshow"));

			play.Do("press Retry\nwait 1");
			Assert.Equal(0, turn.timesUsed);
			Near(Vector2.down, Ball.customGravityDir);
			Near(Vector2.up, RayDir);
			Place(play, 0, 12.5f);
			Near(Vector2.left, Ball.customGravityDir);
			play.NoExceptions();
		}
	}

	[Fact]
	public void WithoutASummerStartLeavingACurrentAndARetryFallBackToTheDefaults()
	{
		using (Play play = new Play()) {
			PlayLevel(play, Diff.Medium, 0, "Level25");
			Summer.setupStartItem(new GameObject("NoStart"));
			Place(play, 0, 12.5f);
			Place(play, 7, 12);
			Place(play, 5, 12);
			Assert.Equal(0f, Ball.slideSpeed);
			Assert.Contains("ResultLabel: FAILED", play.Do("wait 5\nshow"));
			// The background turns back for the default gravity.
			play.Do("press Retry\nwait 1");
			Assert.Equal(0f, Mathf.DeltaAngle(0f, Summer.transform.Find("OceanBackground(Clone)").eulerAngles.z), 1);
			play.NoExceptions();
		}
	}

	[Fact]
	public void CustomGravityWithASlideSpeedCarriesTheBallAtThatSpeed()
	{
		using (Play play = new Play()) {
			play.Do(ToSummer + "press Level1\nwait 1");
			Ball.setCustomGravity(Vector3.down, 1f, Vector2.right, 2f);
			play.Do("wait 0.1");
			Assert.Equal(2f, Ball.mRB.velocity.x, 2);
			play.NoExceptions();
		}
	}
}
