using System.Linq;
using Tether;
using UnityEngine;
using Xunit;
using static Play;

/// <summary>
/// The game scene from the start: Play on home opens a classic endless round.
/// </summary>
public class GameTests
{
	/// <summary>From home, a round of classic endless with the layout fixed by the seed.</summary>
	static Play StartRound(int seed = 7)
	{
		Play play = new Play();
		play.Do("wait 1.5\npress CloseTutorial\nwait 0.5");
		Random.InitState(seed);
		play.Do("press Play\nwait 1");
		return play;
	}

	static T[] Live<T>() where T : Component
	{
		return Object.FindObjectsOfType<T>().OrderBy(c => c.transform.position.y).ToArray();
	}

	/// <summary>Puts the resting ball at height y on the ball's path (x = 0).</summary>
	static void PlaceBall(float y)
	{
		Ball.teleport(new Vector3(0, y, 0));
		Game.gameCamera.snapToPosition(Ball.transform.position);
	}

	static void Die(Play play)
	{
		play.Do("tap\nwait 3");
		Assert.False(Ball.gameObject.activeSelf);
	}

	[Fact]
	public void RoundStartsOnTheStartItemAndTheStackGrowsAheadAndShrinksBehind()
	{
		using (Play play = StartRound()) {
			string shown = play.Show();
			Assert.Contains("scene: Scenes/switchGameScene", shown);
			Assert.Contains("ball: (0.00, 1.00) colour ", shown);
			Assert.Contains("state Resting", shown);
			Assert.Contains("camera y 0.00; items: Start@2.0", shown);
			Assert.Equal(AppModel.Mode.ClassicEndless, AppModel.ActiveMode);
			Assert.Contains(Ball.colorType, new[] { ColorModel.Preset.Blue, ColorModel.Preset.Gold, ColorModel.Preset.Pink, ColorModel.Preset.Purple });

			// Invincible, the ball climbs through everything on taps alone.
			SettingsModel.Instance.invincLevel = SettingsModel.InvincibleLevel.On;
			for (int i = 0; i < 40; i++) {
				play.Do("tap\nwait 0.22");
			}
			float camY = Game.gameCamera.transform.position.y;
			Assert.True(camY > 40, "camera at " + camY);
			LevelItem[] items = Live<LevelItem>();
			Assert.True(items[0] is LevelItemStart);
			// Nothing (but the start) ended more than 5 units below the view; the stack reaches 10 above it.
			Vector2 view = Game.gameCamera.getVisibleBounds();
			Assert.All(items.Skip(1), item => Assert.True(item.getPositionEnd(Vector3.up).y >= view.x - 5f - 0.01f, item.name));
			Assert.True(items.Last().getPositionEnd(Vector3.up).y >= view.y + 5f);
			Assert.True(items.Length < 25, items.Length + " live items");
			play.NoExceptions();
		}
	}

	[Fact]
	public void TapJumpsAndWithoutTapsTheBallFallsOutOfTheView()
	{
		using (Play play = StartRound()) {
			play.Do("wait 2");
			Assert.Equal(ColorBall.BallState.Resting, Ball.getState());
			Assert.Equal(1f, Ball.transform.position.y, 3);

			play.Do("tap\nwait 0.15");
			Assert.Equal(ColorBall.BallState.Ballistic, Ball.getState());
			Assert.InRange(Ball.mRB.rotation, 1f, 180f);    // turned counter-clockwise
			Assert.True(Ball.transform.position.y > 1.8f);

			string fallen = play.Do("wait 1.5\nshow");
			Assert.Contains("(hidden)", fallen);
			Assert.Contains("input off, timer off", fallen);
			Assert.DoesNotContain("effect balls: 0", fallen);
			Assert.Contains("text ScoreLabel: 0", play.Do("wait 3\nshow"));
			play.NoExceptions();
		}
	}

