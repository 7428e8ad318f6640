using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The rules under exploring and fighting: hit chance, hit amount, mana cost, experience, hunger, awareness, the end of the cards.</summary>
public class FightRulesTests
{
	/// <summary>The host's scene (managers, message template) after one frame, a fresh save, and no hero.</summary>
	static void Scene()
	{
		HostRun.FreshScene();
		GameMgr.i.mainCharacter = null;
	}

	/// <summary>A Giant Rat with the given skills (Str Dex Int MaxHealth MaxMana Blade Blunt Bow Speed Block Dodge Awareness Tracking), full health and mana.</summary>
	static Creature Make(Tile t, params int[] skills)
	{
		Creature c = new GameObject("creature").AddComponent<Creature>();
		c.template = CreatureMgr.i.creatureTemplates[2];
		c.skills = skills;
		c.saveData = new GameSaveDataCreature { health = skills[3], mana = skills[4] };
		c.parentTile = t ?? new Tile();
		c.parentTile.creature = c;
		return c;
	}

	static Item Weapon(WeaponType type, int impact, int bonusMalus, int startCondition)
	{
		Item i = new Item { impact = impact, bonusMalus = bonusMalus, template = new ItemTemplate { type = ItemType.Weapon, weaponType = type, startCondition = startCondition } };
		i.saveData = new GameSaveDataItem(0) { condition = 100000 };
		return i;
	}

	[Fact]
	public void HitChanceHitAmountAndManaCost()
	{
		Scene();
		Creature a = Make(null, 2, 3, 1, 10, 10, 4, 0, 0, 2, 1, 1, 3, 1);
		Creature b = Make(null, 0, 0, 0, 5, 0, 0, 0, 0, 2, 0, 0, 3, 1);
		// Dexterity alone, then plus the blade skill and the weapon's bonus, plus armour, never below 1.
		Assert.Equal(3, SkillCalculations.HitChance(a));
		a.currentWeapon = Weapon(WeaponType.Blade, 3, -2, 40);
		Assert.Equal(5, SkillCalculations.HitChance(a));
		a.currentArmour[0] = new Item { bonusMalus = -10 };
		Assert.Equal(1, SkillCalculations.HitChance(a));
		a.saveData.invisibilityCounter = 2;
		Assert.Equal(999, SkillCalculations.HitChance(a));
		a.saveData.invisibilityCounter = -1;
		a.currentArmour[0] = null;

		// A blade adds strength twice and half the blade skill to its power: 3 + 2 + 2 + 2 = 9 at most, at least 1 without defence.
		Assert.Equal(9, SkillCalculations.MaxHitAmount(a));
		int[] hits = Enumerable.Range(0, 200).Select(n => SkillCalculations.HitAmount(a, b, false)).ToArray();
		Assert.Equal(1, hits.Min());
		Assert.Equal(9, hits.Max());
		Assert.True(a.currentWeapon.saveData.condition < 100000);
		b.skills[9] = 1000;
		Assert.Contains(0, Enumerable.Range(0, 20).Select(n => SkillCalculations.HitAmount(a, b, false)));

		// Mana cost: impact plus half the bonus, at least 1, plus the base cost; 4 + 3 + 2 = 9.
		Assert.Equal(9, SkillCalculations.ManaNeed(Weapon(WeaponType.MagicMissile, 4, -6, 2)));
		Assert.Equal(3, SkillCalculations.ManaNeed(Weapon(WeaponType.MagicMissile, 0, -1, 2)));
		// A magic missile hits with its power and costs mana; without the mana it does nothing.
		a.currentWeapon = Weapon(WeaponType.MagicMissile, 4, -6, 2);
		Assert.Equal(4, SkillCalculations.HitAmount(a, b, true));
		Assert.Equal(1, a.saveData.mana);
		Assert.Equal(0, SkillCalculations.HitAmount(a, b, true));
		Assert.Equal(1, a.saveData.mana);
		Assert.Contains(Engine.FindAll<ShortMessage>(), m => m.content == "Not enough mana!");
	}

