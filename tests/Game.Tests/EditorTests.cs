using System.IO;
using System.Linq;
using Tether;
using UnityEngine;
using Xunit;

/// <summary>
/// The level editor's physics test scene (home's Test button, Sandbox) and the editor's calls.
/// </summary>
public class EditorTests
{
	static Play StartTest()
	{
		Play play = new Play(AppModel.Environment.Sandbox);
		play.Do("wait 1.5\npress CloseTutorial\npress Test\nwait 2.5");
		return play;
	}

	static TestControllerColorSwitch Test { get { return TestControllerColorSwitch.instance; } }
	static ColorBall Ball { get { return Test.activeMode.activeBall; } }
	static LevelEditorController Editor { get { return Test.obstacleParent.GetComponent<LevelEditorController>(); } }
	static LevelEditorOrganizer Organizer { get { return LevelEditorOrganizer.Instance; } }

	static T Item<T>(string name, int nth = 0) where T : Component
	{
		return Organizer.GetComponentsInChildren<T>().Where(c => c.name.StartsWith(name)).ElementAt(nth);
	}

	/// <summary>The resting ball 1.35 below y, then a tap: it reaches y about 0.3 s later.</summary>
	static string TapUpTo(Play play, float y)
	{
		Ball.teleport(new Vector3(0, y - 1.35f, 0));
		Test.gameCamera.snapToPosition(Ball.transform.position);
		return play.Do("tap\nwait 0.3\nshow");
	}

	[Fact]
	public void TestButtonPlaysTheEditorsLevelInItsModeAndStartsTheRunAgainAfterAFallOrTheGoal()
	{
		using (Play play = StartTest()) {
			string shown = play.Show();
			Assert.Contains("scene: switchPhysicsTestScene", shown);
			Assert.Equal(AppModel.Mode.ClassicChallenge, AppModel.ActiveMode);
			Assert.Contains("ball: (0.00, 1.00) colour ", shown);
			// Stacked by the classic mode's layout: stars inside the next obstacle.
			Assert.Contains("items: Start@2.0, Star@7.0, CircleObstacle@7.0, Switch4@11.0, Star@14.0, BarObstacle@14.0, Switch3@17.0, CrossObstacle@20.5, End@25.0", shown);
			Assert.True(Test.activeMode.gameObject.activeSelf);
			Assert.Single(Test.allModeControllers, m => m.gameObject.activeSelf);

			Assert.Contains("state Ballistic", play.Do("tap\nwait 0.2\ntap\nwait 0.1\nshow"));
			// Untapped, it falls onto the bottom kill edge: explosion, then the run starts again.
			Assert.Contains("(hidden)", play.Do("wait 1.2\nshow"));
			play.Do("wait 1.3");
			Assert.Contains("ball: (0.00, 1.00)", play.Show());

			// Crossing the end goal finishes the run without an explosion, and it starts again.
			string done = TapUpTo(play, Item<Transform>("FinishLine").position.y);
			Assert.Contains("(hidden)", done);
			Assert.Contains("input off", done);
			Assert.Contains("effect balls: 0", done);
			Assert.Contains("state Resting", play.Do("wait 1.2\nshow"));
			play.NoExceptions();
		}
	}

	[Fact]
	public void PauseMenuStopsTheRunUntilResumedAndLeadsHome()
	{
		using (Play play = StartTest()) {
			string paused = play.Do("press Pause\nwait 0.5\nshow");
			Assert.Contains("dialogs: PauseMenu", paused);
			Assert.Contains("input off, timer off, paused: level, player", paused);
			Assert.Contains("state Resting", play.Do("tap\nwait 0.3\nshow"));
			Assert.Contains("input on, timer on, paused: none", play.Do("press Resume\nwait 0.5\nshow"));
			Assert.Contains("state Ballistic", play.Do("tap\nwait 0.1\nshow"));
			play.Do("press Pause\nwait 0.5\npress PauseHome\nwait 2");
			Assert.Contains("scene: switchHomeScene", play.Show());
			Assert.False(TimeModel.Instance.isPaused(TimeModel.Channel.Level) || TimeModel.Instance.isPaused(TimeModel.Channel.Player));
			play.NoExceptions();
		}
	}

