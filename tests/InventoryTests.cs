using System.Linq;
using Xunit;

/// <summary>The inventory, the items and the decorations, through the host.</summary>
public class InventoryTests
{
	/// <summary>What each "screen" or "map" printed, in order.</summary>
	static string[] Shown(string output)
	{
		return output.Split("\n> ").Where(s => s.StartsWith("screen") || s.StartsWith("map")).ToArray();
	}

	/// <summary>Walks: "X Y" taps a tile and waits a turn, "@X Y" taps an arrow and waits for the new card.</summary>
	static string Steps(string steps)
	{
		return string.Concat(steps.Split(',').Select(s => s[0] == '@' ? "tap " + s.Substring(1) + "; wait 3; " : "tile " + s + "; wait 1.5; "));
	}

	/// <summary>Walks onto a tile, opens the inventory there and picks up the first item on the floor.</summary>
	static string Pick(string tile)
	{
		return "tile " + tile + "; wait 1.5; tile " + tile + "; wait 0.5; tap 502 294; wait 0.3; ";
	}

	const string Turn = "touch 1 began 977 385; wait 0.1; touch 1 moved 1015 385; wait 2; touch 1 ended 1015 385; wait 0.2; ";

	[Fact]
	public void InventoryOpensUsesDropsAndPicksUp()
	{
		string drop = "click 1; wait 0.1; click drop; wait 0.1; ";
		string[] s = Shown(HostRun.Run(HostRun.NewGame + "; tile 2 1; wait 1; screen; click 3; wait 0.1; screen; click b a c k; wait 0.1; "
			+ "click View Stats and Skills; wait 0.1; screen; click View Inventory; wait 0.1; " + drop + drop + drop + drop + "screen; click O K; wait 1; "
			+ "tile 2 1; wait 0.5; tap 502 294; wait 0.3; screen; click View Stats and Skills; wait 0.1; screen; click M E N U; wait 0.1; screen", "--seed 2"));
		// The hero's four items in the first of ten numbered slots, his carrying limit at strength 2.
		Assert.Contains("\"Your Inventory\"", s[0]);
		Assert.Contains("toggle (132, 287, 82x82) \"4\"", s[0]);
		Assert.Contains("label (380, 287, 82x82) \"10\"", s[0]);
		Assert.DoesNotContain("\"11\"", s[0]);
		Assert.Contains("\"Selected Item: Health Potion\"", s[1]);
		Assert.Contains("button (224, 229, 249x115) \"quaff\"", s[1]);
		Assert.Contains("\"Statistics and Skills - Level 1\"", s[2]);
		Assert.Contains("HIT CHANCE: 4\\nMAX. ATTACK: 6", s[2]);
		Assert.Contains("Block: 1 (+1)", s[2]);
		// All four dropped on his tile; the empty inventory then runs a second on the game screen.
		Assert.Contains("items Wooden Shield, Short Sword, Health Potion, Mana Potion at (512, 384) tile 2 1", s[3]);
		Assert.Contains("\"Items on floor:\\n(tap to pick up)\"", s[3]);
		Assert.Contains("label (49, 204, 82x82) \"1\"", s[3]);
		Assert.Contains("\"Picked up Wooden Shield.\"", s[4]);
		Assert.Contains("items Short Sword, Health Potion, Mana Potion at", s[4]);
		// Unequipped after the drop: no weapon, no armour bonus.
		Assert.Contains("MAX. ATTACK: 2", s[5]);
		Assert.Contains("Block: 1\\n", s[5]);
		Assert.Contains("\"B A C K   T O   G A M E\"", s[6]);
	}

	[Fact]
	public void ItemsEquipAndCardScrollsCancelAndTurn()
	{
		string[] s = Shown(HostRun.Run(HostRun.NewGame + "; " + Pick("3 1") + Turn + Pick("3 1")
			+ "click 5; wait 0.2; screen; click conjure; wait 0.5; screen; tap 300 700; wait 0.3; screen; wait 1; " + Pick("2 2")
			+ "click View Stats and Skills; wait 0.2; screen; click View Inventory; wait 0.2; click 5; wait 0.2; click equip; wait 0.2; click View Stats and Skills; wait 0.2; screen; "
			+ "click O K; wait 0.3; " + Pick("2 3") + "click 3; wait 0.2; click drop; wait 0.2; click 5; wait 0.2; click conjure; wait 0.5; map; tile 1 1; wait 2.5; map", "--seed 24"));
		Assert.Contains("\"Selected Item: Scroll of Turning Cost: 3 Mana\"", s[0]);
		Assert.Contains("text \"PICK A CARD TO ROTATE IT!\"", s[1]);
		Assert.Contains("mana 7/10", s[1]);
		Assert.Contains("text \"PICKING CARD CANCELED!\"", s[2]);
		// The Iron Helmet adds to the block of the Wooden Shield.
		Assert.Contains("Block: 1 (+1)", s[3]);
		Assert.Contains("Block: 1 (+3)", s[4]);
		Assert.Contains("\"Equipped Iron Helmet.\"", s[4]);
		// The picked card turns a quarter or more, the hero, the sword and the entrance with it.
		Assert.Contains("card 0 0 template 0 rotation 1", s[5]);
		Assert.Contains("hero Dwarf level 1 health 10/10 mana 4/10 tile 2 3 light intensity 0.50 range 4.00", s[5]);
		Assert.Contains("items Short Sword tile 2 3", s[5]);
		Assert.Contains("decoration Entrance turned 90.0 tile 4 2", s[5]);
		Assert.Contains("card 0 0 template 0 rotation 2", s[6]);
		Assert.Contains("tile 3 2", s[6].Split('\n').Single(l => l.Contains("hero Dwarf")));
		Assert.Contains("items Short Sword tile 3 2", s[6]);
		Assert.Contains("decoration Entrance turned 180.0 tile 2 0", s[6]);
	}

