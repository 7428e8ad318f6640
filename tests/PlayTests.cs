using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>Walk, explore, creature turns, melee, ranged, level up, death, wait and talk, through the host.</summary>
public class PlayTests
{
	/// <summary>A new game with the seed, then the commands.</summary>
	static string Play(int seed, string commands)
	{
		return HostRun.Run(HostRun.NewGame + "; " + commands, "--seed " + seed);
	}

	/// <summary>The tile of the hero in each map and screen printed, in order.</summary>
	static string[] HeroTiles(string output)
	{
		return Regex.Matches(output, @"(?m)^  hero .* tile (-?\d+ -?\d+)( light .*)?$").Select(m => m.Groups[1].Value).ToArray();
	}

	/// <summary>Holds a touch on the hero's own tile (the camera centres it) for 2.2 s.</summary>
	const string Hold = "touch 0 began 512 384; wait 2.2; touch 0 ended 512 384; wait 0.2";

	[Fact]
	public void WalkMovesTheHeroAtMostSpeedTilesOntoFreeFloor()
	{
		// The hero starts on 2 1: 0 0 is a wall, 2 0 holds the entrance, 2 4 lies three steps away (Speed 2).
		string o = Play(2, "tile 0 0; wait 3; map; tile 2 0; wait 3; map; tile 2 4; wait 3; map; tile 1 2; wait 3; map");
		Assert.Equal(new[] { "2 1", "2 1", "2 3", "1 2" }, HeroTiles(o));
		Assert.Contains("[sound] walk0", o);
	}

	[Fact]
	public void ExploreLaysANewCardWithItsContentsFromAnArrow()
	{
		string o = Play(19, "tile 0 2; wait 3; screen; tap 581 312; wait 5; map; screen");
		Assert.Contains("arrow Arrow 3 at (583, 311)", o);
		string map = HostRun.After(o, "map");
		Assert.Contains("cards left 19", map);
		Assert.Contains("card -1 0 template", map);
		Assert.Contains("\"Dungeon: 1 - Cards: 19 - You are stuffed.\"", map);
		Assert.Matches(@"enemy Giant Rat .* tile -\d \d", map);
		Assert.Matches(@"decoration .* tile -\d \d", map);
		Assert.Matches(@"items .* tile -\d \d", map);
	}

	[Fact]
	public void CreaturesComeAndAttackAndHungerGrows()
	{
		// A bat that sees the hero flies to him and hits him.
		string o = Play(2, "tile 3 2; wait 3; tile 3 1; wait 3; tile 4 2; wait 3; tap 441 311; wait 5; tile 6 2; wait 3; tile 6 4; wait 3; tap 543 280; wait 5; "
			+ "tile 7 5; wait 3; tile 8 6; wait 3; tile 9 7; wait 3; tap 442 311; wait 5; tile 7 7; wait 3; tile 7 9; wait 3; tap 582 311; wait 5; map; "
			+ "tile 7 11; wait 3; map; tile 6 12; wait 3; map; tile 5 12; wait 3; map");
		string[] bat = Regex.Matches(o, @"enemy Cave Bat level 2 health \d+/8 mana 0/0 tile (\d+ 1\d)").Select(m => m.Groups[1].Value).ToArray();
		Assert.Equal(new[] { "8 12", "8 11", "7 12", "6 12" }, bat);
		Assert.Contains("hero Dwarf level 1 health 9/10 mana 10/10 tile 5 12", HostRun.After(o, "map"));

		// Each round the hero grows hungrier; when very hungry he loses health.
		o = Play(2, string.Concat(Enumerable.Repeat(Hold + "; screen; ", 110)));
		string[] words = Regex.Matches(o, "text \"(You are [a-z ]+!)\"").Select(m => m.Groups[1].Value).Distinct().ToArray();
		Assert.Equal(new[] { "You are well fed!", "You are a bit hungry!", "You are hungry!", "You are very hungry!" }, words);
		Assert.Contains("\"Dungeon: 1 - Cards: 20 - You are very hungry.\"", o);
		Assert.Contains("hero Dwarf level 1 health 8/10", o);
	}

