using System.Collections.Generic;
using System.Linq;
using Tether;
using UnityEngine;
using Xunit;
using static Play;
using Type = Tether.Collectible.Type;

/// <summary>The Launch and Brick modes from the mode list: sections, bricks, fireball spawners and powerups.</summary>
public class LaunchBrickTests
{
	/// <summary>From the mode list to the level (the levels before it done, so it is open).</summary>
	static Play Level(string mode, int level)
	{
		Play play = new Play();
		if (level > 1) {
			Saved((AppModel.Mode)System.Enum.Parse(typeof(AppModel.Mode), mode), GameModeModel.LevelDifficulty.Easy, Enumerable.Range(0, level - 1).ToArray());
			play.Restart();
		}
		play.Do(ToModes + "press " + mode + "\nwait 1\npress Level" + level + "\nwait 1");
		return play;
	}

	static T[] Live<T>() where T : Component
	{
		return Object.FindObjectsOfType<T>().OrderBy(c => c.transform.position.y).ThenBy(c => c.transform.position.x).ToArray();
	}

	static void Place(float x, float y)
	{
		Ball.teleport(new Vector3(x, y, 0));
	}

	/// <summary>The ball slides up into the brick from just below it.</summary>
	static void Hit(Play play, LevelItemBrick brick)
	{
		Vector3 p = brick.transform.position;
		Place(p.x, p.y - 0.55f);
		Ball.slideTo(Vector3.up);
		play.Do("wait 0.15");
	}

	[Fact]
	public void LaunchSectionBlinksItsStarFasterUntilMissedAndIsConsumedOncePassed()
	{
		using (Play play = Level("Launch", 1)) {
			Assert.Contains("items: Start@2.0, LaunchRing@4.0, Star@8.0, LaunchBars@12.0, Star1@13.5, Star2@16.5, Star3@17.5, LaunchRing@18.0, Star@22.0, End@28.0", play.Show());
			LevelItemLaunch[] sections = Live<LevelItemLaunch>();
			Assert.Equal("Star", sections[0].collectStar.name);
			Assert.Equal(new[] { "Star1", "Star2", "Star3" }, sections[1].collectStars.Select(s => s.name));
			Assert.Equal("LaunchNode(Clone)", sections[0].targetNode.GetChild(0).name);

			// In the first ring: nine dips of the star, each closer to the last, then it is missed.
			Collectible star = sections[0].collectStar;
			Place(0, 4.5f);
			List<int> dips = new List<int>();
			float before = 1, last = 1;
			for (int frame = 0; frame < 200; frame++) {
				EngineLoop.Frame();
				float alpha = star.sprite.color.a;
				if (last < before && last <= alpha && last < 0.5f) {
					dips.Add(frame);
				}
				before = last;
				last = alpha;
			}
			Assert.Equal(9, dips.Count);
			Assert.True(dips[1] - dips[0] > dips[8] - dips[7] + 6, string.Join(",", dips));
			Assert.False(star.isAvailable());
			Assert.False(star.item.activeSelf);

			// Past its target node the ring's pieces switch off, then its obstacles go.
			Place(0, 12.5f);
			play.Do("wait 0.05");
			Assert.All(sections[0].obstacleParent.GetComponentsInChildren<ColorObstacle>(), o => Assert.False(o.enabled || o.GetComponent<Collider2D>().enabled));
			play.Do("wait 0.4");
			Assert.False(sections[0].obstacleParent.activeSelf);
			Assert.True(sections[1].obstacleParent.activeSelf);
			play.NoExceptions();
		}
	}

	[Fact]
	public void TakenStarStopsItsTimerAndAPassedSectionMissesNothing()
	{
		using (Play play = Level("Launch", 1)) {
			LevelItemLaunch[] sections = Live<LevelItemLaunch>();
			// The bars: their row of stars starts blinking; the middle one is taken, then the section is passed.
			Place(0, 12.5f);
			play.Do("wait 0.3");
			Place(0, 16.5f);
			play.Do("wait 0.1");
			Place(0, 18.5f);
			play.Do("wait 1");
			// The last ring's star is taken mid-blink: its alpha stays where it was.
			Collectible star = sections[2].collectStar;
			Place(0, 22f);
			play.Do("wait 0.05");
			float alpha = star.sprite.color.a;
			Assert.Contains("score: 2  stars: 2", play.Do("wait 0.5\nshow"));
			Assert.Equal(alpha, star.sprite.color.a);
			play.Do("wait 3");
			Assert.Equal(new[] { true, false, true }, sections[1].collectStars.Select(s => s.isAvailable()));
			play.NoExceptions();
		}
	}