	[Fact]
	public void FountainChestAndLadderToTheNextDungeon()
	{
		// Seed 5: items, a torch lit, a book read, two cards down to a health fountain and a chest.
		string[] s = Shown(HostRun.Run(HostRun.NewGame + "; tile 3 3; wait 0.5; click View Stats and Skills; wait 0.2; click O K; wait 0.3; "
			+ Pick("3 2") + "click O K; wait 0.3; " + Pick("3 1") + "click O K; wait 0.3; " + Pick("2 1") + "click View Stats and Skills; wait 0.2; click View Inventory; wait 0.2; click 6; wait 0.2; click equip; wait 0.3; "
			+ "click View Stats and Skills; wait 0.2; click O K; wait 0.3; " + Pick("3 2")
			+ "touch 1 began 977 385; wait 0.1; touch 1 moved 1015 385; wait 1; touch 1 ended 1015 385; wait 0.2; tile 3 2; wait 0.5; tap 502 294; wait 0.3; click 5; wait 0.2; click light; wait 0.3; click O K; wait 0.3; "
			+ Steps("2 1,2 0,@471 294,2 -2") + "tile 2 -2; wait 0.5; tap 502 294; wait 0.3; tap 502 294; wait 0.3; click 7; wait 0.2; click read; wait 0.3; click C L O S E; wait 0.3; click O K; wait 0.3; "
			+ Steps("2 -4,2 -5,@472 296,1 -7,1 -8") + "tile 0 -9; wait 1.2; screen; wait 1; tile 1 -9; wait 2.5; map; wait 1; tile 1 -9; wait 1.2; screen", "--seed 5"));
		Assert.Contains("text \"\"I'm already in good health!\"\"", s[0]);
		Assert.Contains("decoration Chest (used) turned 0.0 tile 1 -9", s[1]);
		Assert.Contains("items Scroll of Destruction, Wooden Shield, Magic Missile tile 1 -8", s[1]);
		Assert.Contains("text \"Empty!\"", s[2]);
		Assert.DoesNotContain("items Scroll of Destruction, Wooden Shield, Magic Missile, ", s[2]);

		// Seed 6: eight cards to the ladder, the story's diary picked up and read, then down.
		string way = Steps("4 2,@573 407,2 2,0 2,@438 308,2 2,2 4,@452 406,2 5,2 5,2 5,2 2,2 0,@586 308,3 1,2 -1,2 -1,2 -2,2 -3,2 -3,2 -3,3 -3,4 -3,@572 406,2 -3,0 -3,@439 309,2 -3,2 -5,@581 312,2 -3");
		s = Shown(HostRun.Run(HostRun.NewGame + "; " + way + "tile 2 -3; wait 0.5; tap 502 294; wait 0.3; tap 502 294; wait 0.3; tap 502 294; wait 0.3; "
			+ "click 5; wait 0.2; click read; wait 0.3; screen; click C L O S E; wait 0.3; click O K; wait 0.3; tile 2 -5; wait 1.5; map; tile 2 -6; wait 2.5; screen; wait 3; map; " + Turn + "tile 3 2; wait 0.5; screen", "--seed 6"));
		Assert.Contains("\"Day 12: The rats grow bolder.\\nDay 15: I heard wings in the dark.\\nDay 16: The ladder must be near the chasm.\"", s[0]);
		Assert.Contains("decoration Ladder turned 270.0 tile 2 -6", s[1]);
		Assert.Contains("text \"Dungeon: 2 - Cards: 20 - You are well fed.\"", s[2]);
		Assert.Contains("text \"Dungeon 2 reached:\\nThe Deep Vault\"", s[2]);
		Assert.Contains("Dungeon 2 \"The Deep Vault\", cards left 20", s[3]);
		Assert.Contains("card 0 0 template 0 rotation 3", s[3]);
		Assert.Contains("hero Dwarf level 1 health 8/10", s[3]);
		// His shield, sword, two health potions, mana potion and helmet came along; the diary stayed.
		string[] pictures = s[4].Split('\n').Where(l => l.Contains("\"item picture")).Select(l => l.Substring(l.IndexOf('"'))).ToArray();
		Assert.Equal(new[] { "\"item picture 0\"", "\"item picture 10\"", "\"item picture 18\"", "\"item picture 15\"", "\"item picture 18\"", "\"item picture 5\"" }, pictures);
	}
}