	/// <summary>Seed 19: a new card with two rats, fights on it and beyond, until the hero reaches level 2.</summary>
	const string Fights = "tile 0 2; wait 3; tap 581 312; wait 5; tile -2 2; wait 3; tile -4 2; wait 3; tile -4 1; wait 3; tile -4 1; wait 3; tile -4 1; wait 3; tile -3 1; wait 3; "
		+ "tile -3 0; wait 3; tile -3 0; wait 3; tile -3 0; wait 3; tile -3 0; wait 3; tile -3 0; wait 3; tap 572 406; wait 5; tile -3 -1; wait 3; tile -4 1; wait 3; tile -5 2; wait 3; "
		+ "tap 584 309; wait 5; tile -7 2; wait 3; tile -7 1; wait 3; tile -7 1; wait 3";

	[Fact]
	public void MeleeHurtsKillsAndDropsItemsAndGivesExperience()
	{
		// Two rats and a goblin fall to the sword; what they carried lies on the floor.
		string o = Play(19, Fights.Replace("tile -4 1; wait 3; tile -4 1", "tile -4 1; wait 1; screen; wait 2; tile -4 1").Replace("tap 572", "map; tap 572") + "; screen");
		Assert.Matches("text \"-\\d+\" at", o.Substring(o.IndexOf("> screen")));
		Assert.DoesNotContain("Giant Rat", HostRun.After(o, "map").Split("> tap")[0]);
		Assert.Contains("items Pretzl tile -3 1", HostRun.After(o, "map"));
		Assert.Contains("[sound] levelUp", o);
		Assert.Contains("\"Level Up!\"", HostRun.After(o, "screen"));
	}

	[Fact]
	public void RangedShowsTheLineOfSightAndFires()
	{
		// The magic missile from the floor is equipped; a bat behind the walls, then in clear view, is shot at and pursues the hero.
		string o = Play(2, "tile 1 2; wait 3; tile 0 2; wait 3; tap 512 384; wait 1; tap 502 294; wait 1; click 5; wait 1; click equip; wait 1; click O K; wait 1; tap 572 406; wait 5; "
			+ "tile 2 2; wait 3; tile 4 2; wait 3; tap 444 312; wait 5; tile 2 2; wait 3; tile 2 4; wait 3; tap 583 311; wait 5; tile 2 6; wait 3; tile 3 7; wait 3; tile 4 7; wait 3; tap 442 311; wait 5; "
			+ "tap 264 332; wait 0.2; screen; wait 3; tile 6 7; wait 3; touch 0 began 360 390; wait 0.2; screen; touch 0 ended 360 390; wait 0.5; screen; wait 1; map; wait 3; map");
		string[] screens = o.Split("> screen").Skip(1).ToArray();
		Assert.Contains("text \"Can't see enemy!\"", screens[0]);
		Assert.Contains("enemy Cave Bat level 1 health 3/3 mana 0/0 at (264, 332) tile 8 5", screens[0]);
		Assert.Contains("line of sight from (512, 378) to (362, 382)", screens[1]);
		Assert.Contains("projectile Magic Projectile", screens[2]);
		string[] maps = o.Split("> map").Skip(1).ToArray();
		Assert.Contains("hero Dwarf level 1 health 10/10 mana 8/10 tile 6 7", maps[0]);
		Assert.Contains("enemy Cave Bat level 1 health 2/3 mana 0/0 tile 8 6", maps[0]);
		// Hit, the bat that did not see the hero pursues him.
		Assert.Contains("enemy Cave Bat level 1 health 2/3 mana 0/0 tile 7 7", maps[1]);
	}

	[Fact]
	public void LevelUpRaisesTheChosenSkillsAndRefills()
	{
		string o = Play(19, Fights + "; wait 1; "
			// Strength, Health twice (its own "+" button), then Dodge (the last "+"), taken back with "-" and given again.
			+ "click Strength: 2; tap 218 442; wait 0.2; tap 218 442; wait 0.2; click +; wait 0.2; click -; wait 0.2; screen; click +; wait 0.2; screen; click Finish; wait 0.5; screen");
		string[] screens = o.Split("> screen").Skip(1).ToArray();
		Assert.Contains("toggle on (56, 202, 294x78) \"Strength: 2 + 1\"", screens[0]);
		Assert.Contains("\"Health: 10 + 10\"", screens[0]);
		Assert.Contains("\"Dodge: 1\"", screens[0]);
		Assert.DoesNotContain("Finish", screens[0]);
		Assert.Contains("\"Dodge: 1 + 1\"", screens[1]);
		string after = screens[2];
		Assert.Contains("text \"Level 2 reached!\"", after);
		Assert.Contains("hero Dwarf level 2 health 20/20 mana 10/10", after);
		Assert.DoesNotContain("Level Up!", after);
	}

