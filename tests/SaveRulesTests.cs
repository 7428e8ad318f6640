/*
 * Drives the game's save, options and help classes directly inside the host scene and checks the
 * rules they keep. Each test first calls Setup, which rebuilds the scene and deletes the stored
 * keys, so no test sees another's data. The slot test fills GameSave.data, then saves and reloads
 * it. The options test writes and reads the options text. The help test reaches private GUIMgr
 * members by reflection. The reload test turns a live game into text and rebuilds the game from
 * that text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>The rules behind saving, loading, options and help, through the game's own classes.</summary>
public class SaveRulesTests
{
	/// <summary>The host's scene; each test starts with no saves or options.</summary>
	static void Setup()
	{
		HostRun.FreshScene();
		// Clears save1 to save6 and saveDesc1 to saveDesc6 besides the unnumbered save and options
		// keys; any slot numbered above 6 is left as it was.
		foreach (string key in new[] { "save", "options" }.Concat(Enumerable.Range(1, 6).SelectMany(n => new[] { "save" + n, "saveDesc" + n }))) PlayerPrefs.DeleteKey(key);
	}

	[Fact]
	public void SlotsSaveLoadAndDescribeGames()
	{
		Setup();
		GameSaveData d = GameSave.data;
		d.dungeonLevel = 2;
		d.dungeonCards = 15;
		d.cameraRotation = 135f;
		d.cameraZoomFactor = 12.5f;
		d.foodTableCard = 7;
		d.storyContentLeft = new List<int> { 0, 2 };
		d.cards.Add(new GameSaveDataCard(0, 1, 3, 2));
		d.usableDecorations.Add(new GameSaveDataUsableDecoration(0, 1, 7, 4) { wasUsed = true });
		d.creatures.Add(new GameSaveDataCreature(0, 1, 12, 0) { level = 4, isControlledByPlayer = true, hostile = false, experience = 33, health = 17, mana = 5 });
		d.creatures.Add(new GameSaveDataCreature(0, 1, 8, 2) { level = 3, startLevel = 2, randomSeed = 4242 });
		d.items.Add(new GameSaveDataItem(10) { cardX = 0, cardY = 1, tile = 12, inCreature = true, equipped = true, startLevel = 1, randomSeed = 77, condition = 31 });
		d.mainCharacterSkills = new int[] { 3, 2, 1, 30, 12, 1, 1, 1, 2, 1, 1, 2, 1 };
		d.statsSlainMonsters = 5;

		Assert.False(GameSave.HasSave(2));
		Assert.Equal("---", GameSave.GetDescription(2));
		GameSave.Save(2);
		Assert.True(GameSave.HasSave(2));
		// Saving into slot 2 leaves the unnumbered running-game save untouched, so Continue would
		// still not be offered.
		Assert.False(GameSave.HasSave());
		// The description is built from the saved data: dungeon level 2, 15 dungeon cards and
		// level 4. Level 4 matches the player-controlled creature, not the second creature at
		// level 3.
		Assert.Equal("2. Dungeon, 15 Cards, Level 4", GameSave.GetDescription(2));
		Assert.Equal("---", GameSave.GetDescription(3));

		// Replacing data with a fresh object proves that the values checked below come from the
		// stored text, not from the object filled above.
		GameSave.data = new GameSaveData();
		// Slot 3 was never written, so Load reports false before slot 2 is tried.
		Assert.False(GameSave.Load(3));
		Assert.True(GameSave.Load(2));
		GameSaveData l = GameSave.data;
		// version is never assigned above, yet the test expects 9 after loading.
		Assert.Equal(new[] { 9, 2, 15, 7 }, new[] { l.version, l.dungeonLevel, l.dungeonCards, l.foodTableCard });
		Assert.Equal(Tuple.Create(135f, 12.5f), Tuple.Create(l.cameraRotation, l.cameraZoomFactor));
		Assert.Equal(new List<int> { 0, 2 }, l.storyContentLeft);
		Assert.True(l.usableDecorations.Single().wasUsed);
		// Creatures are compared through their own text form, so every field CreateText writes
		// must survive the round trip.
		Assert.Equal(d.creatures.Select(c => c.CreateText()), l.creatures.Select(c => c.CreateText()));
		Assert.Equal(31, l.items.Single().condition);
		Assert.Equal(d.mainCharacterSkills, l.mainCharacterSkills);
		Assert.Equal(5, l.statsSlainMonsters);
	}

	[Fact]
	public void OptionsAreSavedAndOlderShorterTextsLoadWithDefaults()
	{
		Setup();
		GameMgr g = GameMgr.i;
		g.musicActive = true;
		g.musicChosen = 3;
		g.creaturesFastMode = 2;
		g.soundActive = false;
		g.SaveOptions();
		// Options are written as four space-separated numbers: music on, music chosen, fast mode,
		// sound on, with each boolean as 1 or 0.
		Assert.Equal("1 3 2 0", PlayerPrefs.GetString("options"));
		g.musicChosen = 0;
		g.creaturesFastMode = 0;
		g.soundActive = true;
		g.LoadOptions();
		Assert.Equal(Tuple.Create(true, 3, 2, false), Tuple.Create(g.musicActive, g.musicChosen, g.creaturesFastMode, g.soundActive));

		// Each text sets only its leading fields. Sound and fast mode are given non-default values
		// first, so each case shows that missing fields fall back to true and 0. For example "0 4"
		// gives music off, track 4, fast mode 0 and sound on.
		foreach (var c in new[] {
			Tuple.Create("0 2 1", Tuple.Create(false, 2, 1, true)),
			Tuple.Create("0 4", Tuple.Create(false, 4, 0, true)),
			Tuple.Create("1", Tuple.Create(true, 0, 0, true)),
		}) {
			g.soundActive = false;
			g.creaturesFastMode = 2;
			PlayerPrefs.SetString("options", c.Item1);
			g.LoadOptions();
			Assert.Equal(c.Item2, Tuple.Create(g.musicActive, g.musicChosen, g.creaturesFastMode, g.soundActive));
		}

		// With no options key at all, every field takes its default.
		PlayerPrefs.DeleteKey("options");
		g.LoadOptions();
		Assert.Equal(Tuple.Create(true, 0, 0, true), Tuple.Create(g.musicActive, g.musicChosen, g.creaturesFastMode, g.soundActive));
		// Under FreeNormal, LoadOptions picks track 1 even with no stored options; Full is set
		// back before the assert so the rest of the scene runs as Full.
		g.version = global::Version.FreeNormal;
		g.LoadOptions();
		g.version = global::Version.Full;
		Assert.Equal(1, g.musicChosen);
	}

	[Fact]
	public void HelpIsReadIntoTopicsPagesAndLinkedTexts()
	{
		Setup();
		GUIMgr gui = GUIMgr.i;
		// LoadHelp and helpTopics are private and found by name, so renaming either breaks this
		// test when it runs, not when it compiles.
		typeof(GUIMgr).GetMethod("LoadHelp", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(gui, null);
		var topics = (Dictionary<string, HelpTopic>)typeof(GUIMgr).GetField("helpTopics", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(gui);

		Assert.Equal(new[] { "Basics", "Fighting", "Magic" }, topics.Keys);
		// Start screens add up the page counts before them: Basics has 3 pages, so Fighting starts
		// at 0+3=3, and Magic starts at 3+2=5.
		Assert.Equal(new[] { 0, 3, 5 }, topics.Values.Select(t => t.startScreenNumber));
		Assert.Equal(new[] { 3, 2, 2 }, topics.Values.Select(t => t.numberOfPages));

		List<HelpText> basics = topics["Basics"].helpTexts;
		Assert.Equal(new[] { "Moving", "Exploring" }, basics.Select(t => t.name));
		Assert.Equal(new[] { 0, 2 }, basics.Select(t => t.startPageNumber));
		// A help text keeps its line breaks and tabs as real characters.
		Assert.Equal("Choose a floor tile to walk there.\n\tYour Speed decides how many tiles you walk in one turn.", basics[0].contents[0]);
		// Texts within a topic are linked in order through next and prev; the last text has no
		// next, and a lone text links to nothing.
		Assert.Same(basics[1], basics[0].next);
		Assert.Same(basics[0], basics[1].prev);
		Assert.Null(basics[1].next);
		Assert.Single(topics["Fighting"].helpTexts);
		Assert.Null(topics["Fighting"].helpTexts[0].next);
	}

	[Fact]
	public void ReloadRebuildsLevelUpsAndItemRollsFromTheirSeeds()
	{
		Setup();
		// ResetEverything, one step, RestartGame and then 200 steps bring the new game far enough
		// for the card at Position.zero to exist.
		GameMgr.i.ResetEverything();
		Engine.Step();
		GameMgr.i.RestartGame();
		for (int f = 0; f < 200; f++) Engine.Step();
		Card card = CardMgr.i.cards[Position.zero];
		Creature goblin = CreatureMgr.i.CreateCreature(1, card.GetRandomFreeTile(false), 3);
		Item sword = ItemMgr.i.CreateItem(10, card.GetRandomFreeTile(false), 4);
		int[] skills = goblin.skills.ToArray();
		int level = goblin.saveData.level, seed = goblin.saveData.randomSeed;
		int impact = sword.impact, bonus = sword.bonusMalus, itemSeed = sword.saveData.randomSeed;
		// The goblin must be above level 1, so that its skills include level-ups worth checking
		// after the reload.
		Assert.True(level > 1);

		// The whole save data becomes text before the reset; ReadText then parses that text back
		// and ReloadData rebuilds the world from it.
		string text = GameSave.data.CreateText();
		GameMgr.i.ResetEverything();
		Engine.Step();
		Assert.True(GameSave.data.ReadText(ref text));
		GameMgr.i.ReloadData();

		// Each object is found again by its seed, so that seed must occur only once. Level,
		// skills, impact and bonusMalus must then equal the values taken before the reset.
		Creature again = CreatureMgr.i.creatures.Single(c => c.saveData.randomSeed == seed);
		Assert.Equal(level, again.saveData.level);
		Assert.Equal(skills, again.skills);
		Item same = ItemMgr.i.items.Single(i => i.saveData.randomSeed == itemSeed);
		Assert.Equal(Tuple.Create(impact, bonus), Tuple.Create(same.impact, same.bonusMalus));

		// The hero's death forgets the running game, so Continue is no longer offered.
		GameSave.Save();
		Assert.True(GameSave.HasSave());
		// Removing the main character with true as the second argument deletes the running-game
		// save.
		CreatureMgr.i.RemoveCreature(GameMgr.i.mainCharacter, true);
		Assert.False(GameSave.HasSave());
	}
}
