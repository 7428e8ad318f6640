using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Runs the host program as its users do: typed lines in, what it prints out.</summary>
public static class HostRun
{
	/// <summary>The rule tests that build the scene in this process keep their prefs in a file of their own.</summary>
	[ModuleInitializer]
	internal static void OwnPrefs()
	{
		Environment.SetEnvironmentVariable("PLAYERPREFS_FILE", Path.Combine(Path.GetTempPath(), "tests-" + Guid.NewGuid() + ".txt"));
	}

	public static string Run(string commands, string options = "--seed 2", string prefsFile = null)
	{
		string prefs = prefsFile ?? Path.Combine(Path.GetTempPath(), "prefs-" + Guid.NewGuid() + ".txt");
		ProcessStartInfo info = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "host.dll") + "\" " + options) {
			RedirectStandardInput = true,
			RedirectStandardOutput = true,
			UseShellExecute = false,
		};
		info.Environment["PLAYERPREFS_FILE"] = prefs;
		using (Process p = Process.Start(info)) {
			p.StandardInput.Write(commands.Replace("; ", "\n") + "\n");
			p.StandardInput.Close();
			string output = p.StandardOutput.ReadToEnd();
			p.WaitForExit();
			if (prefsFile == null) File.Delete(prefs);
			Assert.DoesNotContain("[exception]", output);
			return output;
		}
	}

	/// <summary>What the host printed after the last line that starts with the given command.</summary>
	public static string After(string output, string command)
	{
		int at = output.LastIndexOf("> " + command, StringComparison.Ordinal);
		return at < 0 ? string.Empty : output.Substring(at);
	}

	/// <summary>
	/// For the rule tests: only the host's scene in this process (what earlier tests built is
	/// gone), after one frame, with a fresh save.
	/// </summary>
	public static void FreshScene()
	{
		foreach (UnityEngine.MonoBehaviour b in UnityEngine.Engine.FindAll<UnityEngine.MonoBehaviour>()) UnityEngine.Object.Destroy(b.gameObject);
		UnityEngine.Engine.Step();
		while (UnityEngine.Camera.main != null) {
			UnityEngine.Object.Destroy(UnityEngine.Camera.main.gameObject);
			UnityEngine.Engine.Step();
		}
		Scene.Build(global::Version.Full);
		UnityEngine.Engine.Step();
		GameSave.data = new GameSaveData();
	}

	/// <summary>For the rule tests: a new game in this process, started from the menu as NewGame does.</summary>
	public static void NewGameHere(int seed)
	{
		FreshScene();
		UnityEngine.Random.seed = seed;
		foreach (string button in new[] { "Start New Adventure", "S T A R T   G A M E" }) {
			Program.Click(button);
			for (int n = 0; n < 150; n++) UnityEngine.Engine.Step();
		}
	}

	public const string NewGame = "wait 2; click Start New Adventure; wait 1; click S T A R T   G A M E; wait 5";
}
