using System.Linq;
using Tether;
using UnityEngine;
using Xunit;
using static Play;
using Diff = GameModeModel.LevelDifficulty;
using Mode = Tether.AppModel.Mode;

/// <summary>
/// The WorldCup (goal) mode from the Sandbox start. Level 1 is tap-hold (KickOff, two players,
/// goal), level 2 drag (a teleport between the players), level 3 tap-hold and sticky (a boost pad
/// between the players, a loose block before the goal).
/// </summary>
public class WorldCupTests
{
	const AppModel.Environment Sandbox = AppModel.Environment.Sandbox;
	static GameModeControllerWorldCup WorldCup { get { return (GameModeControllerWorldCup)GameControllerColorSwitch.instance.activeMode; } }
	static ColorBall Ball { get { return WorldCup.activeBall; } }
	static LineRenderer AimLine { get { return WorldCup.GetComponentInChildren<LineRenderer>(); } }
	static LevelItemWorldCup[] Players { get { return Object.FindObjectsOfType<LevelItemWorldCup>().OrderBy(p => p.transform.position.y).ToArray(); } }
	static Vector3 GoalMouth { get { return Object.FindObjectOfType<TriggerScoreGoal>().transform.position; } }

	/// <summary>From the start through the mode list into level n (the ones before it done).</summary>
	static Play StartLevel(int level, bool closeTutorial = true, Play play = null)
	{
		play = play ?? new Play(Sandbox);
		Saved(Mode.WorldCup, Diff.Easy, Enumerable.Range(0, level - 1).ToArray());
		play.Restart(Sandbox);
		play.Do(ToModes + "press WorldCup\nwait 1\npress Level" + level + "\nwait 1" + (closeTutorial ? "\npress CloseTutorial" : ""));
		return play;
	}

	/// <summary>Waits for the sweeping aim line to point at target (the tap-hold aim).</summary>
	static void AimAt(Play play, Vector3 target)
	{
		for (int i = 0; i < 300; i++) {
			Vector3 from = AimLine.GetPosition(0), dir = AimLine.GetPosition(1) - from;
			if (AimLine.enabled && dir.magnitude > 0.01f && Vector2.Angle(dir, target - from) < 1f) {
				return;
			}
			play.Do("wait 0.016");
		}
		Assert.Fail("the aim never pointed at " + target);
	}

	static void Shoot(Play play, Vector3 target, float hold, float wait = 3f)
	{
		AimAt(play, target);
		play.Do("drag 540 960 540 960 " + hold + "\nwait " + wait);
	}

	[Fact]
	public void LevelStartChainsTheFieldTakesTheStartItemsControlsFramesTheCameraAndTutorsOnce()
	{
		using (Play play = StartLevel(1, false)) {
			string shown = play.Do("show");
			Assert.Contains("dialogs: WorldCupTutorial(Clone)", shown);
			Assert.Contains("items: KickOff@0.0, Player@1.0, Node@6.0, Player@7.0, Node@12.0, Goal@15.0", shown);
			Assert.Contains("aim line: (0.00, 0.00) -> ", shown);
			Assert.Equal(GameModeControllerWorldCup.ControlMode.TapHold, WorldCup.controlMode);
			Assert.False(Ball.shouldStickToObstacles);
			// A field 6 units wide: the camera stands back so the width fills the screen.
			Assert.Equal(-3f / (1080f / 1920f) / Mathf.Tan(30f * Mathf.Deg2Rad), Camera.main.transform.position.z, 2);
			// While the tutorial is up, input does not shoot.
			play.Do("drag 540 960 540 960 0.5\nwait 1");
			Assert.Equal(Vector3.zero, Ball.transform.position);
			Assert.Contains("dialogs: (none)", play.Do("press CloseTutorial\nshow"));

			// Seen once: not again, and each level's start item sets the controls.
			StartLevel(2, false, play);
			shown = play.Do("show");
			Assert.Contains("dialogs: (none)", shown);
			Assert.Contains("items: KickOffDrag@0.0, Player@1.0, Node@6.0, Teleport@11.0, Player@15.0, Node@20.0, Goal@23.0", shown);
			Assert.Equal(GameModeControllerWorldCup.ControlMode.Drag, WorldCup.controlMode);
			Assert.DoesNotContain("aim line", shown);   // drag shows it only while aiming
			StartLevel(3, false, play);
			Assert.Equal(GameModeControllerWorldCup.ControlMode.TapHold, WorldCup.controlMode);
			Assert.True(WorldCup.stickToObstacles && Ball.shouldStickToObstacles);
			play.NoExceptions();
		}
	}

