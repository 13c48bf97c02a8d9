// The player's `show`: the screen as text (scene, dialogs, texts, buttons, and in the game scene the ball, score and obstacles).
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Tether;
using UnityEngine;
using UnityEngine.UI;

public static class ScreenText
{
	/// <summary>
	/// Lazily yields T from every root's hierarchy as GetComponentsInChildren returns them.
	/// Inactive objects are skipped but disabled components are not, which is why callers test
	/// enabled themselves.
	/// </summary>
	static IEnumerable<T> Active<T>()
	{
		foreach (GameObject root in EngineLoop.AllRoots()) {
			foreach (T c in root.GetComponentsInChildren<T>()) {
				yield return c;
			}
		}
	}

	/// <summary>
	/// Returns the first matching button in root order, so with duplicate names the earliest wins.
	/// Returns null when no button is active, enabled and interactable.
	/// </summary>
	public static Button FindButton(string name)
	{
		foreach (Button b in Active<Button>()) {
			if (b.enabled && b.interactable && b.gameObject.name == name) {
				return b;
			}
		}
		return null;
	}

	public static string Describe()
	{
		StringBuilder s = new StringBuilder();
		s.AppendLine("scene: " + EngineLoop.CurrentSceneName);

		List<string> dialogs = new List<string>();
		foreach (AlertDialog d in Active<AlertDialog>()) {
			dialogs.Add(d.gameObject.name);
		}
		foreach (AudioPanel p in Active<AudioPanel>()) {
			dialogs.Add(p.gameObject.name);
		}
		s.AppendLine("dialogs: " + (dialogs.Count > 0 ? string.Join(", ", dialogs) : "(none)"));

		foreach (Text t in Active<Text>()) {
			if (t.enabled && !string.IsNullOrEmpty(t.text)) {
				// Line breaks become " / " so that each text stays on one output line.
				s.AppendLine("text " + t.gameObject.name + ": " + t.text.Replace("\n", " / "));
			}
		}

		List<string> buttons = new List<string>();
		foreach (Button b in Active<Button>()) {
			if (b.enabled && b.interactable) {
				buttons.Add(b.gameObject.name);
			}
		}
		s.AppendLine("buttons: " + (buttons.Count > 0 ? string.Join(", ", buttons) : "(none)"));

		// The game scene's controller, or the editor's physics test controller.
		GameControllerColorSwitch game = GameControllerColorSwitch.instance;
		TestControllerColorSwitch test = TestControllerColorSwitch.instance;
		// The game controller wins when both exist; the cast gives the conditional expression one
		// type.
		GameController ctrl = game != null ? (GameController)game : test;
		GameModeController mode = game != null ? game.activeMode : (test != null ? test.activeMode : null);
		// Without a controller and an active mode, the description ends after the buttons line.
		if (ctrl != null && mode != null) {
			ColorBall ball = mode.activeBall;
			if (ball != null) {
				Vector3 p = ball.transform.position;
				s.AppendLine(string.Format(CultureInfo.InvariantCulture, "ball: ({0:0.00}, {1:0.00}) colour {2} state {3}{4}",
					p.x, p.y, ball.colorType, ball.getState(), ball.gameObject.activeInHierarchy ? "" : " (hidden)"));
			}
			// The score line comes only from the game controller, never from the test one.
			if (game != null && game.game != null) {
				s.AppendLine(string.Format(CultureInfo.InvariantCulture, "score: {0}  stars: {1}  mode: {2}", game.game.score, game.game.stars, AppModel.ActiveMode));
			}
			List<string> paused = new List<string>();
			// Only the Level and Player channels are reported, lower-cased, e.g. "paused: level".
			foreach (TimeModel.Channel c in new[] { TimeModel.Channel.Level, TimeModel.Channel.Player }) {
				if (TimeModel.Instance.isPaused(c)) {
					paused.Add(c.ToString().ToLowerInvariant());
				}
			}
			// Counts the DisableFuse components on FX's active objects, or 0 when FX has no
			// instance.
			int effects = FX.instance != null ? FX.instance.GetComponentsInChildren<DisableFuse>().Length : 0;
			s.AppendLine("input " + (ctrl.isInputActive() ? "on" : "off") + ", timer " + (ctrl.timeFlowing ? "on" : "off")
				+ ", paused: " + (paused.Count > 0 ? string.Join(", ", paused) : "none") + ", effect balls: " + effects);
			// A mode's aim line, while it is drawn.
			foreach (LineRenderer line in mode.GetComponentsInChildren<LineRenderer>()) {
				// Only the first and last points are shown; lines with fewer than two points are
				// skipped.
				if (line.enabled && line.positionCount > 1) {
					Vector3 a = line.GetPosition(0), b = line.GetPosition(line.positionCount - 1);
					s.AppendLine(string.Format(CultureInfo.InvariantCulture, "aim line: ({0:0.00}, {1:0.00}) -> ({2:0.00}, {3:0.00})", a.x, a.y, b.x, b.y));
				}
			}
			Camera cam = Camera.main;
			// The camera and level items line appears only when a main camera exists.
			if (cam != null) {
				// The live level items (stars and switchers too), lowest first.
				List<LevelItem> items = new List<LevelItem>(Object.FindObjectsOfType<LevelItem>());
				// Items are sorted by ascending y, so items at 3.2 and -1.0 are listed with -1.0
				// first.
				items.Sort((a, b) => a.transform.position.y.CompareTo(b.transform.position.y));
				List<string> live = new List<string>();
				foreach (LevelItem item in items) {
					live.Add(string.Format(CultureInfo.InvariantCulture, "{0}@{1:0.0}", item.gameObject.name.Replace("(Clone)", ""), item.transform.position.y));
				}
				s.AppendLine(string.Format(CultureInfo.InvariantCulture, "camera y {0:0.00}; items: {1}", cam.transform.position.y,
					live.Count > 0 ? string.Join(", ", live) : "(none)"));
			}
		}
		return s.ToString();
	}
}
