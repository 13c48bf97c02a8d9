using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Tether;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the app as the player does, in a fresh temporary data folder, and runs typed commands.
/// Between tests the engine is emptied and the game's static state is set back as at process start.
/// </summary>
public sealed class Play : IDisposable
{
	public readonly string Data;

	/// <summary>From the start to the mode list, or to the endless mode list (the first-run tip closed).</summary>
	public const string ToModes = "wait 1.5\npress CloseTutorial\npress Modes\nwait 1\n";
	public const string ToEndless = "wait 1.5\npress CloseTutorial\npress Endless\nwait 1\n";

	/// <summary>The game scene's controller and the active mode's ball.</summary>
	public static GameControllerColorSwitch Game { get { return GameControllerColorSwitch.instance; } }
	public static ColorBall Ball { get { return Game.activeMode.activeBall; } }

	/// <summary>Marks those levels of the mode done and saves the progress.</summary>
	public static void Saved(AppModel.Mode mode, GameModeModel.LevelDifficulty diff, params int[] levels)
	{
		foreach (int level in levels) {
			ProgressModel.Instance.setLevelDone(mode, diff, level);
		}
		ProgressModel.Instance.save(true);
	}

	public Play(AppModel.Environment env = AppModel.Environment.Production, string data = null)
	{
		Data = data ?? Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
		Restart(env);
	}

	/// <summary>A new start on the same data folder, as a second process would see it.</summary>
	public void Restart(AppModel.Environment env = AppModel.Environment.Production)
	{
		EngineLoop.Reset();
		ResetStatics();
		UnityEngine.Random.InitState(0x5EED);
		Commands.Start(Data, env);
	}

	public string Do(string commands)
	{
		StringWriter output = new StringWriter();
		foreach (string line in commands.Split('\n')) {
			if (line.Trim().Length > 0) {
				Commands.Execute(line, output);
			}
		}
		return output.ToString();
	}

	public string Show()
	{
		return ScreenText.Describe();
	}

	/// <summary>Fails when a script threw since the start (the engine logs those and goes on).</summary>
	public void NoExceptions()
	{
		Assert.True(Debug.Exceptions.Count == 0, Debug.Exceptions.Count == 0 ? "" : Debug.Exceptions[0].ToString());
	}

	public void Dispose()
	{
		EngineLoop.Reset();
		try { Directory.Delete(Data, true); } catch (IOException) { }
	}

	static readonly List<KeyValuePair<FieldInfo, object>> initial = Snapshot(typeof(HomeController).Assembly);

	/// <summary>Every static field of the game as it is at process start.</summary>
	static List<KeyValuePair<FieldInfo, object>> Snapshot(Assembly assembly)
	{
		List<KeyValuePair<FieldInfo, object>> values = new List<KeyValuePair<FieldInfo, object>>();
		foreach (Type t in assembly.GetTypes()) {
			if (t.ContainsGenericParameters) {
				continue;
			}
			RuntimeHelpers.RunClassConstructor(t.TypeHandle);
			foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
				if (!f.IsLiteral) {
					values.Add(new KeyValuePair<FieldInfo, object>(f, f.GetValue(null)));
				}
			}
		}
		return values;
	}

	/// <summary>Static fields back to their values at process start; collections start empty again.</summary>
	static void ResetStatics()
	{
		foreach (KeyValuePair<FieldInfo, object> v in initial) {
			object value = v.Value;
			bool collection = (value is IList || value is IDictionary || (value != null && value.GetType().Name.StartsWith("HashSet"))) && !(value is Array);
			if (v.Key.IsInitOnly) {
				if (collection) {
					value.GetType().GetMethod("Clear", Type.EmptyTypes).Invoke(value, null);
				}
			} else {
				v.Key.SetValue(null, collection ? Activator.CreateInstance(value.GetType()) : value);
			}
		}
	}

	/// <summary>Runs the built player in its own process with the given input; returns what it printed.</summary>
	public static string RunPlayer(string data, string input, string env = "Production")
	{
		string dll = Path.Combine(AppContext.BaseDirectory, "Player.dll");
		ProcessStartInfo info = new ProcessStartInfo("dotnet", "\"" + dll + "\" --data \"" + data + "\" --env " + env) {
			RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false,
			WorkingDirectory = AppContext.BaseDirectory
		};
		using (Process p = Process.Start(info)) {
			p.StandardInput.Write(input);
			p.StandardInput.Close();
			string output = p.StandardOutput.ReadToEnd();
			p.WaitForExit();
			return output;
		}
	}
}