	[Fact]
	public void ExperienceRaisesLevelsAcrossSeveralThresholds()
	{
		Scene();
		// Experience counts 5/4 of the level given; level n needs 2 (n + 1)^2: 8, 18, 32.
		Creature c = Make(null, 2, 2, 0, 4, 0, 0, 0, 0, 2, 0, 1, 3, 2);
		c.GiveExperience(6);
		Assert.Equal(new[] { 1, 7 }, new[] { c.saveData.level, c.saveData.experience });
		c.GiveExperience(1);
		Assert.Equal(new[] { 2, 0 }, new[] { c.saveData.level, c.saveData.experience });
		// A creature rolls three skill points a level (Health 5, Mana 3, the others 1).
		Assert.True(c.skills.Sum() >= 16 + 3);
		c.saveData.health = 1;
		c.GiveExperience(40);
		Assert.Equal(new[] { 4, 0 }, new[] { c.saveData.level, c.saveData.experience });
		Assert.Equal(c.skills[3], c.saveData.health);

		// The hero gains the levels and waits for the level-up screen instead of rolling skills.
		Creature hero = Make(null, 2, 3, 1, 10, 10, 1, 1, 1, 2, 1, 1, 3, 1);
		hero.saveData.isControlledByPlayer = true;
		hero.saveData.health = 3;
		GameMgr.i.mainCharacter = hero;
		int[] before = (int[])hero.skills.Clone();
		hero.GiveExperience(22);
		Assert.Equal(new[] { 3, 1 }, new[] { hero.saveData.level, hero.saveData.experience });
		Assert.Equal(2, GameSave.data.levelUp);
		Assert.Equal(before, hero.skills);
		Assert.Equal(10, hero.saveData.health);
		Assert.True(GUIMgr.i.enabled);
	}

	[Fact]
	public void FeedingChangesFullnessHealthAndTheHungerWords()
	{
		Scene();
		Creature c = Make(null, 2, 3, 1, 40, 10, 1, 1, 1, 2, 1, 1, 3, 1);
		c.saveData.isControlledByPlayer = true;
		GameMgr.i.mainCharacter = c;
		int[] full = { 100, 90, 89, 70, 69, 50, 49, 25, 24, 1, 0 };
		string[] words = { "stuffed", "stuffed", "well fed", "well fed", "a bit hungry", "a bit hungry", "hungry", "hungry", "very hungry", "very hungry", "starving" };
		Assert.Equal(words, full.Select(f => { c.saveData.full = f; return c.GetHungrynessAdjective(); }).ToArray());

		// Going hungry costs nothing above 25, 1 health at 25 or less, 3 at 0; each new word shows once.
		c.saveData.full = 27;
		c.Feed(-1);
		Assert.Equal(new[] { 26, 40 }, new[] { c.saveData.full, c.saveData.health });
		c.Feed(-1);
		c.Feed(-1);
		Assert.Equal(new[] { 24, 38 }, new[] { c.saveData.full, c.saveData.health });
		Assert.Equal(new[] { "You are hungry!", "You are very hungry!" }, Engine.FindAll<ShortMessage>().Select(m => m.content).Where(m => m.StartsWith("You are")).ToArray());
		c.saveData.full = 1;
		c.Feed(-3);
		Assert.Equal(new[] { 0, 35 }, new[] { c.saveData.full, c.saveData.health });
		// Food heals 50% of the maximum for more than 18, 20% for more than 8; fullness stays within 100.
		c.saveData.health = 10;
		c.Feed(20);
		Assert.Equal(new[] { 20, 30 }, new[] { c.saveData.full, c.saveData.health });
		c.Feed(10);
		Assert.Equal(new[] { 30, 38 }, new[] { c.saveData.full, c.saveData.health });
		c.Feed(100);
		Assert.Equal(new[] { 100, 40 }, new[] { c.saveData.full, c.saveData.health });

		// A friendly creature never goes hungry.
		Creature friend = Make(null, 1, 2, 3, 8, 6, 0, 1, 0, 1, 1, 1, 3, 1);
		friend.saveData.hostile = false;
		friend.Feed(-50);
		Assert.Equal(new[] { 100, 8 }, new[] { friend.saveData.full, friend.saveData.health });
	}