	[Fact]
	public void TapHoldSweepsCyclesThePowerAndRollsTheBallWhileDragShootsLikeASlingshot()
	{
		using (Play play = StartLevel(1)) {
			Vector3 aim = AimLine.GetPosition(1);
			play.Do("wait 0.1");
			Assert.NotEqual(aim, AimLine.GetPosition(1));
			// Holding: the line grows with the power, which rises for 2 s and falls for the next 2.
			Input.SetPointer(true, new Vector2(540, 960));
			float[] lengths = new float[3];
			for (int i = 0; i < 3; i++) {
				play.Do("wait 1");
				lengths[i] = (AimLine.GetPosition(1) - AimLine.GetPosition(0)).magnitude;
			}
			Assert.True(lengths[0] < lengths[1] && lengths[2] < lengths[1], string.Join(", ", lengths));
			Input.SetPointer(false, new Vector2(540, 960));
			play.Do("wait 0.05");
			// Power 0.5 after 3 s: 12.5 units a second along the aim, slowing as it rolls.
			Assert.Equal(ColorBall.BallState.Rolling, Ball.getState());
			Assert.InRange(Ball.mRB.velocity.magnitude, 11f, 12.5f);
			Assert.DoesNotContain("aim line", play.Do("show"));

			StartLevel(2, true, play);
			// Drag down and left: the ball flies up and right at full speed.
			play.Do("drag 540 960 400 700 0.3\nwait 0.05");
			Assert.Equal(ColorBall.BallState.Rolling, Ball.getState());
			Assert.True(Ball.mRB.velocity.x > 2f && Ball.mRB.velocity.y > 5f);
			Assert.InRange(Ball.mRB.velocity.magnitude, 19f, 20f);
			// While it rolls, another drag (that would aim up and left) does nothing.
			play.Do("drag 540 960 700 700 0.2\nwait 0.05");
			Assert.True(Ball.mRB.velocity.x > 2f);
			play.NoExceptions();
		}
	}

	[Fact]
	public void RestingOnAPlayerConsumesItAndAimsAtTheNextElseTheShotFails()
	{
		using (Play play = StartLevel(1)) {
			LevelItemWorldCup[] players = Players;
			Shoot(play, players[0].targetNode.position, 0.5f);
			// Stopped on the node's edge: 0.6 + the ball's 0.25 from its centre.
			Assert.Contains("state Resting\n", play.Do("show"));
			Assert.InRange(Vector3.Distance(Ball.transform.position, players[0].targetNode.position), 0.8f, 0.86f);
			Assert.False(players[0].unusedMarker.activeSelf);
			Assert.Same(players[0], WorldCup.getItemToContinueFrom());
			Assert.Equal(new[] { players[1].targetNode }, ColorSwitchCamera.instance.secondaryTargets);

			Shoot(play, players[1].targetNode.position, 0.5f);
			Assert.Same(players[1], WorldCup.getItemToContinueFrom());
			Assert.Equal(new[] { Object.FindObjectOfType<LevelItemEnd>().finishLine }, ColorSwitchCamera.instance.secondaryTargets);

			// Rolling back onto a player already reached is no failure and keeps the checkpoint.
			Ball.rollTo(Vector3.down, 5.5f);
			play.Do("wait 3");
			Assert.Equal(ColorBall.BallState.Resting, Ball.getState());
			Assert.True(Ball.gameObject.activeSelf);
			Assert.Same(players[1], WorldCup.getItemToContinueFrom());

			// A first shot that rests short of the first player ends the round.
			StartLevel(1, true, play);
			Shoot(play, Players[0].targetNode.position, 0.05f);
			string shown = play.Do("wait 3\nshow");
			Assert.Contains("state Resting (hidden)", shown);
			Assert.Contains("text ResultLabel: FAILED", shown);
			play.NoExceptions();
		}
	}

