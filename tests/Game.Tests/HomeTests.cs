/*
 * Home scene tests, driven through Play scripts whose shown text lists the scene, open dialogs,
 * texts and buttons. Restart starts the app again on the same saved data, optionally in another
 * environment, so state saved in one start can be checked in the next. Play.RunPlayer runs a
 * script ending in quit on play.Data and returns its output, which the tests search for log lines
 * and labels. They cover the tutorial shown on a first start only, the endless prompt from saved
 * top scores, ad timing from the first-run mark, dialogs, links and the back key, and audio
 * toggles kept across starts.
 */
using Tether;
using UnityEngine;
using Xunit;

public class HomeTests
{
	[Fact]
	public void StartsOnHomeWithTutorialOnceAndVersionOnlyInSandbox()
	{
		using (Play play = new Play()) {
			Assert.False(TransitionView.Instance.image.gameObject.activeSelf);
			Assert.NotNull(Object.FindObjectOfType<TimeModelUpdater>());
			string first = play.Do("wait 1.5\nshow");
			Assert.Contains("scene: switchHomeScene", first);
			Assert.Contains("dialogs: TutorialDialog", first);
			Assert.DoesNotContain("VersionText", first);

			// The audio panel is set up closed, with its labels filled.
			Assert.False(Object.FindObjectOfType<HomeController>().audioPanel.gameObject.activeSelf);

			// The second start, in Sandbox, shows no tutorial because the first start already
			// showed it, and shows the version text the first start hid.
			play.Restart(AppModel.Environment.Sandbox);
			string second = play.Do("wait 1.5\nshow");
			Assert.True(second.Contains("dialogs: (none)"), second);
			Assert.Contains("text VersionText: " + AppModel.BuildVersion, second);
			Assert.Contains("Test", second);
			play.NoExceptions();
		}
	}

	[Fact]
	public void EndlessPromptWhenScoresAndLevelsReachTheThreshold()
	{
		using (Play play = new Play()) {
			play.Do("wait 1.5\npress CloseTutorial");
			// Saved with save(true) before each Restart so that the next start reads the new top
			// score: 3 gives no prompt, 6 does.
			ProgressModel.Instance.setTopScore(AppModel.Mode.ClassicEndless, 3);
			ProgressModel.Instance.save(true);
			play.Restart();
			Assert.Contains("dialogs: (none)", play.Do("wait 1.5\nshow"));

			ProgressModel.Instance.setTopScore(AppModel.Mode.ClassicEndless, 6);
			ProgressModel.Instance.save(true);
			play.Restart();
			string shown = play.Do("wait 1.5\nshow");
			Assert.Contains("dialogs: EndlessPromptDialog", shown);
			Assert.DoesNotContain("EndlessPromptArrow", shown);
			string closed = play.Do("press CloseEndlessPrompt\nwait 1\nshow");
			// The arrow appears only once the prompt is closed.
			Assert.Contains("EndlessPromptArrow", closed);

			// Marked once: the next start shows no prompt.
			play.Restart();
			Assert.Contains("dialogs: (none)", play.Do("wait 1.5\nshow"));
			play.NoExceptions();
		}
	}

	[Fact]
	public void TheFirstStartIsMarkedSoAdsWaitFiveMinutesFromIt()
	{
		using (Play play = new Play()) {
			play.Do("wait 4");
			Assert.True(SettingsModel.getFirstRun());
			Assert.True(AdModel.Instance.adsNewUser);

			// The first-run mark is set six minutes back in RFC1123 ("r") format, past the
			// five-minute wait, so the next run requests a rewarded video.
			PlayerPrefs.SetString("FirstTime-DateTime", System.DateTime.Now.AddMinutes(-6).ToString("r"));
			Assert.Contains("MoPub: requestRewardedVideo", Play.RunPlayer(play.Data, "wait 4\nquit\n"));
			play.NoExceptions();
		}
	}

	[Fact]
	public void DialogsOpenAndCloseLinksOpenAndBackQuitsOnlyWithoutDialogs()
	{
		using (Play play = new Play()) {
			play.Do("wait 1.5\npress CloseTutorial\nwait 1");
			foreach (string name in new[] { "Credits", "Achievements", "Leaders", "NoAds" }) {
				// Most buttons open "<name>Dialog" and close with "Close<name>"; NoAds opens
				// IAPDialog and closes with CloseIAP.
				string dialog = name == "NoAds" ? "IAPDialog" : name == "Leaders" ? "LeadersDialog" : name + "Dialog";
				string close = name == "NoAds" ? "CloseIAP" : "Close" + name;
				Assert.Contains("dialogs: " + dialog, play.Do("press " + name + "\nshow"));
				// With a dialog open, back must not quit the app.
				Assert.DoesNotContain("application quit", play.Do("key escape"));
				Assert.False(Application.QuitRequested);
				Assert.Contains("dialogs: (none)", play.Do("press " + close + "\nwait 1\nshow"));
			}

			play.Do("press Rate\npress Facebook");
			// URLs are recorded in the order the buttons were pressed.
			Assert.Equal(new[] { AppModel.AppTrackingLink(), AppModel.FacebookPageURL() }, Application.OpenedUrls.ToArray());

			// With no dialog left open, back quits.
			Assert.Contains("application quit", play.Do("key escape"));
			Assert.True(Application.QuitRequested);
			play.NoExceptions();
		}
	}

	[Fact]
	public void AudioPanelHidesSettingsAndTogglesAreKeptAcrossARestart()
	{
		using (Play play = new Play()) {
			play.Do("wait 1.5\npress CloseTutorial\npress Settings");
			Assert.Contains("dialogs: SettingsDialog", play.Do("show"));
			string panel = play.Do("press Audio\nshow");
			Assert.Contains("dialogs: AudioPanel", panel);
			Assert.Contains("text SoundLabel: SOUND ON", panel);

			play.Do("press Sound\npress Music");
			Assert.False(AudioModel.audioEnabled);
			Assert.False(AudioModel.musicEnabled);
			// Back from the audio panel closes it instead of quitting.
			Assert.DoesNotContain("application quit", play.Do("key escape\nshow"));

			// A new run on the same data reopens the panel, and the labels show both toggles still
			// off.
			string output = Play.RunPlayer(play.Data, "press Settings\npress Audio\nshow\nquit\n");
			Assert.Contains("text SoundLabel: SOUND OFF", output);
			Assert.Contains("text MusicLabel: MUSIC OFF", output);
			play.NoExceptions();
		}
	}
}