	[Fact]
	public void AwarenessSeesADiamondOfVisibleCreatures()
	{
		Scene();
		// A 9 x 9 grid; neighbours 0 up (row - 1), 1 right, 2 down, 3 left.
		Tile[,] g = new Tile[9, 9];
		for (int x = 0; x < 9; x++) for (int y = 0; y < 9; y++) g[x, y] = new Tile();
		for (int x = 0; x < 9; x++) for (int y = 0; y < 9; y++) {
			g[x, y].neighbours = new[] { y > 0 ? g[x, y - 1] : null, x < 8 ? g[x + 1, y] : null, y < 8 ? g[x, y + 1] : null, x > 0 ? g[x - 1, y] : null };
		}
		Creature c = Make(g[4, 4], 2, 2, 0, 4, 0, 0, 0, 0, 2, 0, 1, 3, 2);
		// Awareness 3: three tiles straight out, one to the side on the first tile out.
		Creature straight = Make(g[4, 1], new int[13]);
		Creature side = Make(g[5, 3], new int[13]);
		Creature far = Make(g[4, 8], new int[13]);
		Creature knight = Make(g[5, 2], new int[13]);
		Creature hidden = Make(g[3, 4], new int[13]);
		hidden.saveData.invisibilityCounter = 3;
		Assert.Equal(new[] { side, straight }, c.Aware());
		// Larger awareness reaches further and wider; a negative one counts as its size.
		c.skills[(int)Skill.Awareness] = -5;
		Assert.Equal(4, c.Aware().Count);
		Assert.DoesNotContain(hidden, c.Aware());
	}

	[Fact]
	public void ExtentLevelRefusesWhenNoCardsAreLeft()
	{
		Scene();
		GameSave.data.dungeonCards = 0;
		GameSave.data.statsOpenedCards = 7;
		Assert.False(GameMgr.i.ExtentLevel(null, 0, 2f));
		Assert.Equal(new[] { 0, 7 }, new[] { GameSave.data.dungeonCards, GameSave.data.statsOpenedCards });
	}

	[Fact]
	public void TheHeroWalksAPathLongerThanItsMesh()
	{
		HostRun.NewGameHere(2);
		// Two rows of cards, seven long; creatures stand in the openings between the rows but the last, so the way to the
		// card north of the hero runs east along one row and back west along the other.
		int size = CardMgr.i.cardSize;
		for (int x = 0; x < 7; x++) {
			Card south = x == 0 ? CardMgr.i.cards[new Position(0, 0)] : CardMgr.i.CreateCard(0, x, 0, 0);
			CardMgr.i.CreateCard(0, x, 1, 0);
			if (x < 6) CreatureMgr.i.CreateCreature(2, south.rotatedTiles[2], 1).saveData.hostile = false;
		}
		Creature friend = CreatureMgr.i.CreateCreature(2, CardMgr.i.cards[new Position(0, 1)].rotatedTiles[2 + 4 * size], 1);
		friend.saveData.hostile = false;
		Creature hero = GameMgr.i.mainCharacter;
		Tile start = hero.parentTile;
		Vector3 s = GameMgr.i.camMain.WorldToScreenPoint(friend.transform.position + Vector3.up * 0.45f);
		Assert.True(Report.OnScreen(s));
		// The path has more tiles than the mesh has quads (50); the turn goes on with the first 50 shown.
		Input.SetTouch(0, TouchPhase.Began, new Vector2(s.x, s.y));
		for (int n = 0; n < 3; n++) Engine.Step();
		Input.SetTouch(0, TouchPhase.Ended, new Vector2(s.x, s.y));
		for (int n = 0; n < 90; n++) Engine.Step();
		Assert.Equal(hero.skills[(int)Skill.Speed], Position.GetManhattanDistance(start.absPosition, hero.parentTile.absPosition));
		Assert.True(hero.parentTile.absPosition.x > start.absPosition.x);
	}
}