	[Fact]
	public void OwnColourPassesAndAnotherColourEndsTheRound()
	{
		using (Play play = StartRound()) {
			ColorObstacle[] pieces = Live<ColorObstacle>();
			ColorObstacle same = pieces.First(p => p.colorType == Ball.colorType);
			Ball.teleport(same.transform.position);
			play.Do("wait 0.05");
			Assert.True(Ball.gameObject.activeSelf);
			Assert.True(Game.isInputActive());

			ColorObstacle other = pieces.First(p => p.colorType != Ball.colorType);
			Ball.teleport(other.transform.position);
			play.Do("wait 0.05");
			Assert.False(Ball.gameObject.activeSelf);
			Assert.False(Game.isInputActive());
			Assert.False(Game.timeFlowing);
			Assert.True(TransitionView.Instance.flashImage.gameObject.activeSelf);
			Assert.True(FX.instance.GetComponentsInChildren<DisableFuse>().Length >= 32);
			// Taps while the round is over do nothing.
			play.Do("tap\nwait 0.5");
			Assert.False(Ball.gameObject.activeSelf);
			play.NoExceptions();
		}
	}

	[Fact]
	public void StarScoresAndSwitcherGivesAColourTheNextObstacleHas()
	{
		// Seed 2: a ring with a star, then a switcher and another ring.
		using (Play play = StartRound(2)) {
			int balanceBefore = Inventory.Instance.getCurrency(Inventory.Currency.Stars);
			Collectible star = Live<Collectible>().First(c => c.type == Collectible.Type.Star);
			PlaceBall(star.transform.position.y - 1.35f);
			string scored = play.Do("tap\nwait 0.3\nshow");
			Assert.Contains("score: 1  stars: 1", scored);
			Assert.Contains("text Score: 1", scored);
			Assert.Contains("effect balls: 8", scored);
			// The burst spreads: the balls' velocities do not lie on one line.
			Vector3[] v = FX.instance.GetComponentsInChildren<Rigidbody>().Select(b => b.velocity).ToArray();
			Assert.Contains(v, a => Vector3.Cross(a - v[0], v[1] - v[0]).magnitude > 1f);
			Assert.True(Game.audioModel.collectStar.isPlaying);
			Assert.False(star.isAvailable());

			Collectible switcher = Live<Collectible>().First(c => c.type == Collectible.Type.ColorSwitch);
			ColorModel.Preset before = Ball.colorType;
			PlaceBall(switcher.transform.position.y - 1.35f);
			play.Do("tap\nwait 0.3");
			Assert.True(Ball.gameObject.activeSelf);
			Assert.NotEqual(before, Ball.colorType);
			LevelItem next = Live<LevelItem>().First(i => i.transform.position.y > switcher.transform.position.y && i.GetComponentInChildren<ColorObstacle>() != null);
			Assert.Contains(Ball.colorType, next.GetComponentsInChildren<ColorObstacle>().Select(p => p.colorType));
			Assert.Equal(balanceBefore, Inventory.Instance.getCurrency(Inventory.Currency.Stars));
			// An explosion with a scale of its own gives every ball that scale.
			FX.instance.explodeEffect.spawnBalls(Vector3.zero, true, true, 0.3f);
			Assert.Equal(32, FX.instance.GetComponentsInChildren<Rigidbody>().Count(b => b.transform.localScale.x == 0.3f));
			play.NoExceptions();
		}
	}

	[Fact]
	public void ContinueWithAVideoOnceThenTheRoundEnds()
	{
		using (Play play = StartRound()) {
			int videos = MoPub.ShownAds.Count;
			Game.game.score = 5;    // as after five stars: enough to be offered a continue
			Die(play);
			string offer = play.Do("show");
			Assert.Contains("text ContinueCountdown: ", offer);
			Assert.Contains("Continue, NoThanks", offer);

			play.Do("press Continue\nwait 1");
			Assert.Equal(videos + 1, MoPub.ShownAds.Count);
			play.Do("wait 2.5");
			Assert.True(Ball.gameObject.activeSelf);
			Assert.Equal(ColorBall.BallState.Resting, Ball.getState());
			// Back at the safe place: near the bottom of the start item.
			Assert.Equal(1.2f, Ball.transform.position.y, 2);
			Assert.True(Game.isInputActive() && Game.timeFlowing);

			// The second death of the round is final: the summary, no offer.
			Die(play);
			string summary = play.Do("wait 1\nshow");
			Assert.Contains("text ScoreLabel: 5", summary);
			Assert.DoesNotContain("NoThanks", summary);
			play.NoExceptions();
		}
	}