	[Fact]
	public void DeathShowsTheMessageThenTheScoreAndResets()
	{
		string o = Play(6, "tile 4 2; wait 3; tap 573 407; wait 5; tile 2 2; wait 3; tile 0 2; wait 3; tap 444 312; wait 5; tile -1 2; wait 3; tile -1 2; wait 3; tile 2 2; wait 3; "
			+ "tile 2 4; wait 3; tap 451 407; wait 5; tile 2 5; wait 3; tile 2 5; wait 3; tile 2 2; wait 3; tile 2 0; wait 3; tap 581 312; wait 5; tile 2 -2; wait 3; tile 4 -2; wait 3; "
			+ "tap 611 383; wait 5; tile 5 -3; wait 3; tile 7 -3; wait 3; tile 8 -3; wait 3; map; screen; wait 3; screen; click Score; wait 0.5; screen; "
			+ "click B A C K   T O   M A I N M E N U; wait 1; screen");
		// Right after the last blow no hero is left and no message shows yet; it comes a few seconds later.
		string dead = HostRun.After(o, "map").Split("> wait 3")[0];
		Assert.DoesNotContain("  hero Dwarf", dead);
		Assert.DoesNotContain("Score", dead);
		string died = HostRun.After(o.Substring(0, o.LastIndexOf("> click Score")), "screen");
		Assert.Contains("picture (298, 257, 426x320) \"death picture\"", died);
		Assert.Contains("... survived 20 rounds!\\n... exposed 6 cards!\\n... killed 2 creatures!", o);
		string menu = HostRun.After(o, "screen");
		Assert.Contains("\"Start New Adventure\"", menu);
		Assert.DoesNotContain("Continue Current Game", menu);
	}

	[Fact]
	public void HoldingTheHerosTileForTwoSecondsWaits()
	{
		string o = Play(2, "touch 0 began 512 384; wait 1; screen; wait 1.2; screen; touch 0 ended 512 384; wait 0.2; screen; tile 2 3; wait 3; map");
		string[] screens = o.Split("> screen").Skip(1).ToArray();
		Assert.DoesNotContain("Waiting ...", screens[0]);
		Assert.Contains("text \"Waiting ...\"", screens[1]);
		Assert.DoesNotContain("Your Inventory", screens[2]);
		Assert.Equal("2 3", HeroTiles(HostRun.After(o, "map")).Single());
	}

	[Fact]
	public void WalkingIntoTheFriendShowsItsStory()
	{
		string o = Play(2, "tile 3 2; wait 3; tile 1 2; wait 3; tile 0 2; wait 3; tap 574 407; wait 5; tile 2 2; wait 3; tile 4 2; wait 3; tap 444 312; wait 5; tile 2 2; wait 3; tile 2 4; wait 3; "
			+ "tap 583 311; wait 5; tile 2 6; wait 3; tile 3 7; wait 3; tile 4 7; wait 3; tap 442 311; wait 5; tile 2 7; wait 3; tile 0 7; wait 3; tap 574 408; wait 5; map; "
			+ "tile -2 7; wait 1; screen; click C L O S E; wait 1; screen");
		Assert.Contains("friend Old Hermit level 4 health 18/18 mana 6/6 tile -2 7", o);
		string talk = HostRun.After(o.Substring(0, o.LastIndexOf("> click")), "screen");
		Assert.Contains("label (27, 81, 970x604) \"Ho there, little dwarf!\\nThe ladder down is somewhere in these halls.\\nFind it, and the deep vault awaits you.\"", talk);
		Assert.Contains("button (114, 548, 795x108) \"C L O S E\"", talk);
		Assert.DoesNotContain("C L O S E", HostRun.After(o, "screen"));
	}
}
