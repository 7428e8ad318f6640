/*
 * Drives the inventory, item, decoration and card rules directly through the game's managers
 * inside a host scene, then checks the objects they change and GameSave.data. Scene resets the
 * host and builds level 1's first card at (0, 0). Hero makes a bare creature, linked both ways to
 * a tile when one is given. Make builds an item with only a template and a fresh save entry. Tests
 * that need the full game loop advance time with Frames, which counts thirty engine steps per
 * second.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The rules under the inventory, items and decorations: equipping, the inventory's order, item stacks, item rolls, chests, the next dungeon, turning cards.</summary>
public class ItemRulesTests
{
	/// <summary>The host's scene with a fresh save and level 1's first card.</summary>
	static Card Scene()
	{
		HostRun.FreshScene();
		GameSave.data.dungeonLevel = 1;
		CardMgr.i.ChangeToLevel(0);
		// Template 0: XX.XX / X...X / ..... / X...X / XX.XX
		return CardMgr.i.CreateCard(0, 0, 0, 0);
	}

	/// <summary>
	/// Runs thirty engine steps per second of game time: Frames(3) makes 90 steps and Frames(0.5f)
	/// makes 15. A fraction of a step rounds up, since the loop runs while n is below seconds * 30.
	/// </summary>
	static void Frames(float seconds)
	{
		for (int n = 0; n < seconds * 30; n++) Engine.Step();
	}

	/// <summary>
	/// Builds a creature outside any manager. Its inventory points back to it and it gets an empty
	/// save entry. When a tile is given, the tile's creature slot points back to it, so both sides
	/// of the link agree. With null the creature stands on no tile, which the pure inventory tests
	/// use.
	/// </summary>
	static Creature Hero(Tile t)
	{
		Creature c = new GameObject("hero").AddComponent<Creature>();
		c.inventory.parentCreature = c;
		c.saveData = new GameSaveDataCreature();
		c.parentTile = t;
		if (t != null) t.creature = c;
		return c;
	}

	/// <summary>
	/// The slot only matters for armour and defaults to shoes; the save entry always has index 0.
	/// </summary>
	static Item Make(ItemType type, ArmourType slot = ArmourType.Shoes)
	{
		return new Item { template = new ItemTemplate { type = type, armourType = slot }, saveData = new GameSaveDataItem(0) };
	}

	/// <summary>
	/// Equip returns 1 when it puts an item on, 0 when it takes the same item off again, and -1 for
	/// an item that can't be worn, such as food.
	/// </summary>
	[Fact]
	public void EquipReplacesAndTakesOffWeaponAndEachArmourSlot()
	{
		Creature c = Hero(null);
		Item stick = Make(ItemType.Weapon), sword = Make(ItemType.Weapon), food = Make(ItemType.Food);
		c.inventory.AddItem(food);
		c.inventory.AddItem(stick);
		c.inventory.AddItem(sword);
		// Equipped items go first, replaced and taken-off ones last.
		Assert.Equal(1, c.Equip(stick));
		Assert.Equal(new[] { stick, food, sword }, c.inventory.items);
		Assert.Equal(1, c.Equip(sword));
		Assert.Same(sword, c.currentWeapon);
		Assert.False(stick.saveData.equipped);
		Assert.Equal(new[] { sword, food, stick }, c.inventory.items);
		Assert.Equal(0, c.Equip(sword));
		Assert.Null(c.currentWeapon);
		Assert.False(sword.saveData.equipped);
		Assert.Equal(new[] { food, stick, sword }, c.inventory.items);
		Assert.Equal(-1, c.Equip(food));

		// Each armour slot up to ArmourType.Count gets the same replace and take-off checks in its
		// own currentArmour entry. The list keeps growing on every pass, so only index 0 and
		// Last() are checked, not whole lists.
		for (ArmourType slot = ArmourType.Shoes; slot < ArmourType.Count; slot++) {
			Item first = Make(ItemType.Armour, slot), second = Make(ItemType.Armour, slot);
			c.inventory.AddItem(first);
			c.inventory.AddItem(second);
			Assert.Equal(1, c.Equip(first));
			Assert.Equal(1, c.Equip(second));
			Assert.Same(second, c.currentArmour[(int)slot]);
			Assert.True(second.saveData.equipped && !first.saveData.equipped && c.HasEquipped(second));
			Assert.Same(second, c.inventory.items[0]);
			Assert.Same(first, c.inventory.items.Last());
			Assert.Equal(0, c.Equip(second));
			Assert.Null(c.currentArmour[(int)slot]);
			Assert.Same(second, c.inventory.items.Last());
		}
	}

	/// <summary>
	/// An empty inventory holds null rather than an empty list, both before the first item and
	/// after the last one is removed. GetCount and Has still answer 0 and false then.
	/// </summary>
	[Fact]
	public void InventoryKeepsItsOrderAndIsNullWhenEmpty()
	{
		Creature c = Hero(null);
		Item a = Make(ItemType.Weapon), b = Make(ItemType.LightSource), d = Make(ItemType.Food);
		Assert.Null(c.inventory.items);
		Assert.Equal(0, c.inventory.GetCount());
		Assert.False(c.Has(ItemType.LightSource));
		c.inventory.AddItem(a);
		c.inventory.AddItem(b);
		Assert.True(c.Has(ItemType.LightSource));
		c.inventory.MakeFirst(b);
		Assert.Equal(new[] { b, a }, c.inventory.items);
		c.inventory.MakeLast(b);
		Assert.Equal(new[] { a, b }, c.inventory.items);
		// MakeFirst on an item that isn't held yet puts it in front, so it also works as an
		// insert.
		c.inventory.MakeFirst(d);
		Assert.Equal(new[] { d, a, b }, c.inventory.items);
		// This is a new object, not the food item d, so removing an item the inventory never held
		// changes nothing.
		c.inventory.RemoveItem(Make(ItemType.Food));
		Assert.Equal(3, c.inventory.GetCount());

		// Removing the equipped weapon takes it out of the hand; the last removal leaves null.
		c.Equip(a);
		c.inventory.RemoveItem(a);
		Assert.Null(c.currentWeapon);
		c.inventory.RemoveItem(b);
		c.inventory.RemoveItem(d);
		Assert.Null(c.inventory.items);
		Assert.Equal(0, c.inventory.GetCount());
		Assert.False(c.Has(ItemType.LightSource));
	}

	[Fact]
	public void TileStacksItemsAndRestacksThemWhenOneLeaves()
	{
		// Tile 12 is the middle of the 5 by 5 template, a floor tile.
		Card card = Scene();
		Tile t = card.tiles[12];
		// These are read before anything is stacked: h is one item's height, floor is the tile's
		// world y and height is its starting height.
		float h = ItemMgr.i.itemObjectHeight, floor = t.worldPos.y, height = t.height;
		Creature c = Hero(t);
		c.transform.position = t.worldPos;
		Item[] items = Enumerable.Range(0, 3).Select(n => ItemMgr.i.CreateItem(11, t, 1)).ToArray();
		Assert.Equal(3, t.GetItemCount());
		// Each item raises the tile by one item height, and item n sits n heights above the floor.
		// With three items the tile is height + 3h.
		Assert.Equal(height + 3 * h, t.height, 4);
		for (int n = 0; n < 3; n++) Assert.Equal(floor + n * h, items[n].gameObject.transform.position.y, 4);
		// The creature on the tile stands on top of the stack.
		Assert.Equal(floor + 3 * h, c.transform.position.y, 4);

		// Removing the bottom item moves the other two down one step each, and the creature with
		// them.
		ItemMgr.i.RemoveItem(items[0]);
		Assert.Equal(new[] { items[1], items[2] }, t.items);
		Assert.Equal(floor, items[1].gameObject.transform.position.y, 4);
		Assert.Equal(floor + h, items[2].gameObject.transform.position.y, 4);
		Assert.Equal(floor + 2 * h, c.transform.position.y, 4);

		// PutInInventory takes the item off the tile, and removing the last one empties the stack.
		// t.items then goes back to null and the tile to its starting height. RemoveItem also
		// drops the item's save entry from GameSave.data.items.
		ItemMgr.i.PutInInventory(items[2], c.inventory);
		ItemMgr.i.RemoveItem(items[1]);
		Assert.Null(t.items);
		Assert.Equal(height, t.height, 4);
		Assert.Same(items[2], c.inventory.items.Single());
		Assert.DoesNotContain(items[1].saveData, GameSave.data.items);
	}

	[Fact]
	public void CreateItemRollsTheSameForTheSameSeed()
	{
		Card card = Scene();
		Tile t = card.tiles[12];
		// Chain Mail, Deadly Touch, Short Sword, Health Potion, Scroll of Poison Cloud at level 3.
		foreach (int n in new[] { 4, 9, 10, 18, 20 }) {
			// Resetting the global seed before each call makes both rolls start from the same
			// state. Equal randomSeed values, and equal impact, bonus, condition and level, show
			// that the roll depends only on that seed.
			Random.seed = 42;
			Item a = ItemMgr.i.CreateItem(n, t, 3);
			Random.seed = 42;
			Item b = ItemMgr.i.CreateItem(n, t, 3);
			Assert.Equal(a.saveData.randomSeed, b.saveData.randomSeed);
			Assert.Equal(new[] { a.impact, a.bonusMalus, a.saveData.condition, a.level }, new[] { b.impact, b.bonusMalus, b.saveData.condition, b.level });
		}
	}

	[Fact]
	public void ChestGivesItemsAroundItOnceThenIsEmpty()
	{
		Card card = Scene();
		Tile chestTile = card.tiles[12];
		// The decoration is fetched as a UsableDecoration. The hero stands on tile 7, one row from
		// the chest, so it is next to it.
		UsableDecoration chest = DecorationMgr.i.CreateDecoration(4, chestTile).GetComponent<UsableDecoration>();
		Creature c = Hero(card.tiles[7]);
		Assert.False(chest.saveData.wasUsed);
		// With a fixed seed the roll is repeatable. The test still only bounds it: between 2 and
		// 10 new items, each on a tile next to the chest.
		Random.seed = 1;
		int before = ItemMgr.i.items.Count;
		DecorationMgr.i.UseDecoration(chest, c);
		Assert.True(chest.saveData.wasUsed);
		Assert.InRange(ItemMgr.i.items.Count - before, 2, 10);
		Assert.All(ItemMgr.i.items.Skip(before), i => Assert.Contains(i.parentTile, chestTile.neighbours));

		// A second use adds no items and posts an Empty! message instead.
		int after = ItemMgr.i.items.Count;
		DecorationMgr.i.UseDecoration(chest, c);
		Assert.Equal(after, ItemMgr.i.items.Count);
		Assert.Contains(Engine.FindAll<ShortMessage>(), m => m.content == "Empty!");
	}

	[Fact]
	public void NextLevelKeepsTheHerosItemsButNotBooks()
	{
		Scene();
		// RestartGame plus three seconds of frames gives a running game whose main character
		// carries four items before the book is added.
		GameMgr.i.RestartGame();
		Frames(3);
		Creature hero = GameMgr.i.mainCharacter;
		// An item made with the hero as its place goes straight into the hero's inventory.
		Item book = ItemMgr.i.CreateItem(23, hero, 1);
		Item[] kept = hero.inventory.items.Where(i => i != book).ToArray();
		Assert.Equal(4, kept.Length);
		int level = hero.saveData.level;

		// After NextLevel the same hero object carries on at card (0, 0) of dungeon level 2. It
		// keeps its level and the other items in their order, while the book is gone from both the
		// manager's list and the save.
		GameMgr.i.NextLevel();
		Frames(3);
		Assert.Same(hero, GameMgr.i.mainCharacter);
		Assert.Equal(2, GameSave.data.dungeonLevel);
		Assert.Equal(20, GameSave.data.dungeonCards);
		Assert.Equal("The Deep Vault", CardMgr.i.nameOfLevel);
		Assert.Equal(new Position(0, 0), hero.parentTile.parentCard.position);
		Assert.Equal(level, hero.saveData.level);
		Assert.Equal(kept, hero.inventory.items);
		Assert.DoesNotContain(book, ItemMgr.i.items);
		Assert.DoesNotContain(book.saveData, GameSave.data.items);
		Assert.All(kept, i => Assert.Contains(i.saveData, GameSave.data.items));
		// The new first card: the hero's shadow on it, three items on its floor.
		Assert.Same(hero.parentTile.parentCard.transform, hero.shadow.parent);
		Assert.Equal(kept.Length + 3, ItemMgr.i.items.Count);
	}

	[Fact]
	public void RotateTurnsTilePositionsAndTheSavedTileIndices()
	{
		Card card = Scene();
		int size = CardMgr.i.cardSize;
		// With size 5 the item is at (2, 1), the hero at (1, 2) and the decoration at (1, 1), each
		// indexed as column + row * size.
		Tile itemTile = card.tiles[2 + 1 * size], heroTile = card.tiles[1 + 2 * size], decoTile = card.tiles[1 + 1 * size];
		Item item = ItemMgr.i.CreateItem(11, itemTile, 1);
		Creature hero = Hero(heroTile);
		hero.transform.parent = card.transform;
		// The carried item's saved tile follows the hero's tile: after the turn both read 2 + 1 *
		// size.
		Item carried = ItemMgr.i.CreateItem(13, hero, 1);
		DecorationMgr.i.CreateDecoration(0, decoTile);
		// A quarter turn moves (c, r) to (size-1-r, c): (2,1) to (3,2), (1,2) to (2,1), (1,1) to (3,1).
		card.Rotate(1);
		Assert.Equal(1, card.rotation);
		Assert.Equal(1, GameSave.data.cards.Single().rotation);
		Assert.Equal(new Position(3, 2), itemTile.position);
		Assert.Same(itemTile, card.rotatedTiles[3 + 2 * size]);
		// Saved tile indices use the turned positions, so the item at (3, 2) saves 3 + 2 * 5 = 13.
		Assert.Equal(3 + 2 * size, item.saveData.tile);
		Assert.Equal(2 + 1 * size, hero.saveData.tile);
		Assert.Equal(2 + 1 * size, carried.saveData.tile);
		Assert.Equal(3 + 1 * size, GameSave.data.decorations.Single().tile);
		// Things on the card turn with it and stay on their tiles.
		Assert.Equal(itemTile.worldPos.x, item.gameObject.transform.position.x, 3);
		Assert.Equal(itemTile.worldPos.z, item.gameObject.transform.position.z, 3);

		// Three more quarter turns wrap round to the start.
		card.Rotate(3);
		// Rotation counts quarter turns modulo four, so 1 + 3 gives 0. Every index returns to its
		// first value, the item's to 2 + 1 * 5 = 7.
		Assert.Equal(0, card.rotation);
		Assert.Equal(new Position(2, 1), itemTile.position);
		Assert.Equal(7, item.saveData.tile);
		Assert.Equal(1 + 1 * size, GameSave.data.decorations.Single().tile);
	}

	[Fact]
	public void ARemovedCardLeavesNoLinksOnItsNeighbour()
	{
		Card card = Scene();
		Card east = CardMgr.i.CreateCard(0, 1, 0, 0);
		int size = CardMgr.i.cardSize;
		// The edge tile is in the last column of row 2. Its neighbour at index 1 is the tile in
		// column 0, row 2 of the card to the east at (1, 0).
		Tile edge = card.rotatedTiles[size - 1 + 2 * size];
		Assert.Same(east.rotatedTiles[2 * size], edge.neighbours[1]);
		// RemoveCard clears that link on the card that stays, so a path to the removed card's old
		// tile fails.
		CardMgr.i.RemoveCard(east);
		Assert.Null(edge.neighbours[1]);
		Tile[] path;
		Assert.False(Helpers.FindPath(edge, east.rotatedTiles[2 * size], out path, false, false));
	}

	/// <summary>Where slot 1 of the inventory strip is drawn, in GUI pixels.</summary>
	static float SlotOne() { return GUI.records.Last(r => r.text == "1").rect.x; }

	[Fact]
	public void TheInventoryStripGlidesToAStopAfterADrag()
	{
		// A tap on the hero's own screen point, then half a second, opens the inventory.
		HostRun.NewGameHere(2);
		Creature hero = GameMgr.i.mainCharacter;
		// Strength 20 carries 50 items, a strip much wider than its window.
		hero.skills[0] = 20;
		Vector3 h = GameMgr.i.camMain.WorldToScreenPoint(hero.parentTile.worldPos);
		Input.SetTouch(0, TouchPhase.Began, new Vector2(h.x, h.y));
		Engine.Step();
		Input.SetTouch(0, TouchPhase.Ended, new Vector2(h.x, h.y));
		Frames(0.5f);
		Assert.Equal(Mode.Inventory, GUIMgr.i.mode);
		float x = SlotOne();
		// A drag to the left by 20 px a frame, released while still moving.
		for (int n = 0; n <= 10; n++) {
			Input.SetTouch(0, n == 0 ? TouchPhase.Began : n == 10 ? TouchPhase.Ended : TouchPhase.Moved, new Vector2(800 - 20 * n, 480));
			Engine.Step();
		}
		// Eleven touches in 20 px steps go from 800 to 600, so at release slot 1 has moved exactly
		// 200 px left: the strip follows the finger one to one.
		float released = SlotOne();
		Assert.Equal(x - 200, released, 1);
		// Thirty more frames let the remaining speed carry the strip another 20 to 60 px: it
		// neither stops dead nor keeps going.
		Frames(1);
		// The strip glides on a little and stops.
		Assert.InRange(released - SlotOne(), 20, 60);
	}
}
