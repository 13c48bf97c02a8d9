// The start: a console program that does the engine player's part (scene loading, frames, input) and reads typed commands.
using System;
using System.Globalization;
using System.IO;
using Tether;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
	/// <summary>
	/// Usage errors return 2. Otherwise each non-blank line is echoed and run until input ends, a
	/// command returns false or the app asks to quit, and then 0 is returned.
	/// </summary>
	public static int Main(string[] args)
	{
		string data = "data";
		AppModel.Environment env = AppModel.Environment.Production;
		for (int i = 0; i < args.Length; i++) {
			// A flag given last has no value and falls through to the usage message, so "Player
			// --data" exits with 2.
			if (args[i] == "--data" && i + 1 < args.Length) {
				data = args[++i];
			} else if (args[i] == "--env" && i + 1 < args.Length) {
				if (!Enum.TryParse(args[++i], true, out env)) {
					Console.Error.WriteLine("unknown --env " + args[i] + " (Sandbox or Production)");
					return 2;
				}
			} else {
				Console.Error.WriteLine("usage: Player [--data DIR] [--env Sandbox|Production]");
				return 2;
			}
		}

		Commands.Start(data, env);
		string line;
		// ReadLine gives null at the end of input, so a piped script ends the session.
		while ((line = Console.In.ReadLine()) != null) {
			if (line.Trim().Length == 0) {
				continue;
			}
			Console.WriteLine("> " + line.Trim());
			if (!Commands.Execute(line, Console.Out) || Application.QuitRequested) {
				break;
			}
		}
		return 0;
	}
}

/// <summary>
/// Starts the app the way the engine player would, and runs the typed commands of the README.
/// Tests use the same entry points.
/// </summary>
public static class Commands
{
	/// <summary>
	/// The environment and data path are set before scenes are registered and the splash scene
	/// loads, so code run while loading already sees them.
	/// </summary>
	public static void Start(string dataPath, AppModel.Environment env)
	{
		Directory.CreateDirectory(dataPath);
		Application.SetPersistentDataPath(Path.GetFullPath(dataPath));
		AppModel.ActiveEnv = env;
		SceneBuilders.RegisterAll();
		SceneManager.LoadScene(AppModel.SplashScene);
		EngineLoop.Run(0.5f);
	}

	/// <summary>Runs one command line; false once the player should stop.</summary>
	public static bool Execute(string line, TextWriter output)
	{
		// A null separator splits on any whitespace. An empty line leaves w empty, so w[0] throws
		// IndexOutOfRangeException, which the catch below reports.
		string[] w = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
		try {
			switch (w[0]) {
				case "tap":
					// Fewer than two numbers tap the screen centre, e.g. (540, 960) on a 1080 by
					// 1920 screen. Press and release happen in separate frames.
					Vector2 at = w.Length >= 3 ? new Vector2(Num(w[1]), Num(w[2])) : new Vector2(Screen.width / 2f, Screen.height / 2f);
					Input.SetPointer(true, at);
					EngineLoop.Frame();
					Input.SetPointer(false, at);
					EngineLoop.Frame();
					break;
				case "drag":
					Drag(new Vector2(Num(w[1]), Num(w[2])), new Vector2(Num(w[3]), Num(w[4])), w.Length > 5 ? Num(w[5]) : 0.3f);
					break;
				case "press":
					// The name is everything after "press", so names with inner spaces still
					// match.
					string name = line.Trim().Substring(5).Trim();
					UnityEngine.UI.Button button = ScreenText.FindButton(name);
					if (button == null) {
						output.WriteLine("error: no active button named '" + name + "'");
						break;
					}
					button.onClick.Invoke();
					EngineLoop.Frame();
					break;
				case "key":
					if (w.Length < 2 || w[1] != "escape") {
						output.WriteLine("error: only 'key escape' is known");
						break;
					}
					Input.PressKey(KeyCode.Escape);
					EngineLoop.Frame();
					break;
				case "pause":
				case "resume":
					EngineLoop.Broadcast("OnApplicationPause", w[0] == "pause");
					EngineLoop.Frame();
					break;
				case "wait":
					EngineLoop.Run(w.Length > 1 ? Num(w[1]) : 1f);
					break;
				case "show":
					output.Write(ScreenText.Describe());
					break;
				case "quit":
					// A phone app is sent to the background before it is closed.
					EngineLoop.Broadcast("OnApplicationPause", true);
					// This returns before the QuitRequested check below, so "application quit" is
					// not printed.
					return false;
				default:
					output.WriteLine("error: unknown command '" + w[0] + "' (tap, drag, press, key, pause, resume, wait, show, quit)");
					break;
			}
		} catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException) {
			output.WriteLine("error: " + line.Trim() + ": " + e.Message);
		}
		if (Application.QuitRequested) {
			output.WriteLine("application quit");
			return false;
		}
		return true;
	}

	/// <summary>
	/// The pointer moves in round(seconds × 60) steps, at least one. For example, 0.3 seconds gives
	/// 18 steps, so with the press and release frames the drag spans 20 frames and ends exactly on
	/// to.
	/// </summary>
	static void Drag(Vector2 from, Vector2 to, float seconds)
	{
		int frames = Mathf.Max(1, Mathf.RoundToInt(seconds * 60f));
		Input.SetPointer(true, from);
		EngineLoop.Frame();
		for (int i = 1; i <= frames; i++) {
			Input.SetPointer(true, Vector2.Lerp(from, to, i / (float)frames));
			EngineLoop.Frame();
		}
		Input.SetPointer(false, to);
		EngineLoop.Frame();
	}

	static float Num(string s)
	{
		// Invariant culture parses "1.5" the same way under any system locale.
		return float.Parse(s, CultureInfo.InvariantCulture);
	}
}
