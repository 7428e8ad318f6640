/*
 * Checks the save text format, path finding, the probability and distance helpers and item naming
 * on hand-built objects, without a scene. FullData gives every field of a GameSaveData a distinct
 * value, so a text round trip shows which fields survive. Grid turns rows of characters into tiles
 * with their four neighbours linked. NewItem builds items whose condition is half of their start
 * condition.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>The rules that need no scene, through the game's own classes.</summary>
public class RulesTests
{
	static GameSaveData FullData()
	{
		// The object is made inactive before the component is added, so the manager exists as
		// CreatureMgr.i without being an active object.
		GameObject go = new GameObject("creatureMgr");
		go.SetActive(false);
		CreatureMgr.i = go.AddComponent<CreatureMgr>();
		// Each field gets a distinct value, so a field read into the wrong place shows up.
		// cameraRotation has three decimals to show how it is shortened.
		GameSaveData d = new GameSaveData { dungeonLevel = 3, dungeonCards = 17, levelUp = 2, cameraRotation = 1.237f, cameraZoomFactor = 0.5f, cameraIsLocked = false, foodTableCard = 4,
			storyContentLeft = new List<int> { 5, 7 }, mainCharacterSkills = new[] { 1, 2, 3 },
			statsOpenedCards = 11, statsWalkedTiles = 12, statsSurvivedRounds = 13, statsSlainMonsters = 14, statsPretzlsEaten = 15 };
		d.cards.Add(new GameSaveDataCard(1, -2, 6, 3));
		d.decorations.Add(new GameSaveDataDecoration(1, -2, 12, 4));
		d.usableDecorations.Add(new GameSaveDataUsableDecoration(1, -2, 8, 2) { wasUsed = true });
		d.creatures.Add(new GameSaveDataCreature(1, -2, 7, 9) { level = 4, startLevel = 2, randomSeed = 99, isControlledByPlayer = true, hostile = false, experience = 30, health = 20, mana = 8, full = 60,
			poisonCounter = 3, poisonImpact = 2, magicShieldCounter = 5, magicShieldImpact = 6, invisibilityCounter = 7, invisibilityImpact = 8, lightCounter = 9, storyIndex = 1 });
		d.items.Add(new GameSaveDataItem(5) { cardX = 1, cardY = -2, tile = 3, inCreature = true, equipped = true, startLevel = 2, randomSeed = 77, condition = 40, storyIndex = 6 });
		return d;
	}

	[Fact]
	public void SaveTextReadsBackFieldForField()
	{
		GameSaveData d = FullData();
		string text = d.CreateText();
		// After 8409 come level 3, 17 cards and levelUp 2. Then the camera's 1.237 written as 123,
		// 0.5 as 50 and the lock as 0, then foodTableCard 4. The story list follows as its count
		// 2, then 5 and 7, and the card list as count 1, then 1 -2 6 3.
		Assert.StartsWith("8409 3 17 2 123 50 0 4 2 5 7 1 1 -2 6 3 ", text);
		GameSave.data = new GameSaveData();
		Assert.True(GameSave.data.ReadText(ref text));
		GameSaveData r = GameSave.data;
		Assert.Equal(9, r.version);
		// The camera numbers keep two decimals, so 1.237 comes back as 1.23. creatureIndex, never
		// set here, reads back as -1, and version reads as 9 from the leading 8409.
		Assert.Equal(new object[] { 3, 17, 2, 1.23f, 0.5f, false, 4, -1 }, new object[] { r.dungeonLevel, r.dungeonCards, r.levelUp, r.cameraRotation, r.cameraZoomFactor, r.cameraIsLocked, r.foodTableCard, r.creatureIndex });
		Assert.Equal(d.storyContentLeft, r.storyContentLeft);
		Assert.Equal(d.mainCharacterSkills, r.mainCharacterSkills);
		Assert.Equal(new[] { 11, 12, 13, 14, 15 }, new[] { r.statsOpenedCards, r.statsWalkedTiles, r.statsSurvivedRounds, r.statsSlainMonsters, r.statsPretzlsEaten });
		// Each list entry writes the same text again once read back, so every field survived.
		Assert.Equal(d.cards[0].CreateText(), Assert.Single(r.cards).CreateText());
		Assert.Equal(d.decorations[0].CreateText(), Assert.Single(r.decorations).CreateText());
		Assert.Equal(d.usableDecorations[0].CreateText(), Assert.Single(r.usableDecorations).CreateText());
		Assert.True(r.usableDecorations[0].wasUsed);
		Assert.Equal(d.creatures[0].CreateText(), Assert.Single(r.creatures).CreateText());
		Assert.Equal(new object[] { 4, 99, true, false, 9, 1 }, new object[] { r.creatures[0].level, r.creatures[0].randomSeed, r.creatures[0].isControlledByPlayer, r.creatures[0].hostile, r.creatures[0].lightCounter, r.creatures[0].storyIndex });
		Assert.Equal(d.items[0].CreateText(), Assert.Single(r.items).CreateText());
		Assert.Equal(new object[] { 3, 5, true, true, 6, 40 }, new object[] { r.items[0].tile, r.items[0].index, r.items[0].inCreature, r.items[0].equipped, r.items[0].storyIndex, r.items[0].condition });
	}

	[Fact]
	public void OlderSaveTextLoadsWithoutTheNewFields()
	{
		// Version 8: no foodTableCard after the camera lock, no condition after an item's story index, no stats.
		string text = "8408 2 9 0 150 100 1 " + "1 3 " + "1 0 0 4 0 " + "0 " + "1 0 0 1 5 0 " + "0 1 0 0 2 1 2 -1 4 1 0 0 10 3 50 7 0 -1 -1 -1 -1 -1 -1 "
			+ "1 0 0 2 4 0 1 -1 0 3 " + "2 1 5 ";
		// A stat is set before reading. Version 8 text has no stats, so the value already in
		// GameSave.data is still 6 after ReadText.
		GameSave.data = new GameSaveData { statsSlainMonsters = 6 };
		Assert.True(GameSave.data.ReadText(ref text));
		GameSaveData r = GameSave.data;
		// Rotation 150 reads as 1.5 and the lock's 1 as true.
		Assert.Equal(new object[] { 8, 2, 9, 1.5f, true, 10, 0 }, new object[] { r.version, r.dungeonLevel, r.dungeonCards, r.cameraRotation, r.cameraIsLocked, r.foodTableCard, r.creatureIndex });
		Assert.Equal(new[] { 3 }, r.storyContentLeft);
		Assert.Equal(4, Assert.Single(r.cards).index);
		Assert.Empty(r.decorations);
		Assert.Equal(5, Assert.Single(r.usableDecorations).index);
		Assert.Equal(new object[] { 2, 3, 50, 7 }, new object[] { Assert.Single(r.creatures).level, r.creatures[0].mana, r.creatures[0].full, r.creatures[0].poisonCounter });
		GameSaveDataItem item = Assert.Single(r.items);
		// An item read from version 8 text has no condition and gets -1.
		Assert.Equal(new object[] { 2, 4, false, true, 3, -1 }, new object[] { item.tile, item.index, item.inCreature, item.equipped, item.storyIndex, item.condition });
		Assert.Equal(new[] { 1, 5 }, r.mainCharacterSkills);
		Assert.Equal(6, r.statsSlainMonsters);

		// Text one version ahead, 8410, is refused: ReadText returns false.
		string tooNew = "8410 2 9 0 ";
		Assert.False(new GameSaveData().ReadText(ref tooNew));
	}

	/// <summary>Tiles from rows of text, top row first: '#' wall, '.' floor, '~' abyss, 'o' floor with a decoration.</summary>
	static Tile[,] Grid(params string[] rows)
	{
		int h = rows.Length, w = rows[0].Length;
		Tile[,] t = new Tile[w, h];
		for (int y = 0; y < h; y++) {
			for (int x = 0; x < w; x++) {
				// Row h - 1 - y is read for each y, so y = 0 is the bottom text row and the first
				// string is the top.
				char c = rows[h - 1 - y][x];
				t[x, y] = new Tile { type = c == '#' ? TileType.Wall : c == '~' ? TileType.Abyss : TileType.Floor, hasDecoration = c == 'o', absPosition = new Position(x, y) };
			}
		}
		for (int y = 0; y < h; y++) {
			for (int x = 0; x < w; x++) {
				// Neighbours are listed up, right, down, left, with null where the grid ends; the
				// card test relies on index 1 being the east neighbour.
				t[x, y].neighbours = new[] { y + 1 < h ? t[x, y + 1] : null, x + 1 < w ? t[x + 1, y] : null, y > 0 ? t[x, y - 1] : null, x > 0 ? t[x - 1, y] : null };
			}
		}
		return t;
	}

	[Fact]
	public void FindPathGoesRoundWallsAndOccupiedTiles()
	{
		Tile[] path;
		Tile[,] t = Grid(
			".....",
			".###.",
			".....");
		// From the middle of the bottom row to the middle of the top row: round either end of the wall.
		Assert.True(Helpers.FindPath(t[2, 0], t[2, 2], out path, false, false));
		// Either way round the wall the shortest path has 6 steps, 7 tiles counting both ends: two
		// steps out to an end column, two up and two back.
		Assert.Equal(7, path.Length);
		Assert.Same(t[2, 0], path[0]);
		Assert.Same(t[2, 2], path[6]);
		for (int i = 1; i < path.Length; i++) {
			Assert.Equal(1, Position.GetManhattanDistance(path[i - 1].absPosition, path[i].absPosition));
			Assert.Equal(TileType.Floor, path[i].type);
		}

		// With the first flag true a decorated tile is never passed through. The path goes down a
		// row and back up, 5 tiles long. With no row to detour through, the search fails and path
		// is set to null.
		t = Grid(".o.", "...");
		Assert.True(Helpers.FindPath(t[0, 1], t[2, 1], out path, true, false));
		Assert.Equal(5, path.Length);
		Assert.DoesNotContain(t[1, 1], path);
		t = Grid(".o.");
		Assert.False(Helpers.FindPath(t[0, 0], t[2, 0], out path, true, false));
		Assert.Null(path);
		// The occupied tile itself may be the target, where a creature walks up to the one standing there.
		Assert.False(Helpers.FindPath(t[0, 0], t[1, 0], out path, false, false));
		Assert.True(Helpers.FindPath(t[0, 0], t[1, 0], out path, true, false));
		Assert.Equal(new[] { t[0, 0], t[1, 0] }, path);

		// The last flag opens abyss tiles while walls stay closed. The second grid therefore
		// detours through the abyss row, 5 tiles long, and a lone wall with no abyss beside it
		// still blocks.
		t = Grid(".~.", "###");
		Assert.False(Helpers.FindPath(t[0, 1], t[2, 1], out path, false, false));
		Assert.True(Helpers.FindPath(t[0, 1], t[2, 1], out path, false, true));
		Assert.Equal(new[] { t[0, 1], t[1, 1], t[2, 1] }, path);
		t = Grid(".#.", "~~~");
		Assert.True(Helpers.FindPath(t[0, 1], t[2, 1], out path, false, true));
		Assert.Equal(5, path.Length);
		Assert.DoesNotContain(t[1, 1], path);
		t = Grid(".#.");
		Assert.False(Helpers.FindPath(t[0, 0], t[2, 0], out path, false, true));
	}

	[Fact]
	public void ProbabilitiesAndDistances()
	{
		// The result is running totals divided by the sum. For 1, 0, 2, 2 the sum is 5, giving
		// 1/5, 1/5, 3/5 and 5/5. A zero weight repeats the previous total, and the list ends at 1.
		Assert.Equal(new[] { 0.25f, 1f }, Helpers.NormalizeProbabilites(new[] { 1, 3 }));
		Assert.Equal(new[] { 0.2f, 0.2f, 0.6f, 1f }, Helpers.NormalizeProbabilites(new[] { 1, 0, 2, 2 }));
		Assert.Equal(new[] { 1f }, Helpers.NormalizeProbabilites(new[] { 7 }));

		// From (1, 1) to (4, 5) the steps are 3 and 4. That gives straight distance 5, squared 25,
		// Manhattan 3 + 4 = 7 and its square 49. The distance from zero to (1, 1) is √2, which
		// GetDistance returns as 1.
		Position a = new Position(1, 1), b = new Position(4, 5);
		Assert.Equal(5, Position.GetDistance(a, b));
		Assert.Equal(1, Position.GetDistance(Position.zero, a));
		Assert.Equal(25, Position.GetSqrDistance(a, b));
		Assert.Equal(7, Position.GetManhattanDistance(b, a));
		Assert.Equal(49, Position.GetSqrManhattanDistance(a, b));
		Assert.True(a * 4 + new Position(0, 1) == new Position(4, 5));
		Assert.True(a.Equals(new Position(1, 1)));
		// Equals is false for a different position, a string and null.
		Assert.False(a.Equals(b) || a.Equals("1, 1") || a.Equals(null));
	}

	static Item NewItem(string name, ItemType type, WeaponType weapon, int level, int impact, int bonusMalus)
	{
		// Condition 1 out of a start condition of 2 shows as 50%.
		return new Item { template = new ItemTemplate { name = name, type = type, weaponType = weapon, startCondition = 2 }, level = level, impact = impact, bonusMalus = bonusMalus, saveData = new GameSaveDataItem(0) { condition = 1 } };
	}

	[Fact]
	public void ItemNamesHideDetailsBelowTheNeededIntelligence()
	{
		// The number given to GetName decides how much it shows, and true gives the bare name.
		// Weapons and armour show impact/bonus and condition even at 0, food only its name.
		Item sword = NewItem("Sword", ItemType.Weapon, WeaponType.Blade, 0, 2, -1);
		Assert.Equal("+2/-1 Sword 50%", sword.GetName(0));
		Assert.Equal("Sword", sword.GetName(0, true));
		Item mail = NewItem("Mail", ItemType.Armour, WeaponType.Count, 0, 3, 0);
		Assert.Equal("+3/+0 Mail 50%", mail.GetName(0));
		Assert.Equal("Pretzl", NewItem("Pretzl", ItemType.Food, WeaponType.Count, 5, 0, 0).GetName(0));

		// Cost: |impact| + |bonusMalus| / 2 (at least 1), plus the start condition: 3 + 2 + 2 = 7.
		Item[] magic = {
			NewItem("Fire Rune", ItemType.MagicRune, WeaponType.Count, 3, 3, 5),
			NewItem("Missile", ItemType.Weapon, WeaponType.MagicMissile, 3, 3, 5),
			NewItem("Scroll of Light", ItemType.MagicScroll, WeaponType.Count, 3, 3, 5),
			NewItem("Healing", ItemType.MagicPotion, WeaponType.Count, 3, 3, 5),
		};
		// Below 3 only the kind shows. At 3 the name shows too, plus the mana cost for all but the
		// potion. At 4 the impact is added, and for all but the missile weapon a (5s) part
		// matching the bonusMalus of 5.
		Assert.Equal(new[] { "Rune", "Rune", "Magic Scroll", "Potion" }, System.Array.ConvertAll(magic, i => i.GetName(2)));
		Assert.Equal(new[] { "Fire Rune Cost: 7 Mana", "Missile Cost: 7 Mana", "Scroll of Light Cost: 7 Mana", "Healing" }, System.Array.ConvertAll(magic, i => i.GetName(3)));
		Assert.Equal(new[] { "Fire Rune +3 (5s) Cost: 7 Mana", "Missile +3 Cost: 7 Mana", "Scroll of Light +3 (5s) Cost: 7 Mana", "Healing +3 (5s)" }, System.Array.ConvertAll(magic, i => i.GetName(4)));
		Assert.Equal(new[] { "Fire Rune", "Missile", "Scroll of Light", "Healing" }, System.Array.ConvertAll(magic, i => i.GetName(4, true)));
	}
}