	[Fact]
	public void BricksTakeTheirEntryAndTheLaunchedBallsHitsUntilTheLastBreaks()
	{
		using (Play play = Level("Brick", 1)) {
			string shown = play.Show();
			Assert.Contains("items: BrickWall@0.0, BrickWall@0.0, Start@2.0, Brick@3.9, Brick@3.9, Brick@3.9, Brick@3.9, Brick@3.9, Brick@4.4, ", shown);
			LevelItemBrick[] bricks = Live<LevelItemBrick>().Where(b => !b.isBoundary).ToArray();
			Assert.Equal(10, bricks.Length);
			Assert.Equal(ColorModel.getColor(ColorModel.Preset.Pink), bricks[0].sprite.color);
			Assert.Equal(ColorModel.Preset.Blue, bricks[9].getColorType());
			Assert.Equal(new[] { Type.BrickPowerupGrow, Type.BrickPowerupFast, Type.BrickPowerupMultiball }, bricks[1].limitPowerupTypes);
			Assert.Equal(new[] { Type.BrickPowerupRocket }, bricks[3].limitPowerupTypes);
			Assert.True(bricks[3].forcePowerup);
			Assert.False(bricks[0].forcePowerup);
			Assert.Null(bricks[0].limitPowerupTypes);

			// The first tap launches the ball sliding; it cracks the brick it meets and bounces off.
			Assert.Contains("state Sliding", play.Do("tap\nwait 0.4\nshow"));
			Assert.Equal("brick-hits-1", bricks[3].sprite.sprite.name);
			Assert.True(Ball.mRB.velocity.y < 0);

			// One contact is one hit (reported as damage and as a brick hit); the third breaks it.
			Hit(play, bricks[2]);
			Assert.Equal("brick-hits-1", bricks[2].sprite.sprite.name);
			Hit(play, bricks[2]);
			Assert.Equal("brick-hits-2", bricks[2].sprite.sprite.name);
			Hit(play, bricks[2]);
			Assert.False(bricks[2].sprite.gameObject.activeSelf);
			// The ball's damage model: two hits a contact, then breaking on contact.
			ObstacleDamageModel damage = Ball.GetComponent<ObstacleDamageModel>();
			damage.damage = 2;
			Hit(play, bricks[4]);
			Assert.Equal("brick-hits-2", bricks[4].sprite.sprite.name);
			damage.killOnContact = true;
			foreach (LevelItemBrick brick in bricks) {
				if (brick.sprite.gameObject.activeSelf) {
					Hit(play, brick);
					Assert.False(brick.sprite.gameObject.activeSelf);
				}
			}
			Assert.Contains("text ResultLabel: COMPLETED", play.Do("wait 3\nshow"));
			play.NoExceptions();
		}
	}

	[Fact]
	public void BoundaryBricksTurnTheBallAndNeverBreak()
	{
		using (Play play = Level("Brick", 1)) {
			LevelItemBrick wall = Live<LevelItemBrick>().First(b => b.isBoundary && b.transform.position.x < 0);
			Ball.GetComponent<ObstacleDamageModel>().killOnContact = true;
			for (int i = 0; i < 4; i++) {
				Place(-2.4f, 1f);
				Ball.slideTo(Vector3.left);
				play.Do("wait 0.1");
				Assert.True(Ball.mRB.velocity.x > 0);
			}
			Assert.True(wall.sprite.gameObject.activeSelf);
			Assert.False(wall.addHit(true, 10));
			play.NoExceptions();
		}
	}

	[Fact]
	public void BallDrivenIntoBothBrickRowsAtOnceStaysInsideTheWalls()
	{
		using (Play play = Level("Brick", 1)) {
			play.Do("tap\nwait 0.1");
			// Through the gap of a broken brick in the lower row (y 3.9) up into the row above (y 4.4).
			Live<LevelItemBrick>().Where(b => !b.isBoundary).ElementAt(2).forceKill();
			Place(-0.36f, 3.19f);
			Ball.slideTo(new Vector3(1f, 1f, 0).normalized);
			for (int frame = 0; frame < 240; frame++) {
				EngineLoop.Frame();
				Vector3 p = Ball.transform.position;
				// The side walls' inner faces are at x -2.8 and 2.8, the top wall's at y 5.
				Assert.True(p.x > -2.8f && p.x < 2.8f && p.y < 5f, "ball at " + p);
			}
			play.NoExceptions();
		}
	}