	[Fact]
	public void OrganizerSpawnsCatalogPrefabsCountsCatalogsAndWalksItsChildren()
	{
		using (Play play = StartTest()) {
			Editor.clearLayout(true);
			var entries = LevelLayoutLoader.Instance.loadObstacles(new TextAsset(
				"{\"obstacles\":[{\"name\":\"Start\"},{\"name\":\"Switch4\"},{\"name\":\"NoSuchThing\"},{\"name\":\"gap-big\",\"pos\":[1,40,0]},{\"name\":\"Star\"},{\"name\":\"Switch3\",\"speed\":2},{\"name\":\"End\"}]}"));
			Assert.Equal(new[] { "NoSuchThing" }, Organizer.spawnObstacles(entries));
			LevelItem[] items = Organizer.GetComponentsInChildren<LevelItem>();
			Assert.Equal(new[] { "Start", "Switch4", "gap-big", "Star", "Switch3", "End" }, items.Select(i => i.spawnName));
			Assert.Equal(2f, items[4].speed);
			Assert.Equal(40f, items[2].transform.position.y);

			ObstacleCatalog[] catalogs = Organizer.catalogs;
			Assert.Equal(catalogs.Sum(c => c.countGaps()), Organizer.countGaps());
			Assert.Equal(catalogs.Sum(c => c.countObstacles()), Organizer.countObstacles());

			Assert.Same(items[0], Organizer.getNextItem(null));
			Assert.Same(items[3], Organizer.getNextItem(items[2]));
			Assert.Null(Organizer.getNextItem(items[5]));
			Assert.Same(items[1], Organizer.getNextSwitcher(null));
			Assert.Same(items[4], Organizer.getNextSwitcher(items[1]));
			Assert.Null(Organizer.getNextSwitcher(items[4]));

			// The stacking layout places items itself; a grid keeps each where the file put it and
			// asks the editor to save positions.
			Assert.False(Organizer.forceSavePos());
			Organizer.reflowLevel();
			Assert.Equal(7.5f, items[2].transform.position.y);
			items[2].transform.position = new Vector3(1, 40, 0);
			Organizer.setExternalLayoutDelegate(new LevelLayoutDelegateGrid());
			Assert.True(Organizer.forceSavePos());
			Assert.Equal(40f, items[2].transform.position.y);

			// A child without a LevelItem is passed over; the items after it still get their range.
			Transform marker = new GameObject("Marker").transform;
			marker.SetParent(Organizer.transform, false);
			marker.SetSiblingIndex(0);
			items[0].setOutOfRange();
			Organizer.updateInRangeObstacles();
			Assert.True(items[0].inRange);
			play.NoExceptions();
		}
	}

	[Fact]
	public void EditorLoadsSavesClearsAndStepsThroughItsModesLevelFiles()
	{
		using (Play play = StartTest()) {
			string folder = Path.Combine(play.Data, "edit");
			Directory.CreateDirectory(folder);
			string file = Path.Combine(folder, "mine.json");
			File.WriteAllText(file, "{\"obstacles\":[{\"name\":\"Start\"},{\"name\":\"CircleObstacle\",\"speed\":0.5,\"difficulty\":1},{\"name\":\"Switch4\"},{\"name\":\"End\"}]}");
			LevelEditorController editor = Editor;
			editor.currentLevelFile = file;
			editor.loadLevelLayout();
			Assert.Equal(new[] { "Start", "CircleObstacle", "Switch4", "End" }, Organizer.GetComponentsInChildren<LevelItem>().Select(i => i.spawnName));
			Assert.Equal(file, editor.currentLevelFile);
			Assert.True(editor.canSaveExistingLayout());

			// Saved back in the loader's format: what changed is kept, and it loads again.
			Item<LevelItem>("CircleObstacle").speed = 1.5f;
			editor.saveLevelLayout(false);
			var saved = LevelLayoutLoader.Instance.loadObstacles(new TextAsset(File.ReadAllText(file)));
			Assert.Equal(new[] { "Start", "CircleObstacle", "Switch4", "End" }, saved.Select(e => e.name));
			Assert.Equal(1.5f, saved[1].speed);
			Assert.Equal(1, saved[1].difficulty);
			Assert.Null(saved[1].pos);
			editor.saveLevelLayout(true);
			Assert.Equal(Path.Combine(folder, "classicchallenge-1.json"), editor.currentLevelFile);
			editor.saveLevelLayout(true);
			Assert.Equal(Path.Combine(folder, "classicchallenge-2.json"), editor.currentLevelFile);
			editor.loadLevelLayout();
			Assert.Equal(1.5f, Item<LevelItem>("CircleObstacle").speed);
			// A grid layout keeps positions, so they are saved too.
			Organizer.setExternalLayoutDelegate(new LevelLayoutDelegateGrid());
			editor.saveLevelLayout(false);
			Assert.Equal(new Vector3(0, 2, 0), LevelLayoutLoader.Instance.loadObstacles(new TextAsset(File.ReadAllText(editor.currentLevelFile)))[0].pos.Value);

			// Clearing keeps start and end unless asked, and drops the file: nothing to save into.
			editor.clearLayout(false);
			Assert.Equal(new[] { "Start", "End" }, Organizer.GetComponentsInChildren<LevelItem>().Select(i => i.spawnName));
			Assert.False(editor.canSaveExistingLayout());
			editor.saveLevelLayout(false);
			Assert.Equal(3, Directory.GetFiles(folder).Length);
			editor.clearLayout(true);
			Assert.Empty(Organizer.GetComponentsInChildren<LevelItem>());

			// A missing file leaves the layout alone.
			editor.currentLevelFile = Path.Combine(folder, "none.json");
			editor.loadLevelLayout();
			Assert.Empty(Organizer.GetComponentsInChildren<LevelItem>());

			// Next and previous step through the classic level files, wrapping at the ends.
			editor.clearLayout(true);
			editor.loadNextLevel();
			Assert.Equal("classic-easy-1", editor.currentLevelFile);
			Assert.True(Organizer.GetComponentsInChildren<LevelItem>().First().isStart);
			editor.loadNextLevel();
			Assert.Equal("classic-easy-2", editor.currentLevelFile);
			editor.loadPrevLevel();
			editor.loadPrevLevel();
			Assert.Equal("classic-hard-2", editor.currentLevelFile);
			editor.loadNextLevel();
			Assert.Equal("classic-easy-1", editor.currentLevelFile);

			// A shipped level is saved as a copy under the data folder, which loads from then on.
			editor.saveLevelLayout(false);
			Assert.Equal(Path.Combine(play.Data, "Levels", "classic-easy-1.json"), editor.currentLevelFile);
			Assert.True(File.Exists(editor.currentLevelFile));
			play.NoExceptions();
		}
	}
}
