/*
 * Tests achievement stats, the day streak, the award row, analytics sent to Amplitude and Unity
 * Analytics, Tenjin attribution, OneSignal start-up, the credits links and ad clicks. The service
 * classes keep every call in static lists that live across Play sessions. ClearStandIns empties
 * those lists before a test counts entries, because entries from earlier tests would otherwise be
 * counted too. Stats are read through Stat, where -1 means the key is absent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Tether;
using Tether.Achievements;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using UnityAnalytics = UnityEngine.Analytics.Analytics;

public class ServicesTests
{
	/// <summary>The service stand-ins keep what they were given in static lists: empty them first.</summary>
	static void ClearStandIns()
	{
		// Every list that a test in this class counts or compares is emptied here.
		Amplitude.Events.Clear();
		Amplitude.Revenues.Clear();
		UnityAnalytics.CustomEvents.Clear();
		UnityAnalytics.Transactions.Clear();
		Tenjin.Connects.Clear();
		Tenjin.Events.Clear();
		Tenjin.Transactions.Clear();
		OneSignal.InitSettings.Clear();
		Application.OpenedUrls.Clear();
	}

	static int Stat(string key)
	{
		// A default of -1 lets a test tell an absent key from a stored 0.
		return AchieveStats.Instance.getInt(key, -1);
	}

	[Fact]
	public void ARoundAddsToTheStatsKeptAcrossARestartAndResetClearsThem()
	{
		ClearStandIns();
		using (Play play = new Play()) {
			// A round of the classic game: jump a few times, then the ball falls or hits an obstacle.
			play.Do("wait 1.5\npress CloseTutorial\npress Play\nwait 2" + string.Concat(Enumerable.Repeat("\ntap\nwait 0.3", 8)) + "\nwait 6");
			string summary = play.Show();
			Assert.Contains("Restart", summary);
			// The round's score is taken from the dump, so TotalPoints can be compared with it.
			int score = int.Parse(Regex.Match(summary, @"score: (\d+)").Groups[1].Value);
			// Back home: the scene change writes the stats.
			play.Do("press Exit\nwait 1.5");
			// Stats are written when the scene changes, before any restart reads them back.
			Assert.True(File.Exists(Path.Combine(play.Data, "achievestats.json")));

			play.Restart();
			Assert.Equal(new[] { 1, score }, new[] { Stat("GamePlayed"), Stat("TotalPoints") });
			// TimePlayed has to fall between 2 and 10 after a round of a few seconds.
			Assert.InRange(Stat("TimePlayed"), 2, 10);

			// Stats changed on the home screen are written when the app goes to the background.
			AchieveStats.Instance.increment("GamePlayed", 1);
			// Going to the background writes the change. Without pause, the restart would still
			// read 1.
			play.Do("pause\nresume");
			play.Restart();
			Assert.Equal(2, Stat("GamePlayed"));

			// The debug reset on the mode select screen clears them, the file too.
			play.Restart(AppModel.Environment.Sandbox);
			play.Do("wait 1.5\npress Modes\nwait 1.5\npress ResetProgress\npress ConfirmResetAchievements\nwait 1");
			// After the reset the key is absent, not 0.
			Assert.Equal(-1, Stat("GamePlayed"));
			play.Restart();
			// The values stay absent after a restart, so the stored file was cleared as well.
			Assert.Equal(new[] { -1, -1 }, new[] { Stat("TotalPoints"), Stat("TimePlayed") });
			play.NoExceptions();
		}
	}

	[Fact]
	public void HomeCountsConsecutiveDaysPlayed()
	{
		// Days are counted as whole days since the DateTime origin. This is the same number the
		// game stores in LastGameDay.
		int today = (int)(DateTime.Now.Date.Ticks / TimeSpan.TicksPerDay);
		using (Play play = new Play()) {
			// (last day played, streak before, streak after the home screen opens)
			foreach (int[] c in new[] { new[] { today - 1, 4, 5 }, new[] { today - 3, 4, 0 }, new[] { today, 4, 4 } }) {
				AchieveStats.Instance.setValue("LastGameDay", c[0]);
				AchieveStats.Instance.setValue("ConsecGameDays", c[1]);
				// The stats are saved before Restart so the home screen reads these values.
				AchieveStats.Instance.save();
				play.Restart();
				play.Do("wait 1");
				Assert.Equal(c[2], Stat("ConsecGameDays"));
				Assert.Equal(today, Stat("LastGameDay"));
			}
			play.NoExceptions();
		}
	}

	[Fact]
	public void AwardRowShowsTheEntryWithItsProgress()
	{
		using (Play play = new Play()) {
			// The row is built by hand and given a Text to use as its label.
			AchievementAwardRow row = new GameObject("Row", typeof(RectTransform)).AddComponent<AchievementAwardRow>();
			row.label = row.gameObject.AddComponent<Text>();
			Entry entry = new Entry { title = "Veteran", description = "Play 10 games", statKey = "GamePlayed", target = 10 };
			AchieveStats.Instance.setValue("GamePlayed", 3);
			row.show(entry, true);
			// The label is "title - description (value/target)". Here the value is 3 and the
			// target is 10.
			Assert.Equal("Veteran - Play 10 games (3/10)", row.label.text);
			AchieveStats.Instance.setValue("GamePlayed", 10);
			row.show(entry, false);
			// Once the value reaches the target, the count is replaced by "(done)".
			Assert.Equal("Veteran - Play 10 games (done)", row.label.text);
			play.NoExceptions();
		}
	}

	[Fact]
	public void AnalyticsSendsEveryOverloadAtTheTrackedLevelAndRevenue()
	{
		ClearStandIns();
		using (Play play = new Play()) {
			// The home screen's first event initialises tracking.
			Assert.Equal(true, Amplitude.Events.Single(e => e.name == "HomeLogin").properties["Music"]);

			// Emptied again so that only the events tracked below are counted.
			ClearStandIns();
			Analytics.track("A");
			Analytics.track("B", new Dictionary<string, object> { { "k", 1 } });
			Analytics.track("C", "l", 2);
			Analytics.track("D", "l1", 1, "l2", "x");
			Analytics.track("E", "l1", 1, "l2", 2, "l3", 3);
			// Only Minimal events are tracked.
			Analytics.track("Normal", Analytics.AnalyticsLevel.Normal);
			Analytics.track("Excessive", "l", 1, Analytics.AnalyticsLevel.Excessive);
			string[] sent = { "A", "B", "C", "D", "E" };
			// Both services get the same events in the same order, and events above the Minimal
			// level are dropped.
			Assert.Equal(sent, Amplitude.Events.Select(e => e.name));
			Assert.Equal(sent, UnityAnalytics.CustomEvents.Select(e => e.name));
			Assert.Equal("x", Amplitude.Events[3].properties["l2"]);
			Assert.Equal(3, UnityAnalytics.CustomEvents[4].data["l3"]);
			// Tracking with a name alone sends an empty property set.
			Assert.Empty(Amplitude.Events[0].properties);

			// The third argument goes only to Unity Analytics as the amount. Amplitude gets
			// quantity 1 and the fourth argument as its price.
			Analytics.trackRevenue("noads", 0.99m, "EUR", 2.99m);
			Assert.Equal(("noads", 1, 2.99), (Amplitude.Revenues[0].productId, Amplitude.Revenues[0].quantity, Amplitude.Revenues[0].price));
			Assert.Equal(("noads", 0.99m, "EUR"), (UnityAnalytics.Transactions[0].productId, UnityAnalytics.Transactions[0].amount, UnityAnalytics.Transactions[0].currency));
			play.NoExceptions();
		}
	}

	[Fact]
	public void AttributionConnectsOnceAndTracksVideos()
	{
		ClearStandIns();
		using (Play play = new Play(AppModel.Environment.Sandbox)) {
			Attribution.init();
			// A second plain init does not connect again.
			Attribution.init();
			Assert.Single(Tenjin.Connects);
			// init(true) connects even though a connection was already made, giving a count of 2.
			Attribution.init(true);
			Assert.Equal(2, Tenjin.Connects.Count);

			Attribution.trackRewardedVideo("Continue");
			// The Tenjin event name is "Rewarded Video " followed by the placement.
			Assert.Equal(new[] { "Rewarded Video Continue" }, Tenjin.Events);
			play.NoExceptions();
		}
	}

	[Fact]
	public void OneSignalStartsOncePerRunWithItsSettingsAndHandler()
	{
		ClearStandIns();
		using (Play play = new Play()) {
			Assert.True(OneSignal.Initialized);
			Assert.Equal(new Dictionary<string, bool> { { "kOSSettingsAutoPrompt", false }, { "kOSSettingsInAppLaunchURL", true } }, OneSignal.InitSettings);
			// OneSignal logs errors only, and shows only fatal messages on screen.
			Assert.Equal((OneSignal.LOG_LEVEL.ERROR, OneSignal.LOG_LEVEL.FATAL), (OneSignal.LogLevel, OneSignal.VisualLogLevel));
			Assert.Equal(OneSignal.OSInFocusDisplayOption.Notification, OneSignal.inFocusDisplayType);

			// The notification handler writes to the console, so output is captured in a
			// StringWriter.
			TextWriter console = Console.Out;
			StringWriter log = new StringWriter();
			Console.SetOut(log);
			try {
				OneSignal.TestOpenNotification("Hello", "open", new Dictionary<string, object> { { "k", 1 } });
				// The splash scene again in the same run: no second start.
				OneSignal.InitSettings.Clear();
				// InitSettings was emptied just before, so anything in it afterwards would come
				// from a second start.
				SceneManager.LoadScene(AppModel.SplashScene);
				play.Do("wait 1");
			} finally {
				// The real console is put back even if a step above throws.
				Console.SetOut(console);
			}
			Assert.Contains("Notification opened with message: Hello", log.ToString());
			Assert.Contains("Notification was opened from ButtonId: open", log.ToString());
			Assert.DoesNotContain("Starting OneSignal", log.ToString());
			Assert.Empty(OneSignal.InitSettings);
			play.NoExceptions();
		}
	}

	[Fact]
	public void CreditsMusicButtonsOpenTheirLinks()
	{
		using (Play play = new Play()) {
			Application.OpenedUrls.Clear();
			// The credits' two music buttons open their links in the order pressed.
			play.Do("wait 1.5\npress CloseTutorial\npress Credits\npress ITunes\npress Spotify");
			MusicDownloadController music = UnityEngine.Object.FindObjectOfType<MusicDownloadController>();
			Assert.Equal(new[] { music.itunesURL, music.spotifyURL }, Application.OpenedUrls);
			Assert.StartsWith("https://geo.itunes.apple.com/", music.itunesURL);
			play.NoExceptions();
		}
	}

	[Fact]
	public void ClickingAnInterstitialDoesNotEndIt()
	{
		using (Play play = new Play()) {
			play.Do("wait 1");
			// The flag is set before loading the video, and the wait lets it load.
			AdModel.Instance.adsNewUser = false;
			AdModel.Instance.loadVideo();
			play.Do("wait 0.2");
			int done = 0;
			AdModel.Instance.showVideo("Test", ok => done++);
			// The SDK's private static event is read by reflection and invoked as if the
			// interstitial had reported a click.
			var clicked = (System.Action<string>)typeof(MoPubManager).GetField("onInterstitialClickedEvent", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(null);
			clicked(AdVideoControlMoPub.interstitialAdUnits[0]);
			// The click alone does not run the completion callback.
			Assert.Equal(0, done);
			play.Do("wait 0.5");
			// The callback runs exactly once, after the wait.
			Assert.Equal(1, done);
			play.NoExceptions();
		}
	}
}
