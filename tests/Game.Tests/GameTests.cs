/*
 * Round tests for the game scene, driven through the Play harness: each Do runs a script of
 * commands (wait, press, tap, key, show, pause, resume) and returns text, which the tests search
 * for scene, ball, item, dialog and label lines. They also reach into live objects and models
 * directly, for example to set the score, place the ball or read private fields by reflection.
 * StartRound brings every test to a resting ball on a seeded layout. Die ends the round by letting
 * the ball fall. Each Play is disposed by its using block, and most tests end with NoExceptions so
 * that errors logged during the run fail them.
 */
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
		// The tutorial shows on a fresh start, so it is closed first; the half-second wait lets
		// the dialog finish closing before Play is pressed.
		Play play = new Play();
		play.Do("wait 1.5\npress CloseTutorial\nwait 0.5");
		// The seed is set after the tutorial and just before Play, so random calls made on the
		// home screen cannot shift it and the same seed always builds the same stack; StarScores
		// relies on seed 2 and most others on seed 7.
		Random.InitState(seed);
		// One second is enough for the scene change: the tests that follow expect the ball already
		// resting on the start item.
		play.Do("press Play\nwait 1");
		return play;
	}

	/// <summary>
	/// FindObjectsOfType returns only active objects, sorted here bottom to top by world y, so [0]
	/// is the lowest piece (the start item in a round) and Last() is the highest.
	/// </summary>
	static T[] Live<T>() where T : Component
	{
		return Object.FindObjectsOfType<T>().OrderBy(c => c.transform.position.y).ToArray();
	}

	/// <summary>Puts the resting ball at height y on the ball's path (x = 0).</summary>
	static void PlaceBall(float y)
	{
		// Snapping the camera to the ball makes the view start where the ball now is, so a ball
		// placed far up (30 units in the last test) is in view at once and not below it.
		Ball.teleport(new Vector3(0, y, 0));
		Game.gameCamera.snapToPosition(Ball.transform.position);
	}

	static void Die(Play play)
	{
		// One tap and then no input: the ball falls out of the view, which TapJumps shows takes
		// about 1.65 s, and the extra time lets the death run its course; the assert lets callers
		// rely on the round being over.
		play.Do("tap\nwait 3");
		Assert.False(Ball.gameObject.activeSelf);
	}

	[Fact]
	public void RoundStartsOnTheStartItemAndTheStackGrowsAheadAndShrinksBehind()
	{
		using (Play play = StartRound()) {
			string shown = play.Show();
			Assert.Contains("scene: Scenes/switchGameScene", shown);
			// The ball rests at (0, 1) on the start item, whose listed position is 2.0; the colour
			// is left open because it can be any of the four checked below.
			Assert.Contains("ball: (0.00, 1.00) colour ", shown);
			Assert.Contains("state Resting", shown);
			Assert.Contains("camera y 0.00; items: Start@2.0", shown);
			Assert.Equal(AppModel.Mode.ClassicEndless, AppModel.ActiveMode);
			Assert.Contains(Ball.colorType, new[] { ColorModel.Preset.Blue, ColorModel.Preset.Gold, ColorModel.Preset.Pink, ColorModel.Preset.Purple });

			// Invincible, the ball climbs through everything on taps alone.
			SettingsModel.Instance.invincLevel = SettingsModel.InvincibleLevel.On;
			// Forty taps 0.22 s apart is about 8.8 s of play; with invincibility nothing stops the
			// climb, so the camera must pass y 40.
			for (int i = 0; i < 40; i++) {
				play.Do("tap\nwait 0.22");
			}
			float camY = Game.gameCamera.transform.position.y;
			Assert.True(camY > 40, "camera at " + camY);
			LevelItem[] items = Live<LevelItem>();
			Assert.True(items[0] is LevelItemStart);
			// Nothing (but the start) ended more than 5 units below the view; the stack reaches 10 above it.
			Vector2 view = Game.gameCamera.getVisibleBounds();
			// view.x is the bottom of the visible range and view.y its top; the 0.01 absorbs float
			// error. The start item is skipped because it is still live as items[0] even this far
			// up.
			Assert.All(items.Skip(1), item => Assert.True(item.getPositionEnd(Vector3.up).y >= view.x - 5f - 0.01f, item.name));
			Assert.True(items.Last().getPositionEnd(Vector3.up).y >= view.y + 5f);
			// A cap on the live count shows that items behind are destroyed rather than
			// accumulating over 40 units of climb.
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
			// The third argument is precision in decimal places, so the ball must sit within about
			// 0.0005 of y 1.
			Assert.Equal(1f, Ball.transform.position.y, 3);

			play.Do("tap\nwait 0.15");
			Assert.Equal(ColorBall.BallState.Ballistic, Ball.getState());
			// Rigidbody2D rotation grows counter-clockwise, so a value between 1 and 180 degrees
			// is a left turn of less than half a turn.
			Assert.InRange(Ball.mRB.rotation, 1f, 180f);    // turned counter-clockwise
			// Above 1.8 means the tap lifted the ball at least 0.8 from its rest height in 0.15 s.
			Assert.True(Ball.transform.position.y > 1.8f);

			string fallen = play.Do("wait 1.5\nshow");
			Assert.Contains("(hidden)", fallen);
			Assert.Contains("input off, timer off", fallen);
			// A nonzero count of effect balls shows the death burst was spawned.
			Assert.DoesNotContain("effect balls: 0", fallen);
			// Three more seconds lead to the summary; no jump scored anything, so its label reads
			// 0.
			Assert.Contains("text ScoreLabel: 0", play.Do("wait 3\nshow"));
			play.NoExceptions();
		}
	}

	[Fact]
	public void OwnColourPassesAndAnotherColourEndsTheRound()
	{
		using (Play play = StartRound()) {
			ColorObstacle[] pieces = Live<ColorObstacle>();
			// First throws if nothing matches, so the test relies on the seed-7 layout having a
			// piece of the ball's colour and one of another colour.
			ColorObstacle same = pieces.First(p => p.colorType == Ball.colorType);
			Ball.teleport(same.transform.position);
			// 0.05 s is long enough for one contact to be handled but too short for the ball to
			// drift off the piece.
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
			// At least 32 fused effect objects, the same count the explosion at the end of the
			// star test spawns with a scale of its own.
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
			// 1.35 below the star is close enough that a single tap reaches it within the 0.3 s
			// wait.
			PlaceBall(star.transform.position.y - 1.35f);
			string scored = play.Do("tap\nwait 0.3\nshow");
			// Two spaces separate score and stars in the shown text.
			Assert.Contains("score: 1  stars: 1", scored);
			Assert.Contains("text Score: 1", scored);
			Assert.Contains("effect balls: 8", scored);
			// The burst spreads: the balls' velocities do not lie on one line.
			Vector3[] v = FX.instance.GetComponentsInChildren<Rigidbody>().Select(b => b.velocity).ToArray();
			// The cross product of (a - v0) and (v1 - v0) is zero only when a lies on the line
			// through v0 and v1; if every velocity lay on one line, no a would pass the 1.0 bound.
			Assert.Contains(v, a => Vector3.Cross(a - v[0], v[1] - v[0]).magnitude > 1f);
			Assert.True(Game.audioModel.collectStar.isPlaying);
			// The star is used up, so a second pass cannot score it again.
			Assert.False(star.isAvailable());

			Collectible switcher = Live<Collectible>().First(c => c.type == Collectible.Type.ColorSwitch);
			ColorModel.Preset before = Ball.colorType;
			PlaceBall(switcher.transform.position.y - 1.35f);
			play.Do("tap\nwait 0.3");
			Assert.True(Ball.gameObject.activeSelf);
			Assert.NotEqual(before, Ball.colorType);
			// The obstacle checked is the first live item above the switcher that has colour
			// pieces; the ball's new colour must be one of that item's piece colours.
			LevelItem next = Live<LevelItem>().First(i => i.transform.position.y > switcher.transform.position.y && i.GetComponentInChildren<ColorObstacle>() != null);
			Assert.Contains(Ball.colorType, next.GetComponentsInChildren<ColorObstacle>().Select(p => p.colorType));
			// Stars collected during the round are not yet in the balance; the summary test shows
			// them added only after death.
			Assert.Equal(balanceBefore, Inventory.Instance.getCurrency(Inventory.Currency.Stars));
			// An explosion with a scale of its own gives every ball that scale.
			FX.instance.explodeEffect.spawnBalls(Vector3.zero, true, true, 0.3f);
			// All 32 balls must carry the given 0.3 scale, compared exactly.
			Assert.Equal(32, FX.instance.GetComponentsInChildren<Rigidbody>().Count(b => b.transform.localScale.x == 0.3f));
			play.NoExceptions();
		}
	}

	[Fact]
	public void ContinueWithAVideoOnceThenTheRoundEnds()
	{
		using (Play play = StartRound()) {
			// Taken before dying so that only the video shown by Continue is counted.
			int videos = MoPub.ShownAds.Count;
			// Score 5 gets an offer, while NoThanks... shows 4 gets none, so the offer starts
			// somewhere above 4.
			Game.game.score = 5;    // as after five stars: enough to be offered a continue
			Die(play);
			string offer = play.Do("show");
			Assert.Contains("text ContinueCountdown: ", offer);
			Assert.Contains("Continue, NoThanks", offer);

			// Continue shows exactly one video, counted after one second.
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
			// NoThanks goes to the summary with the score unchanged.
			Assert.Contains("text ScoreLabel: 6", play.Do("press NoThanks\nwait 3\nshow"));

			// Below the minimum score there is no offer.
			play.Do("press Restart\nwait 1");
			Game.game.score = 4;
			Die(play);
			Assert.Contains("text ScoreLabel: 4", play.Do("wait 0.5\nshow"));

			// Once ads are paid off, Continue is still offered at score 7 but shows no video, and
			// the ball is back after 2.2 s.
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
			// Setting stars directly stands for three stars collected in the round; they are added
			// to the balance when the summary opens.
			Game.game.stars = 3;
			Die(play);
			string summary = play.Do("wait 2\nshow");
			Assert.Contains("text ScoreLabel: 3", summary);
			Assert.Contains("text BestLabel: 3", summary);
			Assert.Contains("text StarsLabel: " + (balance + 3), summary);
			Assert.Equal(3f, ProgressModel.Instance.getTopScore(AppModel.Mode.ClassicEndless));
			Assert.Equal(balance + 3, Inventory.Instance.getCurrency(Inventory.Currency.Stars));
			// The count starts from zero because each Play starts from fresh saved data.
			Assert.Equal(1, AchieveStats.Instance.getInt("GamePlayed", 0));

			play.Do("press Video\nwait 3");
			// The Video button adds 30 stars: balance plus 3 from the round becomes balance plus
			// 33, and the button is then removed.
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
			// The second item (index 1 above the start) begins at least 4 units up, leaving room
			// above the resting ball; 0.01 absorbs float error.
			Assert.True(Live<LevelItem>()[1].getPositionStart(Vector3.up).y >= 4f - 0.01f);

			Die(play);
			string best = play.Do("wait 2\nshow");
			// The best of 3 is kept, since the new round scored 0.
			Assert.Contains("text BestLabel: 3", best);
			Assert.Contains("scene: switchHomeScene", play.Do("press Exit\nwait 1.5\nshow"));
			// Two rounds played, counted across the restart and the exit home.
			Assert.Equal(2, AchieveStats.Instance.getInt("GamePlayed", 0));
			play.NoExceptions();
		}
	}

	[Fact]
	public void PauseButtonBackKeyAndBackgroundPauseTheRound()
	{
		using (Play play = StartRound()) {
			// The tap first sets the ball moving, so a frozen position shows that the pause stops
			// motion, not just input.
			play.Do("tap\nwait 0.1");
			string paused = play.Do("press Pause\nwait 0.5\nshow");
			Assert.Contains("dialogs: PauseMenu", paused);
			Assert.Contains("input off, timer off, paused: level, player", paused);
			float y = Ball.transform.position.y;
			play.Do("wait 1\ntap");
			// Exact equality holds because nothing moves the ball while the level and player are
			// paused, and the tap is ignored.
			Assert.Equal(y, Ball.transform.position.y);

			// Resume restores time and input once the menu is gone.
			Assert.Contains("paused: level, player", play.Do("press Resume\nwait 0.2\nshow"));
			string resumed = play.Do("wait 0.5\nshow");
			Assert.Contains("dialogs: (none)", resumed);
			Assert.Contains("input on, timer on, paused: none", resumed);

			// The back key opens the pause menu in a running round and closes it again when the
			// menu is open.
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

	[Fact]
	public void RolledScoreShowsOnTheDigitSpritesAndANegativeDeltaHasNoPlus()
	{
		using (Play play = StartRound()) {
			GameTimerView timer = Game.timerView;
			timer.animateScoreCollect = true;
			// Ten plain sprites stand for digits 0 to 9 by index, and three images made under the
			// score parent take their place on screen.
			timer.digitSprites = Enumerable.Range(0, 10).Select(d => new Sprite()).ToArray();
			timer.scoreSprites = Enumerable.Range(0, 3).Select(d => UiKit.Node(timer.scoreSpriteParent.transform, "Digit" + d).AddComponent<UnityEngine.UI.Image>()).ToArray();
			// An animated roll to 7; half a second is enough for it to settle on the final digit.
			timer.setScore(7f, true);
			play.Do("wait 0.5");
			Assert.Same(timer.digitSprites[7], timer.scoreSprites[0].sprite);

			timer.spawnScoreDeltaEffect(-30f, Vector3.zero);
			string shown = play.Do("wait 0.3\nshow");
			// The delta label shows the sign once: a negative delta adds no plus in front of its
			// minus.
			Assert.Contains(": -30", shown);
			Assert.DoesNotContain("+-30", shown);
			play.NoExceptions();
		}
	}

	[Fact]
	public void PowerMeterReturnsToThreeStepsAndResetStopsARunningFill()
	{
		// A bare Play with no round: the meter is built from hand-made nodes, and every field it
		// uses is set first so it has no null to hit.
		using (Play play = new Play()) {
			GameObject go = UiKit.Node(null, "Power");
			GameTimerViewPhoenix meter = go.AddComponent<GameTimerViewPhoenix>();
			meter.pip1 = (RectTransform)UiKit.Node(go.transform, "Pip1").transform;
			meter.pip2 = (RectTransform)UiKit.Node(go.transform, "Pip2").transform;
			meter.powerSlider = UiKit.Node(go.transform, "Slider").AddComponent<UnityEngine.UI.Image>();
			meter.phoenixActive = UiKit.Node(go.transform, "Active").AddComponent<UnityEngine.UI.Image>();
			meter.collectFlashPulse = UiKit.Node(go.transform, "Flash").AddComponent<AnimAutoPulse>();
			meter.collectFlashPulse.sprites = new SpriteRenderer[0];
			meter.collectFlashPulse.graphics = new UnityEngine.UI.Graphic[0];
			meter.sliderIcon = UiKit.Node(go.transform, "Icon").transform;
			meter.outerParent = (RectTransform)go.transform;
			meter.sliderHeightMax = 300f;
			meter.sliderHeightMax_1Ball = 100f;
			meter.iconPosMax = new Vector3(0, 100, 0);

			meter.configureSteps(1);
			// Going to one step and back to three restores the full meter: both pips shown, the
			// outer size 150 by 150 and the height maximum back at the 300 set above.
			meter.configureSteps(3);
			Assert.True(meter.pip1.gameObject.activeSelf && meter.pip2.gameObject.activeSelf);
			Assert.Equal(new Vector2(150, 150), meter.outerParent.sizeDelta);
			Assert.Equal(300f, meter.sliderHeightMax);

			// An animated fill to full power would move the icon towards iconPosMax (y 100); reset
			// 0.1 s later must stop it, so after 0.6 s the icon is still at y 0.
			meter.setPower(1f, true);
			play.Do("wait 0.1");
			meter.reset();
			play.Do("wait 0.6");
			Assert.Equal(0f, meter.sliderIcon.localPosition.y);
			play.NoExceptions();
		}
	}

	[Fact]
	public void ReboundGoalsBeyondTheTargetsAreIgnoredAndARestoredHitShowsAtHitScale()
	{
		using (Play play = new Play()) {
			GameTimerViewRebound view = new GameObject("Rebound").AddComponent<GameTimerViewRebound>();
			// Two ball images per side while three win colours are shown, so index 2 has no slot
			// on either side.
			UnityEngine.UI.Image[] Balls() { return Enumerable.Range(0, 2).Select(i => new GameObject("Ball" + i).AddComponent<UnityEngine.UI.Image>()).ToArray(); }
			view.scoreTargetPlayerLeft = Balls();
			view.scoreTargetPlayerRight = Balls();
			// The player and AI targets reuse the left images' objects, so the scale checked on
			// scoreTargetPlayer[0] is that of the left ball 0.
			view.scoreTargetPlayer = view.scoreTargetPlayerLeft.Select(i => i.gameObject).ToArray();
			view.scoreTargetAILeft = Balls();
			view.scoreTargetAIRight = Balls();
			view.scoreTargetAI = view.scoreTargetAILeft.Select(i => i.gameObject).ToArray();
			view.scoreHighlightMiss = new GameObject("Miss");

			ColorModel.Preset[] colors = { ColorModel.Preset.Blue, ColorModel.Preset.Gold, ColorModel.Preset.Blue };
			view.show(colors);
			view.setHit(0, true, false, Color.white);
			Assert.Equal(Vector3.one * view.ballScaleHit, view.scoreTargetPlayer[0].transform.localScale);

			// Three win colors, two balls a side: the third slot has no ball to show.
			view.setHit(2, true, true, Color.white);
			view.setHit(0, false, true, Color.white);
			view.showNonScoringHit(2, true, Color.white);
			view.showNonScoringHit(0, false, Color.white);
		}
	}

	[Fact]
	public void ObstaclePartsTakeTheRandomizersShadowAndATiersRandomValue()
	{
		using (Play play = StartRound()) {
			GameObject parent = new GameObject("Parent");
			// Components added to an inactive object get no Awake or OnEnable until it is
			// activated, so the randomizer first runs once its sprite lists and the shadow child
			// exist.
			parent.SetActive(false);
			parent.AddComponent<SpriteRenderer>();
			ObstacleSpriteRandomizer rand = parent.AddComponent<ObstacleSpriteRandomizer>();
			rand.sprites = new[] { new Sprite() };
			rand.shadowSprites = new[] { new Sprite() };
			GameObject shadow = new GameObject("Shadow");
			shadow.transform.SetParent(parent.transform, false);
			shadow.AddComponent<SpriteRenderer>();
			shadow.AddComponent<ObstacleShadowMover>();
			parent.SetActive(true);

			// The tier's random value picks the cycle time between the tier's two bounds.
			GameObject obstacle = new GameObject("Obstacle");
			LevelItem item = obstacle.AddComponent<LevelItem>();
			ObstacleAnimBase anim = obstacle.AddComponent<ObstacleAnimBase>();
			anim.cycleTimeMed = new Vector2(1, 3);
			// Tier 1 with random value 0.5 uses cycleTimeMed (1, 3): halfway between the bounds
			// gives the 2 read back from the private field.
			item.setDifficultyTier(1, 0.5f);
			play.Do("wait 0.1");
			Assert.Same(rand.shadowSprites[0], shadow.GetComponent<SpriteRenderer>().sprite);
			Assert.Equal(2f, typeof(ObstacleAnimBase).GetField("cycleTime", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(anim));
			play.NoExceptions();
		}
	}

	[Fact]
	public void CollectibleWithoutItemOrSpriteEnablesOutOfItsModeAndTakesAnOverride()
	{
		using (Play play = StartRound()) {
			GameObject go = new GameObject("Spawner");
			// The collectible is also built inactive, so its particle list and spawn mode are set
			// before it enables; NotEndless while in an endless round, with no item or sprite,
			// must not throw.
			go.SetActive(false);
			Collectible spawner = go.AddComponent<Collectible>();
			spawner.activeParticles = new ParticleSystem[0];
			spawner.spawnMode = Collectible.SpawnMode.NotEndless;
			go.SetActive(true);
			play.NoExceptions();

			spawner.item = new GameObject("Item");
			GameObject other = new GameObject("Other");
			// The override is accepted once an item exists and is kept in itemOverride.
			Assert.True(spawner.setOverrideItem(other));
			Assert.Same(other, spawner.itemOverride);
		}
	}

	[Fact]
	public void EndlessPickLogsAnObstacleSkippedForTheBlockedColour()
	{
		using (Play play = StartRound()) {
			var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
			LevelLayoutModel model = LevelLayoutModel.Instance;
			var obstacles = (System.Collections.Generic.List<LevelItem>)typeof(LevelLayoutModel).GetField("sortedObstacles", flags).GetValue(model);
			// Private fields are read by reflection; the blocked colour is picked to differ from
			// the last switcher colour, Pink unless that was Pink, then Blue.
			ColorModel.Preset last = (ColorModel.Preset)typeof(LevelLayoutModel).GetField("lastSwitcher", flags).GetValue(model);
			ColorModel.Preset blocked = last == ColorModel.Preset.Pink ? ColorModel.Preset.Blue : ColorModel.Preset.Pink;
			// Every obstacle now demands the blocked colour and that colour is blocked, so
			// randomObstacle(0) has nothing left to pick and returns null.
			obstacles.ForEach(o => o.endlessForceSwitch = blocked);
			model.blockItemsWithColor(blocked);
			System.IO.TextWriter console = System.Console.Out;
			System.IO.StringWriter log = new System.IO.StringWriter();
			// Console output is captured to find the skip message, and restored in finally so that
			// a throw cannot leave later tests writing into the StringWriter.
			System.Console.SetOut(log);
			try {
				Assert.Null(typeof(LevelLayoutModel).GetMethod("randomObstacle", flags).Invoke(model, new object[] { 0 }));
			} finally {
				System.Console.SetOut(console);
			}
			Assert.Contains("due to color " + blocked, log.ToString());
		}
	}

	[Fact]
	public void SummarySaveTakesNoSecondTap()
	{
		using (Play play = StartRound()) {
			Die(play);
			play.Do("wait 1");
			// saveGame is called directly once the summary is up; after it, the Exit press leaves
			// the scene on the game scene within 1.5 s.
			Object.FindObjectOfType<GameSummaryViewColorSwitch>().saveGame();
			Assert.Contains("scene: Scenes/switchGameScene", play.Do("press Exit\nwait 1.5\nshow"));
			play.NoExceptions();
		}
	}

	[Fact]
	public void ObstacleAnimationsRunOnTheirOwnChannelAndSettings()
	{
		using (Play play = StartRound()) {
			// A chaser around the jumping ball pushes a body facing left (90 degrees) along its own up.
			Rigidbody2D body = new GameObject("Body").AddComponent<Rigidbody2D>();
			body.isKinematic = true;
			// Rigidbody2D rotation is counter-clockwise, so at 90 degrees the body's own up points
			// along -x; a push along it moves the body left, hence x below -0.1.
			body.rotation = 90f;
			GameObject chaser = new GameObject("Chaser");
			chaser.transform.position = Ball.transform.position;
			// A trigger radius of 3 around the ball's start keeps the ball inside it for the short
			// jump.
			chaser.AddComponent<CircleCollider2D>().radius = 3f;
			chaser.GetComponent<CircleCollider2D>().isTrigger = true;
			ObstacleAnimChase chase = chaser.AddComponent<ObstacleAnimChase>();
			chase.moveUpOnly = true;
			// On the UI channel the chase keeps running while the level is paused, which the check
			// after Pause relies on.
			chase.timeChannel = TimeModel.Channel.UI;
			chase.controlRB = body;
			// A spinner at the scene root, a fading flip, a colour cycle shifted back a whole round.
			new GameObject("Spinner").AddComponent<Rigidbody2D>().gameObject.AddComponent<ObstacleAnimSpin>();
			GameObject flip = new GameObject("Flip");
			SpriteRenderer flipSprite = new GameObject("Shade").AddComponent<SpriteRenderer>();
			flipSprite.transform.SetParent(flip.transform, false);
			flip.AddComponent<ObstacleAnimFlip>();
			ColorObstacle piece = new GameObject("Piece").AddComponent<ColorObstacle>();
			ObstacleAnimColorCycle cycle = new GameObject("Cycle").AddComponent<ObstacleAnimColorCycle>();
			cycle.colors = new[] { ColorModel.Preset.Blue, ColorModel.Preset.Gold, ColorModel.Preset.Pink };
			cycle.cycleTimeOffset = 0.5f;
			// An offset of -3 over three colours is a whole round back, so it leaves the target's
			// place in the cycle where it was.
			cycle.targets = new[] { new ColorCycleTarget { obstacle = piece, offset = -3 } };
			play.Do("tap\nwait 0.3");
			float x = body.position.x;
			Assert.True(x < -0.1f, "body at " + body.position);
			Assert.True(flipSprite.color.a < 0.9f, "alpha " + flipSprite.color.a);
			Assert.Equal(ColorModel.Preset.Pink, piece.colorType);
			// The pause ends the chase; on UI time the body goes back to its leash point.
			play.Do("press Pause\nwait 0.2");
			// The body moving back right by more than 0.05 shows it heads to its leash point once
			// the chase ends.
			Assert.True(body.position.x > x + 0.05f, "body at " + body.position);
			play.NoExceptions();
		}
	}

	[Fact]
	public void AutoAnimationsRunOnTheirOwnChannelAndSettings()
	{
		using (Play play = StartRound()) {
			// Oscillation when spinActive is off, and the default spin range is half a turn.
			AnimAutoSpin spin = new GameObject("Spin").AddComponent<AnimAutoSpin>();
			spin.spinActive = false;
			spin.spinSpeed = new Vector3(0, 0, 360);
			// With spinActive off the object swings within animMax (90 degrees on z) at 360
			// degrees a second, so after 0.25 s its angle lies between 10 and 40.
			spin.animMax = new Vector3(0, 0, 90);
			AnimAutoMoveScaleSpin turn = new GameObject("Turn").AddComponent<AnimAutoMoveScaleSpin>();
			turn.moveActive = turn.scaleActive = false;
			play.Do("wait 0.25");
			Assert.InRange(spin.transform.localEulerAngles.z, 10f, 40f);
			// Only the spin runs on this one; a quaternion w of cos(θ/2) below 0.95 means a turn
			// of more than about 36 degrees.
			Assert.True(turn.transform.localRotation.w < 0.95f, "rotation " + turn.transform.localRotation);

			// With the level paused, a pulse and a colour cycle on UI time still run.
			play.Do("press Pause\nwait 0.5");
			AnimAutoPulse pulse = new GameObject("Pulse").AddComponent<AnimAutoPulse>();
			pulse.sprites = new SpriteRenderer[0];
			pulse.graphics = new UnityEngine.UI.Graphic[0];
			// The pulse scales between 1 and 2 on UI time while the level is paused; about 0.55 s
			// in, it is between 1.4 and 1.7.
			pulse.scaleMinMax = new Vector2(1, 2);
			pulse.timeChannel = TimeModel.Channel.UI;
			pulse.play();
			AnimAutoColorCycle colors = new GameObject("Colors").AddComponent<AnimAutoColorCycle>();
			colors.sprites = new[] { colors.gameObject.AddComponent<SpriteRenderer>() };
			colors.colors = new[] { Color.red, Color.green, Color.black };
			// startIndex 1 starts the cycle on green; after a reset it shows green at once and
			// black, the third colour, 0.45 s later.
			colors.startIndex = 1;
			colors.timeChannel = TimeModel.Channel.UI;
			// Reset, a cycle from its second colour shows that colour, then the third.
			play.Do("wait 0.1");
			colors.reset();
			play.Do("wait 0.05");
			Assert.Equal(Color.green, colors.sprites[0].color);
			play.Do("wait 0.4");
			Assert.Equal(Color.black, colors.sprites[0].color);
			Assert.InRange(pulse.transform.localScale.x, 1.4f, 1.7f);
			// Global time: a reset with its start offset past the blend keeps playing.
			colors.useGlobalTime = true;
			colors.reset();
			play.Do("wait 0.1");
			Assert.True(colors.playing);
			play.NoExceptions();
		}
	}

	[Fact]
	public void BackAfterTheRoundEndedResumesNothingARestartContinuesFromTheStartAndAnUnplayedModeRunsOnACopy()
	{
		using (Play play = StartRound()) {
			PlaceBall(30f);
			Die(play);
			// After the round has ended, the back key opens nothing that brings input or time
			// back.
			Assert.Contains("input off, timer off", play.Do("wait 1\nkey escape\nwait 1\nshow"));

			// Restarted with the same ball: a continue puts it back near the start, not up where it died.
			play.Do("press Restart\nwait 1");
			Game.game.score = 5;
			Die(play);
			play.Do("press Continue\nwait 3.5");
			// Same rule as the first continue: back at 1.2, not near the 30 where the ball was
			// placed before the restart.
			Assert.Equal(1.2f, Ball.transform.position.y, 2);

			// Pause, go home, then pick Phoenix endless: that round runs on a copy, with the first
			// mode controller kept inactive.
			play.Do("press Pause\npress PauseHome\nwait 1.5\npress Endless\nwait 1\npress PhoenixEndless\nwait 1");
			Assert.NotSame(Game.allModeControllers[0], Game.activeMode);
			Assert.False(Game.allModeControllers[0].gameObject.activeSelf);
			play.NoExceptions();
		}
	}
}
