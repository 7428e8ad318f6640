/*
 * Runs scripted sessions through HostRun and checks the text the host prints. Each command is
 * echoed after "> ", followed by any screen, map, sound or url lines it produced. Nth cuts that
 * output back into the text one command produced, and Plain and Gui drop the parts that vary so
 * that two sessions can be compared. Sessions that share a Prefs file see each other's saves and
 * options, which is how restarts are tested; each test deletes its file at the end.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>Menus, saves, options, help, credits, free versions, camera and messages, through the host.</summary>
public class MenuTests
{
	// Seed 2: three cards explored, a chest used, two goblins next to the hero on tile 5 7.
	const string Explore = HostRun.NewGame + "; tile 2 3; wait 3; tile 2 4; wait 3; tap 583 310; wait 4; tile 2 6; wait 4; tile 1 6; wait 4; tile 3 7; wait 4; tile 4 8; wait 4; tap 406 340; wait 5; tile 5 7; wait 6";
	// A drag on the rotate stick, so that the hero's own tile shows.
	const string Turn = "touch 0 began 977 384; wait 0.1; touch 0 moved 1010 384; wait 1; touch 0 ended 1010 384; wait 0.5";
	/// <summary>
	/// Taps the hero's tile and leaves two screen dumps: the selected item view and the stats and
	/// skills view. The save test compares these across sessions.
	/// </summary>
	const string Stats = "tile 5 7; wait 1; click 2; wait 0.5; screen; click View Stats and Skills; wait 0.5; screen";

	/// <summary>
	/// A fresh temporary path for each test, so saves and options never carry over from one test to
	/// another.
	/// </summary>
	static string Prefs() { return Path.Combine(Path.GetTempPath(), "menu-" + Guid.NewGuid() + ".txt"); }

	/// <summary>What the n-th (from 1) line with this command printed, up to the next command.</summary>
	static string Nth(string output, string command, int n)
	{
		// Splitting on a newline followed by "> " gives one part per command, each starting with
		// the command itself. The n-th part that starts with the command is taken, and ElementAt
		// throws if the command ran fewer times.
		string[] parts = output.Split(new[] { "\n> " }, StringSplitOptions.None);
		string part = parts.Where(p => p.StartsWith(command)).ElementAt(n - 1);
		// A command that printed nothing has no newline in its part and yields an empty string.
		// The options test uses this to show a silent click.
		int line = part.IndexOf('\n');
		return line < 0 ? string.Empty : part.Substring(line + 1);
	}

	/// <summary>A map without the random turn of decorations and the flicker of torches.</summary>
	static string Plain(string map) { return Regex.Replace(map, " (light .*)?turned [0-9.]+", string.Empty); }

	/// <summary>
	/// Keeps only the GUI part of a screen dump, everything before "shown:", so dumps compare equal
	/// even when what follows differs.
	/// </summary>
	static string Gui(string screen) { return screen.Substring(0, screen.IndexOf("shown:")); }

	[Fact]
	public void SaveToASlotAndLoadItAfterMorePlayAndAfterARestart()
	{
		string prefs = Prefs();
		// One session explores, views stats, saves to slot 1 and steps back. It then plays on and
		// loads slot 1, so its three maps are the saved state, a changed state and the loaded
		// state.
		string one = HostRun.Run(Explore + "; tile 6 7; wait 6; " + Turn + "; " + Stats + "; click M E N U; wait 0.5; click Save; wait 0.5; tap 743 523; wait 0.5; click Save; wait 0.5; screen; click B A C K; wait 0.5; map; "
			+ "click B A C K   T O   G A M E; wait 0.5; tile 6 7; wait 6; map; tile 5 7; wait 1; click M E N U; wait 0.5; click Load; wait 0.5; click 1. Dungeon, 18 Cards, Level 1; wait 3; map; screen", "--seed 2", prefs);
		// The third screen dump is the slot list after saving: slot 1 is named after the game and
		// the other five are still empty.
		string slots = Nth(one, "screen", 3);
		Assert.Contains("button (519, 196, 448x99) \"1. Dungeon, 18 Cards, Level 1\"", slots);
		Assert.Equal(5, Regex.Matches(slots, "\"---\"").Count);
		string saved = Plain(Nth(one, "map", 1));
		Assert.Contains("Chest (used)", saved);
		Assert.Contains("enemy Goblin level 1 health 5/7 mana 2/2 tile 6 7", saved);
		// Playing on changes the map, and loading the slot brings back exactly the saved one.
		Assert.NotEqual(saved, Plain(Nth(one, "map", 2)));
		Assert.Equal(saved, Plain(Nth(one, "map", 3)));
		Assert.Contains("text \"Dungeon: 1 - Cards: 18 - You are stuffed.\"", HostRun.After(one, "screen"));

		// A second session with another seed but the same prefs file starts at the main menu and
		// loads the same slot. It gets the same map and the same GUI on both stats screens, so the
		// slot holds all that they show.
		string two = HostRun.Run("wait 2; click Load; wait 0.5; click B A C K; wait 0.5; screen; click Load; wait 0.5; click 1. Dungeon, 18 Cards, Level 1; wait 3; map; " + Stats, "--seed 5", prefs);
		File.Delete(prefs);
		Assert.Contains("\"Start New Adventure\"", Nth(two, "screen", 1));
		Assert.Equal(saved, Plain(Nth(two, "map", 1)));
		Assert.Contains("\"Selected Item: +2/+0 Short Sword 97%\"", Nth(one, "screen", 1));
		Assert.Equal(Gui(Nth(one, "screen", 1)), Gui(Nth(two, "screen", 2)));
		Assert.Equal(Gui(Nth(one, "screen", 2)), Gui(Nth(two, "screen", 3)));
	}

	[Fact]
	public void ContinueGoesOnAfterARestartUntilTheHeroDies()
	{
		string prefs = Prefs();
		string one = HostRun.Run(Explore + "; map; quit", "--seed 2", prefs);
		// Fifteen rounds of stepping back and forth between tiles 6 7 and 7 6 keep the hero
		// fighting the goblins until it dies.
		string fight = string.Concat(Enumerable.Repeat("tile 6 7; wait 3; tile 7 6; wait 3; ", 15));
		// Continue in a new session brings back the map the first session quit on.
		string two = HostRun.Run("wait 2; screen; click Continue Current Game; wait 3; map; " + fight + "wait 5; click B A C K   T O   M A I N M E N U; wait 1; screen; quit", "--seed 2", prefs);
		string three = HostRun.Run("wait 2; screen", "--seed 2", prefs);
		File.Delete(prefs);
		Assert.Contains("\"Continue Current Game\"", Nth(two, "screen", 1));
		Assert.Equal(Plain(Nth(one, "map", 1)), Plain(Nth(two, "map", 1)));
		Assert.DoesNotContain("no control reads", two);
		// Once the hero has died the main menu no longer offers Continue, both in this session and
		// in a fresh one.
		Assert.DoesNotContain("Continue Current Game", Nth(two, "screen", 2));
		Assert.DoesNotContain("Continue Current Game", three);
	}

	[Fact]
	public void ContinueOnASaveTooNewToReadStartsANewGameAtItsIntro()
	{
		string prefs = Prefs();
		// The save line starts with 8410, one above the 8409 that the save text in RulesTests
		// starts with. Continue rejects it with an error, and the game starts fresh at its intro
		// with card 0 0 of template 0.
		File.WriteAllText(prefs, "save\t8410 2 5 0 4500 1250 1 10 \n");
		string output = HostRun.Run("wait 2; click Continue Current Game; wait 1; screen; click S T A R T   G A M E; wait 5; map", "--seed 2", prefs);
		File.Delete(prefs);
		Assert.Contains("[error] too new version of save file!", output);
		Assert.Contains("\"S T A R T   G A M E\"", Nth(output, "screen", 1));
		Assert.Contains("card 0 0 template 0", Nth(output, "map", 1));
	}

	[Fact]
	public void OptionsChangeMusicSoundAndModeAndAreKeptAfterARestart()
	{
		string prefs = Prefs();
		// Session one picks Song 2, clicks it again, turns sound effects off and clicks the mode
		// button twice. Session two sees the result after a restart and then changes each setting
		// again.
		string one = HostRun.Run("wait 2; click Options; wait 0.5; click Song 2; wait 0.5; screen; click Song 2; wait 0.5; click Sound Effects are ON!; wait 0.5; click Mode 1 - ALL Characters Animated; wait 0.5; click Mode 2 - Hero ONLY Animated; wait 0.5; click B A C K; wait 0.5; " + HostRun.NewGame, "--seed 2", prefs);
		string two = HostRun.Run("wait 2; click Options; wait 0.5; screen; click Random; wait 0.5; click Sound Effects are OFF.; wait 0.5; click Mode 3 - Characters NOT Animated; wait 0.5; screen; click B A C K; wait 0.5; " + HostRun.NewGame, "--seed 2", prefs);
		File.Delete(prefs);
		Assert.Equal("[sound] song2", Nth(one, "click Song 2", 1));
		Assert.Contains("toggle on (424, 236, 175x99) \"Song 2\"", Nth(one, "screen", 1));
		// The second click on Song 2 prints nothing, and the next session shows no song toggled
		// on.
		Assert.Equal(string.Empty, Nth(one, "click Song 2", 2));
		// With sound effects off, starting a new game plays no sound at all.
		Assert.DoesNotContain("[sound]", one.Substring(one.IndexOf("> click B A C K")));
		string kept = Nth(two, "screen", 1);
		Assert.DoesNotContain("toggle on", kept);
		Assert.Contains("\"Sound Effects are OFF.\"", kept);
		// The mode button shows the current mode and each click moves on: clicking Mode 1, then
		// Mode 2, leaves Mode 3, and one more click wraps back to Mode 1.
		Assert.Contains("\"Mode 3 - Characters NOT Animated\"", kept);
		Assert.StartsWith("[sound] song", Nth(two, "click Random", 1));
		string changed = Nth(two, "screen", 2);
		Assert.Contains("toggle on (61, 236, 175x99) \"Random\"", changed);
		Assert.Contains("toggle on (56, 339, 911x99) \"Sound Effects are ON!\"", changed);
		Assert.Contains("\"Mode 1 - ALL Characters Animated\"", changed);
		// With sound effects back on, the new game's card drop sound is heard.
		Assert.Contains("[sound] cardDrop", two.Substring(two.IndexOf("> click B A C K")));
	}

	[Fact]
	public void HelpShowsTopicsAndPagesAcrossTexts()
	{
		// The topic list shows BASICS, FIGHTING and MAGIC first. Basics has three pages: the first
		// has no Prev. Page and the last has no Next Page. Each Back goes up one level, from page
		// to topic list to main menu.
		string output = HostRun.Run("wait 2; click Help; wait 0.5; screen; click BASICS; wait 0.5; screen; click Next Page; wait 0.5; click Next Page; wait 0.5; screen; click Prev. Page; wait 0.5; screen; click B A C K; wait 0.5; screen; click B A C K; wait 0.5; screen");
		Assert.Equal(new[] { "\"BASICS\"", "\"FIGHTING\"", "\"MAGIC\"" }, Regex.Matches(Nth(output, "screen", 1), "\"[A-Z]+\"").Select(m => m.Value).Take(3));
		string first = Nth(output, "screen", 2);
		Assert.Contains("\"Help: Basics, Page 1/3 (Moving)\"", first);
		Assert.Contains("picture (54, 196, 478x318) \"help picture 1\"", first);
		Assert.Contains("\"Choose a floor tile to walk there.\\n\tYour Speed", first);
		Assert.DoesNotContain("Prev. Page", first);
		string third = Nth(output, "screen", 3);
		Assert.Contains("\"Help: Basics, Page 3/3 (Exploring)\"", third);
		Assert.DoesNotContain("Next Page", third);
		Assert.Contains("\"Help: Basics, Page 2/3 (Moving)\"", Nth(output, "screen", 4));
		Assert.Contains("\"BASICS\"", Nth(output, "screen", 5));
		Assert.Contains("\"Start New Adventure\"", Nth(output, "screen", 6));
	}

	[Fact]
	public void CreditsShowTheTextAndTheStudioPage()
	{
		// Clicking the studio link prints the host's open url line, and Back returns to the main
		// menu.
		string output = HostRun.Run("wait 2; click Credits; wait 0.5; screen; click WWW . STUDIO . EXAMPLE; wait 0.5; click B A C K; wait 0.5; screen");
		Assert.Contains("SAM SAMPLE (Game Design, Scripting)", Nth(output, "screen", 1));
		Assert.Contains("[open url] http://www.studio.example\n", output);
		Assert.Contains("\"Start New Adventure\"", Nth(output, "screen", 2));
	}

	[Fact]
	public void FreeVersionsNameThemselvesSellTheFullGameAndOfferOneSong()
	{
		// Each free version runs with its own version argument, paired with the pattern of the
		// store address its buy button must open.
		foreach (var v in new[] { Tuple.Create("FreeNormal", "\\[open url\\] http://www\\.studio\\.example/projectpages/\\w+/buy-pc\\.html\n"), Tuple.Create("FreeDesura", "\\[open url\\] http://www\\.desura\\.com/games/\\w+\n") }) {
			string output = HostRun.Run("wait 2; screen; click B U Y   T H E   F U L L   G A M E   N O W !; wait 0.5; click Options; wait 0.5; screen; click Music ON!; wait 0.5; click Music off.; wait 0.5", "--seed 2 --version " + v.Item1);
			Assert.Matches("label \\(27, 81, 970x604\\) \"[A-Z ]+ \\( F R E E   V E R S I O N \\)\"", Nth(output, "screen", 1));
			Assert.Matches(v.Item2, output);
			string options = Nth(output, "screen", 2);
			// Free versions offer one music toggle and no song choice. Switching it off and back
			// on starts song1, printed on the click of the off label.
			Assert.Contains("toggle on (243, 236, 175x99) \"Music ON!\"", options);
			Assert.DoesNotContain("Song", options);
			Assert.Equal("[sound] song1", Nth(output, "click Music off.", 1));
		}
	}

	[Fact]
	public void SticksPanTurnAndZoomAndFocusReturnsToTheHero()
	{
		// Puts two fingers 200 px apart, spreads them to 400 px, closes them to 20 px, then dumps
		// the screen after release.
		string zoom = "touch 0 began 400 400; touch 1 began 600 400; wait 0.1; touch 0 moved 300 400; touch 1 moved 700 400; wait 0.1; touch 0 moved 490 400; touch 1 moved 510 400; wait 0.1; touch 0 ended 490 400; touch 1 ended 510 400; wait 0.3; screen";
		// The left stick at 45 384 is pushed 35 px right and 36 px up for a second, then released.
		string output = HostRun.Run(HostRun.NewGame + "; screen; touch 0 began 45 384; wait 0.1; touch 0 moved 80 420; wait 1; touch 0 ended 80 420; wait 0.5; screen; " + Turn + "; screen; "
			+ zoom + "; tap 45 475; wait 0.2; screen");
		Func<int, string> hero = n => Regex.Match(Nth(output, "screen", n), "hero .* at \\(\\d+, \\d+\\)").Value;
		Assert.EndsWith("at (512, 386)", hero(1));
		// Pushed right and up, the stick pans the view right and forward, whatever the camera's turn: the hero moves left and down.
		Assert.EndsWith("at (175, 142)", hero(2));
		// Once the view has moved off the hero the focus button appears. The later tap at 45 475
		// brings the hero back to the middle of the screen, 512 across, and the hero says one of
		// the listed lines.
		Assert.Contains("texture Focus Button (9, 439, 73x73)", Nth(output, "screen", 2));
		// Turning and zooming each move the hero's point on the screen.
		Assert.NotEqual(hero(2), hero(3));
		Assert.NotEqual(hero(3), hero(4));
		string focused = Nth(output, "screen", 5);
		Assert.Matches("at \\(512, 38[5-7]\\)$", hero(5));
		Assert.Matches("text \"(What's up\\?|Nice game, isn't it\\?|I need a stronger weapon!|Ah! There I am!|Exciting times, these days\\.|Hey!|More beer! \\*burps\\*)\"", focused);
	}

	[Fact]
	public void MessagesFloatUpAndFadeAlsoOnAnOpenScreen()
	{
		// The -2 shown after stepping onto tile 6 7 has a larger y in the second dump, 0.3 s
		// later, and is gone three seconds after that.
		string output = HostRun.Run(Explore + "; tile 6 7; wait 1; screen; wait 0.3; screen; wait 3; screen");
		Func<int, Match> number = n => Regex.Match(Nth(output, "screen", n), "text \"-2\" at \\((\\d+), (\\d+)\\)");
		Assert.True(number(1).Success);
		Assert.True(int.Parse(number(2).Groups[2].Value) > int.Parse(number(1).Groups[2].Value));
		Assert.False(number(3).Success);

		// The second session quaffs from an item's screen, so the message label is checked while
		// that screen is still open. Its y gets smaller between dumps and it is gone two seconds
		// later.
		string open = HostRun.Run(HostRun.NewGame + "; tile 2 1; wait 0.5; click 3; wait 0.5; click quaff; wait 0.1; screen; wait 0.6; screen; wait 2; screen");
		Func<int, Match> label = n => Regex.Match(Nth(open, "screen", n), "label \\(\\d+, (\\d+), 1024x768\\) \"Health Potion quaffed.\"");
		Assert.True(int.Parse(label(2).Groups[1].Value) < int.Parse(label(1).Groups[1].Value));
		Assert.False(label(3).Success);
	}
}
