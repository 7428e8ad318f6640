// The host: does the engine's part and no more. It builds the scene, runs the frames, turns typed
// lines into touches and prints what the screen would show.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

public static class Program
{
	public static int Main(string[] args)
	{
		Version version = Version.Full;
		for (int i = 0; i + 1 < args.Length; i++) {
			if (args[i] == "--version") version = (Version)Enum.Parse(typeof(Version), args[++i]);
			else if (args[i] == "--seed") UnityEngine.Random.seed = int.Parse(args[++i]);
		}
		Run(version, Console.In);
		return 0;
	}

	/// <summary>Builds the scene and runs one command a line until quit or the end of input.</summary>
	static void Run(Version version, TextReader input)
	{
		Scene.Build(version);
		Frames(1);
		string line;
		while ((line = input.ReadLine()) != null) {
			line = line.Trim();
			if (line.Length == 0 || line.StartsWith("#")) continue;
			Console.WriteLine("> " + line);
			if (line == "quit") break;
			try {
				Command(line);
			} catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException) {
				Console.WriteLine("cannot read '" + line + "': " + e.Message);
			}
		}
		Engine.Quit();
	}

	static float F(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

	static void Frames(int n)
	{
		for (int i = 0; i < n; i++) Engine.Step();
	}

	static void Tap(float x, float y)
	{
		Input.SetTouch(0, TouchPhase.Began, new Vector2(x, y));
		Frames(1);
		Input.SetTouch(0, TouchPhase.Ended, new Vector2(x, y));
		Frames(1);
	}

	static void Command(string line)
	{
		string[] w = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
		switch (w[0]) {
		case "wait":
			Frames(Math.Max(1, (int)Math.Round(F(w[1]) / Engine.DeltaTime)));
			break;
		case "tap":
			Tap(F(w[1]), F(w[2]));
			break;
		case "touch":
			TouchPhase phase = (TouchPhase)Enum.Parse(typeof(TouchPhase), w[2], true);
			Input.SetTouch(int.Parse(w[1]), phase, new Vector2(F(w[3]), F(w[4])));
			break;
		case "click":
			Click(line.Substring(line.IndexOf(' ') + 1));
			break;
		case "tile":
			TapTile(int.Parse(w[1]), int.Parse(w[2]));
			break;
		case "screen":
			Report.Screen();
			break;
		case "map":
			Report.Map();
			break;
		default:
			throw new ArgumentException("unknown command");
		}
	}

	/// <summary>Taps the centre of the GUI control last drawn with that text.</summary>
	public static void Click(string text)
	{
		GUIRecord r = GUI.records.LastOrDefault(g => g.text == text && g.kind != "label" && g.kind != "picture") ?? GUI.records.LastOrDefault(g => g.text == text);
		if (r == null) {
			Console.WriteLine("no control reads '" + text + "'");
			return;
		}
		Tap(r.rect.x + r.rect.width * 0.5f, Screen.height - (r.rect.y + r.rect.height * 0.5f));
	}

	/// <summary>
	/// Taps the screen point of a dungeon tile: the first point on its face that a ray from the
	/// camera reaches before anything else of the level, or its centre.
	/// </summary>
	static void TapTile(int x, int y)
	{
		Tile tile = Report.FindTile(x, y);
		if (tile == null) {
			Console.WriteLine("no tile at " + x + " " + y);
			return;
		}
		Camera cam = Camera.main;
		Vector3 chosen = cam.WorldToScreenPoint(tile.worldPos);
		bool seen = false;
		for (int i = 0; i < 25 && !seen; i++) {
			Vector3 s = cam.WorldToScreenPoint(tile.worldPos + new Vector3(((i % 5) - 2) * 0.2f, 0f, ((i / 5) - 2) * 0.2f));
			RaycastHit hit;
			if (s.z > 0f && Physics.Raycast(cam.ScreenPointToRay(s), out hit, 500f, 1 << LayerMask.NameToLayer("Level"))
				&& hit.collider.GetComponent<Card>() == tile.parentCard && hit.triangleIndex / 2 < tile.parentCard.tiles.Length
				&& tile.parentCard.tiles[hit.triangleIndex / 2] == tile) {
				chosen = s;
				seen = true;
			}
		}
		// What stands on a tile is hit by the game's own ray, walls or not.
		if (!seen && tile.creature == null && !tile.hasDecoration) {
			Console.WriteLine("tile " + x + " " + y + " is hidden behind the walls");
			return;
		}
		if (!Report.OnScreen(chosen)) {
			Console.WriteLine("tile " + x + " " + y + " is off screen");
			return;
		}
		Tap(chosen.x, chosen.y);
	}
}