	[Fact]
	public void BrokenBrickLeavesItsPowerupForTheBallToCollect()
	{
		using (Play play = Level("Brick", 1)) {
			LevelItemBrick[] bricks = Live<LevelItemBrick>().Where(b => !b.isBoundary).ToArray();
			play.Do("tap\nwait 0.1");
			Ball.GetComponent<ObstacleDamageModel>().killOnContact = true;
			Hit(play, bricks[3]);
			CollectiblePowerup rocket = Live<CollectiblePowerup>().Single();
			Assert.Equal(Type.BrickPowerupRocket, rocket.type);
			Assert.Equal("BrickPowerupRocket", rocket.sprite.sprite.name);
			Assert.Equal(bricks[3].transform.position, rocket.transform.position);
			Assert.True(rocket.isAvailable());
			// Collected like any collectible: consumed and hidden.
			Place(rocket.transform.position.x, rocket.transform.position.y);
			play.Do("wait 0.05");
			Assert.False(rocket.isAvailable());
			Assert.False(rocket.item.activeSelf);

			Hit(play, bricks[1]);
			CollectiblePowerup other = Live<CollectiblePowerup>().Single(p => p.isAvailable());
			Assert.Contains(other.type, bricks[1].limitPowerupTypes);
			Assert.Equal(other.type.ToString(), other.sprite.sprite.name);
			// Bricks that do not force one leave nothing (the chance is 0).
			Hit(play, bricks[0]);
			Assert.Single(Live<CollectiblePowerup>(), p => p.isAvailable());
			play.NoExceptions();
		}
	}

	class Shots : IBallisticSpawnerDelegate
	{
		public List<GameObject> Items = new List<GameObject>();
		public List<Vector3> From = new List<Vector3>();
		public List<float> Speeds = new List<float>();
		public List<Vector2> Dirs = new List<Vector2>();

		public void itemSpawned(BallisticSpawner spawner, GameObject item)
		{
			Items.Add(item);
			From.Add(item.transform.position);
			Speeds.Add(item.GetComponent<Rigidbody2D>().velocity.magnitude);
			Dirs.Add(item.GetComponent<Rigidbody2D>().velocity);
		}
	}

	[Fact]
	public void SpawnerFiresPooledFireballsInFromTheSidesFasterWhileTheCameraClimbs()
	{
		using (Play play = Level("Launch", 2)) {
			BallisticSpawner spawner = Live<BallisticSpawner>().Single();
			Shots shots = new Shots();
			spawner.setDelegate(shots);
			play.Do("wait 1.6");
			Assert.Single(shots.Items);
			// From the circle through the screen corners, 130-160 degrees from the top, at a slow speed.
			Vector3 cam = Game.gameCamera.transform.position;
			Vector2 from = shots.From[0] - new Vector3(cam.x, cam.y, 0);
			Assert.Equal(Mathf.Sqrt(3.25f * 3.25f + 5.77f * 5.77f), from.magnitude, 1);
			Assert.InRange(Mathf.Atan2(Mathf.Abs(from.x), from.y) * Mathf.Rad2Deg, 130f, 160f);
			Assert.InRange(shots.Speeds[0], 8f, 10f);
			// Aimed past the centre: its line crosses the camera's x below the top of the view.
			Assert.InRange(from.y + shots.Dirs[0].y * -from.x / shots.Dirs[0].x, 0f, 5.77f);

			// Taken by the ball, it goes back to the pool and the next shot waits 5 s instead of 2.5.
			SettingsModel.Instance.invincLevel = SettingsModel.InvincibleLevel.On;
			play.Do("wait 0.3");
			Vector3 at = shots.Items[0].transform.position;
			Place(at.x, at.y);
			play.Do("wait 0.05");
			Assert.False(shots.Items[0].activeSelf);
			play.Do("wait 4.5");
			Assert.Single(shots.Items);

			// The camera jumps up: the next shot is fast.
			Place(0, 20.5f);
			Game.gameCamera.snapToPosition(Ball.transform.position);
			play.Do("wait 0.6");
			Assert.Equal(2, shots.Items.Count);
			Assert.InRange(shots.Speeds[1], 10f, 12f);
			Assert.Same(shots.Items[0], shots.Items[1]);

			// A retry pulls every live fireball back and starts the countdown over.
			Assert.True(shots.Items[1].activeSelf);
			Game.restartGame();
			Assert.False(shots.Items[1].activeSelf);
			play.Do("wait 2.3");
			Assert.Equal(2, shots.Items.Count);
			play.Do("wait 0.4");
			Assert.Equal(3, shots.Items.Count);
			play.NoExceptions();
		}
	}

	[Fact]
	public void KickerSendsTheSlidingBallItsWayThoughItIsAlsoAColourPiece()
	{
		using (Play play = Level("Brick", 1)) {
			play.Do("tap\nwait 0.1");
			GameObject kicker = new GameObject("Kicker");
			kicker.transform.position = new Vector3(0, 2.6f, 0);
			kicker.AddComponent<BoxCollider2D>().size = new Vector2(2f, 0.2f);
			kicker.AddComponent<ObstacleForcedBounce>().bounceDirection = new Vector2(1f, 1f);
			kicker.AddComponent<ColorObstacle>().colorType = ColorModel.Preset.None;
			Place(0, 1.6f);
			Ball.slideTo(Vector3.up);
			play.Do("wait 0.15");
			Assert.True(Ball.mRB.velocity.x > 0 && Ball.mRB.velocity.y > 0, Ball.mRB.velocity.ToString());
			play.NoExceptions();
		}
	}
}
