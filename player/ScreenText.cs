// The player's `show`: the screen as text (scene, dialogs, texts, buttons, and in the game scene the ball, score and obstacles).
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Tether;
using UnityEngine;
using UnityEngine.UI;

public static class ScreenText
{
	static IEnumerable<T> Active<T>()
	{
		foreach (GameObject root in EngineLoop.AllRoots()) {
			foreach (T c in root.GetComponentsInChildren<T>()) {
				yield return c;
			}
		}
	}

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

		GameControllerColorSwitch game = GameControllerColorSwitch.instance;
		if (game != null && game.activeMode != null) {
			ColorBall ball = game.activeMode.activeBall;
			if (ball != null) {
				Vector3 p = ball.transform.position;
				s.AppendLine(string.Format(CultureInfo.InvariantCulture, "ball: ({0:0.00}, {1:0.00}) colour {2} state {3}{4}",
					p.x, p.y, ball.colorType, ball.getState(), ball.gameObject.activeInHierarchy ? "" : " (hidden)"));
			}
			if (game.game != null) {
				s.AppendLine(string.Format(CultureInfo.InvariantCulture, "score: {0}  stars: {1}  mode: {2}", game.game.score, game.game.stars, AppModel.ActiveMode));
			}
			List<string> paused = new List<string>();
			foreach (TimeModel.Channel c in new[] { TimeModel.Channel.Level, TimeModel.Channel.Player }) {
				if (TimeModel.Instance.isPaused(c)) {
					paused.Add(c.ToString().ToLowerInvariant());
				}
			}
			s.AppendLine("input " + (game.isInputActive() ? "on" : "off") + ", timer " + (game.timeFlowing ? "on" : "off")
				+ ", paused: " + (paused.Count > 0 ? string.Join(", ", paused) : "none"));
			Camera cam = Camera.main;
			if (cam != null) {
				// Level items (stars and switchers too) from just below the view to above it, lowest first.
				float camY = cam.transform.position.y;
				List<LevelItem> items = new List<LevelItem>(Object.FindObjectsOfType<LevelItem>());
				items.Sort((a, b) => a.transform.position.y.CompareTo(b.transform.position.y));
				List<string> near = new List<string>();
				foreach (LevelItem item in items) {
					float y = item.transform.position.y;
					if (y > camY - 8f && y < camY + 14f) {
						near.Add(string.Format(CultureInfo.InvariantCulture, "{0}@{1:0.0}", item.gameObject.name.Replace("(Clone)", ""), y));
					}
				}
				s.AppendLine(string.Format(CultureInfo.InvariantCulture, "camera y {0:0.00}; live items {1}; near: {2}", camY, items.Count,
					near.Count > 0 ? string.Join(", ", near) : "(none)"));
			}
		}
		return s.ToString();
	}
}
