/*
 * Runs the game as a separate host through HostRun, sending scripted commands such as wait, click,
 * tap, tile, map and screen, then checks the text dumps it prints. Output holding several dumps is
 * split on the echoed "> screen" or "> map" prompt, so index 0 is everything printed before the
 * first dump. Arrow and Torch pull numbers out of one screen dump. The last check passes a
 * prepared preferences file as the third Run argument.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>The start, a new game and the animations, through the host.</summary>
public class StartTests
{
	[Fact]
	public void StartShowsTheMainMenu()
	{
		string screen = HostRun.After(HostRun.Run("wait 2; screen"), "screen");
		// The title label's position and size are fixed; its text only has to be capitals and
		// spaces.
		Assert.Matches("label \\(27, 81, 970x604\\) \"[A-Z ]+\"", screen);
		foreach (string button in new[] { "Start New Adventure", "Load", "Options", "Help", "Credits" }) {
			Assert.Matches("button \\([^)]*\\) \"" + button + "\"", screen);
		}
		Assert.Contains("\"2011-2013 (c) Example Studio\"", screen);
	}

	[Fact]
	public void NewGameLaysTheFirstCardWithTheHero()
	{
		string output = HostRun.Run("wait 2; click Start New Adventure; wait 1; screen; click S T A R T   G A M E; wait 1; screen; wait 4; map; screen; tile 2 1; wait 0.5; screen");
		// After the split, screens[1] is the character screen, screens[2] the dungeon intro,
		// screens[3] the game after the map dump, and screens[4] the inventory opened by tile 2 1.
		string[] screens = Regex.Split(output, "> screen");
		Assert.Contains("You play a dwarf named Krumb.", screens[1]);
		Assert.Contains("button (114, 548, 795x108) \"S T A R T   G A M E\"", screens[1]);
		Assert.Contains("text \"Dungeon 1 reached:\\nThe Upper Halls\"", screens[2]);
		string map = HostRun.After(output, "map");
		Assert.Contains("card 0 0 template 0", map);
		Assert.Contains("hero Dwarf level 1 health 10/10 mana 10/10 tile 2 1", map);
		Assert.Contains("decoration Entrance", map);
		// Only map output before the next screen dump is searched, so exactly three indented items
		// lines must appear for the first card.
		Assert.Equal(3, Regex.Matches(map.Substring(0, map.IndexOf("> screen")), "\n  items ").Count);
		Assert.Contains("text \"Dungeon: 1 - Cards: 20 - You are stuffed.\"", screens[3]);
		string inventory = screens[4];
		Assert.Contains("\"Your Inventory\"", inventory);
		// Slots 1 to 4 show as toggles, on or off, while 5 appears as a plain label.
		for (int slot = 1; slot <= 4; slot++) Assert.Matches("toggle[ on]* \\([^)]*\\) \"" + slot + "\"", inventory);
		Assert.Matches("label \\([^)]*\\) \"5\"", inventory);
	}

	/// <summary>
	/// Groups 1 and 2 are the arrow's screen coordinates used for tapping; group 3 is its position
	/// text, used to measure the sway.
	/// </summary>
	static Match Arrow(string screen) { return Regex.Match(screen, @"arrow Arrow \d at \((\d+), (\d+)\) \(([^)]*)\)"); }

	/// <summary>A torch's flickering light, then its fading one, each as intensity and range.</summary>
	static float[][] Torch(string screen)
	{
		// Each intensity and range pair on the Torch decoration's line is one light: first the
		// flickering one, then the fading one.
		MatchCollection m = Regex.Matches(Regex.Match(screen, "decoration Torch .*").Value, @"intensity ([\d.]+) range ([\d.]+)");
		return m.Select(l => new[] { float.Parse(l.Groups[1].Value), float.Parse(l.Groups[2].Value) }).ToArray();
	}

	[Fact]
	public void TorchesArrowsCardsAndTheEndAnimate()
	{
		string walk = HostRun.NewGame + "; tile 2 2; wait 2; tile 2 0; wait 2; screen; wait 0.3; screen";
		// --seed 1 makes both runs walk to the same arrow; twenty dumps 0.05 apart cover one
		// second of sway.
		string[] before = Regex.Split(HostRun.Run(walk + string.Concat(Enumerable.Repeat("; wait 0.05; screen", 20)), "--seed 1"), "> screen");
		Match arrow = Arrow(before[1]);
		Assert.True(arrow.Success);
		Assert.NotEqual(arrow.Groups[3].Value, Arrow(before[2]).Groups[3].Value);
		// Over a second the arrow sways the whole way to its target, 0.3 from where it started.
		UnityEngine.Vector3[] sway = before.Skip(3).Select(b => Arrow(b).Groups[3].Value.Split(", ").Select(float.Parse).ToArray()).Select(v => new UnityEngine.Vector3(v[0], v[1], v[2])).ToArray();
		// The largest distance between any two sampled positions must be 0.3, within 0.03.
		Assert.Equal(0.3f, sway.Max(a => sway.Max(b => UnityEngine.Vector3.Distance(a, b))), 0.03f);

		string output = HostRun.Run(walk + "; tap " + arrow.Groups[1].Value + " " + arrow.Groups[2].Value + "; wait 0.4; map; wait 3; map; " + string.Concat(Enumerable.Repeat("screen; wait 0.05; ", 8)), "--seed 1");
		string[] maps = Regex.Split(output, "> map");
		// 0.4 seconds after the tap, the new card at 0 -1 must still be above height 1 while it
		// drops.
		float dropping = float.Parse(Regex.Match(maps[1], @"card 0 -1 template \d rotation \d height ([\d.]+)").Groups[1].Value);
		Assert.True(dropping > 1f);
		// Three seconds later it has landed at height 0.00, with template 1 and rotation 2 under
		// seed 1.
		Assert.Contains("card 0 -1 template 1 rotation 2 height 0.00", maps[2]);
		string[] screens = Regex.Split(output, "> screen");
		float[][][] torch = screens.Skip(3).Select(Torch).ToArray();
		Assert.All(torch, t => Assert.Equal(2, t.Length));
		// The flickering light jumps and holds; the fading one swings intensity and range together.
		Assert.Contains(Enumerable.Range(1, 7), i => torch[i][0].SequenceEqual(torch[i - 1][0]));
		Assert.Contains(Enumerable.Range(1, 7), i => !torch[i][0].SequenceEqual(torch[i - 1][0]));
		// The fading light's range is always its intensity plus 4; for example, intensity 1.5 goes
		// with range 5.5.
		Assert.All(torch, t => Assert.Equal(t[1][0] - 1f, t[1][1] - 5f, 0.001f));
		Assert.NotEqual(torch[0][1], torch[7][1]);

		// A saved game in the last dungeon, with the end decoration beside the hero.
		string prefs = Path.GetTempFileName();
		// The file holds one tab-separated key and value per line; only the running-game save is
		// stored, so the menu offers Continue Current Game.
		File.WriteAllText(prefs, "save\t8409 2 5 0 4500 1250 1 10 0 1 0 0 0 0 0 1 0 0 12 2 0 0 1 0 0 7 0 1 -1 -1 1 0 0 10 10 100 -1 0 -1 -1 -1 -1 -1 -1 0 13 2 3 1 10 10 1 1 1 2 1 1 3 1 1 0 0 0 0 \n");
		string[] end = Regex.Split(HostRun.Run("wait 2; click Continue Current Game; wait 1; screen; wait 0.5; screen", "--seed 1", prefs), "> screen");
		File.Delete(prefs);
		string first = Regex.Match(end[1], "decoration Artifacts (.*) at").Groups[1].Value;
		string second = Regex.Match(end[2], "decoration Artifacts (.*) at").Groups[1].Value;
		Assert.NotEqual(string.Empty, first);
		// Half a second apart, the Artifacts decoration's light colour and turned angle must both
		// differ.
		Assert.NotEqual(Regex.Match(first, @"light (RGBA\([^)]*\))").Value, Regex.Match(second, @"light (RGBA\([^)]*\))").Value);
		Assert.NotEqual(Regex.Match(first, @"turned [\d.]+").Value, Regex.Match(second, @"turned [\d.]+").Value);
	}
}