	[Fact]
	public void NoThanksEndsTheRoundAndNoAdsContinuesWithoutAVideo()
	{
		using (Play play = StartRound()) {
			Game.game.score = 6;
			Die(play);
			Assert.Contains("text ScoreLabel: 6", play.Do("press NoThanks\nwait 3\nshow"));

			// Below the minimum score there is no offer.
			play.Do("press Restart\nwait 1");
			Game.game.score = 4;
			Die(play);
			Assert.Contains("text ScoreLabel: 4", play.Do("wait 0.5\nshow"));

			AdModel.Instance.payOffAds();
			int videos = MoPub.ShownAds.Count;
			play.Do("press Restart\nwait 1");
			Game.game.score = 7;
			Die(play);
			play.Do("press Continue\nwait 2.2");
			Assert.Equal(videos, MoPub.ShownAds.Count);
			Assert.True(Ball.gameObject.activeSelf);
			play.NoExceptions();
		}
	}

	[Fact]
	public void SummarySavesBestScoreAndStarsThenRestartsInPlaceOrExitsHome()
	{
		using (Play play = StartRound()) {
			int balance = Inventory.Instance.getCurrency(Inventory.Currency.Stars);
			Game.game.score = 3;
			Game.game.stars = 3;
			Die(play);
			string summary = play.Do("wait 2\nshow");
			Assert.Contains("text ScoreLabel: 3", summary);
			Assert.Contains("text BestLabel: 3", summary);
			Assert.Contains("text StarsLabel: " + (balance + 3), summary);
			Assert.Equal(3f, ProgressModel.Instance.getTopScore(AppModel.Mode.ClassicEndless));
			Assert.Equal(balance + 3, Inventory.Instance.getCurrency(Inventory.Currency.Stars));
			Assert.Equal(1, AchieveStats.Instance.getInt("GamePlayed", 0));

			play.Do("press Video\nwait 3");
			Assert.Equal(balance + 33, Inventory.Instance.getCurrency(Inventory.Currency.Stars));
			Assert.DoesNotContain("Video", play.Do("show"));

			// Restart: the same scene, a fresh stack on the start item, the ball resting on it.
			string again = play.Do("press Restart\nwait 1\nshow");
			Assert.Contains("scene: Scenes/switchGameScene", again);
			Assert.Contains("ball: (0.00, 1.00)", again);
			Assert.Contains("score: 0  stars: 0", again);
			Assert.Contains("input on, timer on", again);
			Assert.Contains("items: Start@2.0, ", again);
			Assert.DoesNotContain("text ScoreLabel", again);
			Assert.True(Live<LevelItem>()[1].getPositionStart(Vector3.up).y >= 4f - 0.01f);

			Die(play);
			string best = play.Do("wait 2\nshow");
			Assert.Contains("text BestLabel: 3", best);
			Assert.Contains("scene: switchHomeScene", play.Do("press Exit\nwait 1.5\nshow"));
			Assert.Equal(2, AchieveStats.Instance.getInt("GamePlayed", 0));
			play.NoExceptions();
		}
	}

	[Fact]
	public void PauseButtonBackKeyAndBackgroundPauseTheRound()
	{
		using (Play play = StartRound()) {
			play.Do("tap\nwait 0.1");
			string paused = play.Do("press Pause\nwait 0.5\nshow");
			Assert.Contains("dialogs: PauseMenu", paused);
			Assert.Contains("input off, timer off, paused: level, player", paused);
			float y = Ball.transform.position.y;
			play.Do("wait 1\ntap");
			Assert.Equal(y, Ball.transform.position.y);

			// Resume restores time and input once the menu is gone.
			Assert.Contains("paused: level, player", play.Do("press Resume\nwait 0.2\nshow"));
			string resumed = play.Do("wait 0.5\nshow");
			Assert.Contains("dialogs: (none)", resumed);
			Assert.Contains("input on, timer on, paused: none", resumed);

			Assert.Contains("dialogs: PauseMenu", play.Do("key escape\nwait 0.5\nshow"));
			Assert.Contains("paused: none", play.Do("key escape\nwait 0.7\nshow"));

			// To the background and back: the level pauses, then the pause menu shows.
			Assert.Contains("input off, timer off, paused: level, player", play.Do("pause\nshow"));
			string back = play.Do("resume\nwait 0.5\nshow");
			Assert.Contains("dialogs: PauseMenu", back);
			Assert.Contains("paused: level, player", back);
			Assert.Contains("paused: none", play.Do("press Resume\nwait 0.7\nshow"));
			play.NoExceptions();
		}
	}
}