	[Fact]
	public void BoostPadsSpeedTheBallTeleportsMoveItAndGoalsByBallOrBlockCompleteTheLevel()
	{
		using (Play play = StartLevel(3)) {
			LevelItemWorldCup[] players = Players;
			Shoot(play, players[0].targetNode.position, 0.5f);
			// A tap rolls 4.5 units; the pad halfway raises it to 15 a second and it reaches the next player.
			Shoot(play, players[1].targetNode.position, 0.01f);
			Assert.True(WorldCup.audioModel.ballHitSpeedupTrigger.isPlaying);
			Assert.Same(players[1], WorldCup.getItemToContinueFrom());
			// The ball knocks the block into the goal: the level is complete while the ball is still short of it.
			Shoot(play, GoalMouth, 1f, 0f);
			for (int i = 0; i < 120 && GameControllerColorSwitch.instance.isInputActive(); i++) {
				play.Do("wait 0.016");
			}
			Assert.False(GameControllerColorSwitch.instance.isInputActive());
			Assert.False(Object.FindObjectOfType<PhysicalObstacle>().markScored());
			Assert.True(Ball.transform.position.y < GoalMouth.y - 0.75f, "ball at " + Ball.transform.position);
			Assert.Contains("text ResultLabel: COMPLETED", play.Do("wait 3\nshow"));

			StartLevel(2, true, play);
			play.Do("drag 540 960 540 700 0.3\nwait 1");
			Assert.Same(Players[0], WorldCup.getItemToContinueFrom());
			// From y 5.4 the ball enters the teleport at y 8 and comes out at y 14, still rolling.
			play.Do("drag 540 960 540 700 0.3\nwait 0.3");
			Assert.True(WorldCup.audioModel.ballTeleported.isPlaying);
			Assert.InRange(Ball.transform.position.y, 15f, 20f);
			play.Do("wait 1\ndrag 540 960 540 700 0.3\nwait 0.5");
			Assert.Contains("text ResultLabel: COMPLETED", play.Do("wait 3\nshow"));
			Assert.True(ProgressModel.Instance.getLevelDone(Mode.WorldCup, Diff.Easy, 1));
			play.NoExceptions();
		}
	}

	[Fact]
	public void ContinuePutsTheBallBackOnTheLastPlayerReached()
	{
		using (Play play = StartLevel(1)) {
			LevelItemWorldCup[] players = Players;
			Shoot(play, players[0].targetNode.position, 0.5f);
			// Far off to the right: the shot rests nowhere and the round stops with an offer.
			Shoot(play, players[0].targetNode.position + new Vector3(1.5f, 2.5f, 0), 0.5f);
			string offer = play.Do("wait 2\nshow");
			Assert.Contains("Continue, NoThanks", offer);
			Assert.Contains("(hidden)", offer);
			play.Do("press Continue\nwait 3");
			string back = play.Do("show");
			Assert.Contains("ball: (0.00, 6.00) colour ", back);
			Assert.Contains("state Resting\n", back);
			Assert.Contains("aim line: (0.00, 6.00) -> ", back);
			Assert.Equal(new[] { players[1].targetNode }, ColorSwitchCamera.instance.secondaryTargets);
			// And play goes on from there.
			Shoot(play, players[1].targetNode.position, 0.5f);
			Assert.Same(players[1], WorldCup.getItemToContinueFrom());
			play.NoExceptions();
		}
	}

	[Fact]
	public void ALongerAimLineReachesItsFullLengthAndWithoutOneShotsGoOn()
	{
		using (Play play = StartLevel(1)) {
			// Four points: the last is at the full length, 1 unit while the aim sweeps.
			AimLine.positionCount = 4;
			play.Do("wait 0.05");
			Assert.Equal(1f, (AimLine.GetPosition(3) - AimLine.GetPosition(0)).magnitude, 2);

			// No aim line assigned: aiming and shooting go on without one.
			typeof(GameModeControllerWorldCup).GetField("aimLine", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(WorldCup, null);
			play.Do("drag 540 960 540 960 0.5\nwait 3");
			Assert.True(Ball.transform.position.y > 1f, Ball.transform.position.ToString());
			play.NoExceptions();
		}
	}

	[Fact]
	public void AMoveGivenWhileTheBallIsMovingEndsInTheFirstMovesEndState()
	{
		using (Play play = StartLevel(1)) {
			Vector3 p = Ball.transform.position;
			Ball.moveTo(WorldCup, p + Vector3.up, 0.5f, ColorBall.BallState.Resting);
			Ball.moveTo(WorldCup, p + Vector3.right, 0f);
			play.Do("wait 2");
			Assert.Equal(ColorBall.BallState.Resting, Ball.getState());
			Assert.Equal(p.x + 1f, Ball.transform.position.x, 2);
			play.NoExceptions();
		}
	}
}
