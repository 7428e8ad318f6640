/*
 * Holds one creature's live state on the board: its equipment slots, skill values, inventory and a
 * saveData record that carries health, mana, experience, hunger and counters. Equip and
 * NotifyItemRemove keep currentWeapon and currentArmour in step with the items' equipped flags and
 * their order in the inventory. ChangeHealth, ChangeMana, Feed and GiveExperience change the saved
 * stats, show floating text through GameMgr and remove the creature through CreatureMgr when
 * health reaches zero. Aware scans nearby tiles for visible creatures, and UpdateShadow and
 * HideShadow fade a shadow object that is created on first use.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Creature : MonoBehaviour {

	public CreatureTemplate template;
	public Tile parentTile;
	public GameSaveDataCreature saveData;
	public bool acting;
	public bool walking;
	public bool distanceAttacking;
	[System.NonSerialized] public bool nextAttackChance;
	[System.NonSerialized] public Creature nextAttackTarget;
	/// <summary>
	/// The -1 default marks that no attack amount has been set yet.
	/// </summary>
	[System.NonSerialized] public int nextAttackAmount = -1;

	public bool aggressive;
	public Creature aggressiveTarget;
	public int aggressiveCounter;
	public GameObject magicShieldEffect;
	public GameObject poisonEffect;
	public GameObject invisibilityEffect;
	public Item currentWeapon;
	/// <summary>
	/// Indexed by casting a Skill value to int, so the array has one slot per Skill entry before
	/// Count.
	/// </summary>
	public int[] skills = new int[(int)Skill.Count];
	public Inventory inventory = new Inventory();
	/// <summary>
	/// One slot per ArmourType, so at most one armour piece of each type is worn at a time.
	/// </summary>
	public Item[] currentArmour = new Item[(int)ArmourType.Count];

	public Transform shadow;
	private Material shadowMaterial;
	/// <summary>
	/// Feed compares the current hunger word with this one, so a message appears only when the word
	/// changes.
	/// </summary>
	public string hungryTextBefore = "stuffed";

	private void Start() {
		inventory.parentCreature = this;
		// A negative health value marks a creature that has not been set up yet, so health and
		// mana start full.
		if (saveData.health < 0) {
			saveData.health = skills[(int)Skill.MaxHealth];
			saveData.mana = skills[(int)Skill.MaxMana];
		}
	}

	public bool Has (ItemType type) {
		// A null item list counts as empty, so the result is false.
		foreach (Item item in inventory.items ?? new List<Item>()) {
			if (item.template.type == type) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Toggles the item: it returns 1 when the item is now equipped, 0 when it was worn and is now
	/// taken off, and -1 for any type other than weapon or armour. An equipped item moves to the
	/// front of the inventory and an unequipped one moves to the end.
	/// </summary>
	public int Equip(Item i) {
		if (i.template.type == ItemType.Weapon) {
			if (currentWeapon == i) {
				currentWeapon = null;
				inventory.MakeLast(i);
				i.saveData.equipped = false;
				return 0;
			} else {
				// Any weapon already held is unequipped first, so only one weapon has its equipped
				// flag set.
				if (currentWeapon != null) {
					inventory.MakeLast(currentWeapon);
					currentWeapon.saveData.equipped = false;
				}
				currentWeapon = i;
				inventory.MakeFirst(i);
				i.saveData.equipped = true;
				return 1;
			}
		} else if (i.template.type == ItemType.Armour) {
			if (currentArmour[(int)i.template.armourType] == i) {
				currentArmour[(int)i.template.armourType] = null;
				inventory.MakeLast(i);
				i.saveData.equipped = false;
				return 0;
			} else {
				// The piece already in the same armour slot is displaced, but pieces in other
				// slots stay worn.
				if (currentArmour[(int)i.template.armourType] != null) {
					inventory.MakeLast(currentArmour[(int)i.template.armourType]);
					currentArmour[(int)i.template.armourType].saveData.equipped = false;
				}
				inventory.MakeFirst(i);
				currentArmour[(int)i.template.armourType] = i;
				i.saveData.equipped = true;
				return 1;
			}
		} else {
			return -1;
		}

	}

	public bool HasEquipped(Item i) {
		bool armourEquipped = false;
		for (int j = 0; j < (int)ArmourType.Count; j++) {
			armourEquipped = armourEquipped || (i == currentArmour[j]);
		}
		return i == currentWeapon || armourEquipped;
	}

	public bool CarriesDistanceWeapon() {
		if (currentWeapon != null && currentWeapon.template.isDistanceWeapon) {
			return true;
		} else {
			return false;
		}
	}

	public int WeaponPower() {
		if (currentWeapon != null) {
			return currentWeapon.impact;
		} else {
			return 0;
		}
	}

	public int ArmourPower() {
		int power = 0;
		for (int i = 0; i < (int)ArmourType.Count; i++) {
			if (currentArmour[i] != null) {
				power += currentArmour[i].impact;
			}
		}
		// The magic shield adds its impact only while its counter is above zero.
		if (saveData.magicShieldCounter > 0) {
			power += saveData.magicShieldImpact;
		}
		return power;
	}

	public void DegenerateWeapon() {
		if (currentWeapon != null && currentWeapon.template.weaponType != WeaponType.DeadlyTouch && currentWeapon.template.weaponType != WeaponType.MagicMissile) {
			// Random.Range with int bounds excludes the maximum, so condition drops by 0 to 3 and
			// a hit may cost nothing.
			currentWeapon.saveData.condition -= Random.Range(0, 4);

			// The message is shown before RemoveItem, while currentWeapon is still set.
			if (currentWeapon.saveData.condition <= 0) {
				Message("Weapon destroyed!", 1, 0.3f);
				ItemMgr.i.RemoveItem(currentWeapon);
			}
		}
	}

	public void DegenerateArmour() {
		List<Item> armoursToDegenerate = new List<Item>();
		for (int i = 0; i < (int)ArmourType.Count; i++) {
			if (currentArmour[i] != null) {
				armoursToDegenerate.Add(currentArmour[i]);
			}
		}

		if (armoursToDegenerate.Count > 0) {
			// Only one worn piece, chosen at random, wears down per call, and it loses 1 to 3
			// condition.
			int armourIndex = Random.Range(0, armoursToDegenerate.Count);
			armoursToDegenerate[armourIndex].saveData.condition -= Random.Range(1, 4);
			if (armoursToDegenerate[armourIndex].saveData.condition <= 0) {
				Message(armoursToDegenerate[armourIndex].template.armourType.ToString() + " destroyed!", 1, 0.3f);
				ItemMgr.i.RemoveItem(armoursToDegenerate[armourIndex]);
			}
		}
	}

	/// <summary>
	/// Clears every slot that refers to the item, so a removed item does not stay equipped.
	/// </summary>
	public void NotifyItemRemove(Item i) {
		if (currentWeapon == i) {
			currentWeapon = null;
		}
		for (int j = 0; j < (int)ArmourType.Count; j++) {
			if (currentArmour[j] == i) {
				currentArmour[j] = null;
			}
		}
	}

	public bool ChangeHealth(int h, string textWhenZero) {
		return ChangeHealth (h, false, textWhenZero);
	}

	public bool ChangeHealth(int h, bool percental, string textWhenZero) {
		bool shortMessage = true;

		if (percental) {
			// A percental h is a percent of max health (the MaxHealth skill). It is turned back into a
			// percent after clamping, so the message shows the change that really happened, e.g.
			// +50% with 20/40 health shows +50%, but at 30/40 it shows +25%.
			h = Mathf.RoundToInt(h / 100f * skills[(int)Skill.MaxHealth]);
		}

		int before = saveData.health;
		saveData.health += h;
		saveData.health = Mathf.Clamp(saveData.health, 0, skills[(int)Skill.MaxHealth]);

		// h becomes the change that really happened after clamping, e.g. +10 at 35/40 health
		// becomes +5.
		h = saveData.health - before;

		if (percental) {
			h = Mathf.RoundToInt(h * 100f / skills[(int)Skill.MaxHealth]);
		}

		ShortMessage msg = GameMgr.i.CreateShortMessage((h > 0 ? "+" : string.Empty) + h.ToString() + (percental ? "%" : string.Empty), parentTile.worldPos + Vector3.up, 1.5f);
		msg.material.color = (h < 0 ? Color.red : (h > 0 ? Color.green : Color.yellow));
		// When nothing changed, the number is replaced by textWhenZero and the method returns
		// false.
		if (h == 0) {
			msg.maxHeight = 1.5f;
			msg.content = textWhenZero;
			shortMessage = false;
		}

		if (this == GameMgr.i.mainCharacter) {
			GameMgr.i.FakeGUI_UpdateHealth();
		}

		// Removal comes last, after the message and GUI update have used this creature.
		if (saveData.health <= 0) {
			CreatureMgr.i.RemoveCreature(this, false);
		}
		return shortMessage;
	}

	public bool ChangeMana (int m) {
		// A zero change returns false at once and shows nothing.
		if (m == 0) {
			return false;
		}
		bool ret = true;

		int before = saveData.mana;
		saveData.mana += m;
		saveData.mana = Mathf.Clamp(saveData.mana, 0, skills[(int)Skill.MaxMana]);

		// Mana already at a bound gives no change, so no text is shown and false is returned.
		if (before != saveData.mana) {
			m = saveData.mana - before;
			ShortMessage msg = GameMgr.i.CreateShortMessage((m > 0 ? "+" : string.Empty) + m.ToString(), parentTile.worldPos + Vector3.up, m > 0 ? 2f : 1.5f);
			msg.material.color = Color.cyan;
		} else {
			ret = false;
		}

		if (this == GameMgr.i.mainCharacter) {
			GameMgr.i.FakeGUI_UpdateMana();
		}
		return ret;
	}

	public void GiveExperience (int e) {
		// Integer math gives 5/4 of the gain rounded down, e.g. 10 becomes 12.
		e *= 5;
		e /= 4;
		saveData.experience += e;
		// The next level needs 2*(level+1)^2 points, e.g. 8 at level 1 and 18 at level 2.
		int threshold = (saveData.level + 1) * (saveData.level + 1) * 2;
		// A loop, so one large gain can go up several levels. Each level-up spends its threshold
		// and refills health and mana.
		while (saveData.experience >= threshold) {
			saveData.experience -= threshold;
			saveData.health = this.skills[(int)Skill.MaxHealth];
			saveData.mana = this.skills[(int)Skill.MaxMana];
			if (this == GameMgr.i.mainCharacter) {
				SoundMgr.i.Play(SoundMgr.i.levelUp);
				// The main character only gains the level number and a pending level-up count
				// here; the GUI is enabled so the player can act on it.
				saveData.level ++;
				GameSave.data.levelUp ++;
				GUIMgr.i.Enable(true);
			} else {
				AutomaticLevelUp(1, false);
			}
			threshold = (saveData.level + 1) * (saveData.level + 1) * 2;
		}
	}

	public void AutomaticLevelUp(int l, bool reloading) {
		// Seeding with randomSeed plus level gives the same skill draws for the same creature,
		// template and level each time, so a reload can repeat the gains.
		Random.seed = saveData.randomSeed + saveData.level;
		for (int i = 0; i < l; i ++) {
			// Each level makes three weighted draws from the template's skill probabilities. Max
			// mana gains 3, max health gains 5 and other skills gain 1.
			for (int j = 0; j < 3; j ++) {
				int index = Helpers.GetRandomIndex(this.template.skills.probabilities);
				int add = 1;
				if ((Skill)index == Skill.MaxMana) {
					add = 3;
				} else if ((Skill)index == Skill.MaxHealth) {
					add = 5;
				}
				// Once statsOpenedCards is above 3, non-player creatures get larger gains: Dex and
				// Int gain 2, and Str and Block gain 3.
				if (GameSave.data.statsOpenedCards > 3 && saveData.isControlledByPlayer == false) {
					switch ((Skill)index) {
						case Skill.Dex:
						case Skill.Int:
							add = 2;
							break;
						case Skill.Str:
						case Skill.Block:
							add = 3;
							break;
					}
				}
				skills[index] += add;
			}
		}
		saveData.level += l;
		// With reloading set, only the skills and level are rebuilt; health and mana are kept and
		// no message is shown.
		if (!reloading) {
			saveData.health = skills[(int)Skill.MaxHealth];
			saveData.mana = skills[(int)Skill.MaxMana];
			Message("Level " + saveData.level + "!", 0);
		}
	}

	public void Feed(int feed, bool heal = true) {
		// Only hostile or player-controlled creatures get hungry; all others return here without
		// change.
		if (!this.saveData.hostile && !this.saveData.isControlledByPlayer) {
			return;
		}
		this.saveData.full += feed;
		// The checks use the total before clamping and only apply when no food was given, e.g.
		// full 20 with feed -1 gives 19 and costs 1 health.
		if (this.saveData.full <= 0 && feed <= 0) {
			this.ChangeHealth(-3, string.Empty);
		} else if (this.saveData.full <= 25 && feed <= 0) {
			this.ChangeHealth(-1, string.Empty);
		}
		if (heal) {
			// Large meals heal a share of max health: over 18 heals 50%, and 9 to 18 heals 20%.
			if (feed > 18) {
				this.ChangeHealth(50, true, string.Empty);
			} else if (feed > 8) {
				this.ChangeHealth(20, true, string.Empty);
			}
		}
		if (this.saveData.isControlledByPlayer) {
			string hungryText = this.GetHungrynessAdjective();
			if (hungryText != this.hungryTextBefore) {
				this.Message("You are " + hungryText + "!", 0, 0.33f);
				GameMgr.i.FakeGUI_UpdateInfo(false);
			}
			this.hungryTextBefore = hungryText;
		}

		// Clamping to 0..100 comes last, so the checks above and the hunger word can see values
		// outside that range.
		this.saveData.full = Mathf.Clamp(this.saveData.full, 0, 100);
	}

	public string GetHungrynessAdjective() {
		if (this.saveData.full >= 90) {
			return "stuffed";
		} else if (this.saveData.full >= 70) {
			return "well fed";
		} else if (this.saveData.full >= 50) {
			return "a bit hungry";
		} else if (this.saveData.full >= 25) {
			return "hungry";
		} else if (this.saveData.full >= 1) {
			return "very hungry";
		} else {
			return "starving";
		}
	}

	public string GetHealthAdjective() {
		// Integer percent, e.g. 30/40 gives 75, which is not above 75, so the result is "n
		// injured". The leading space or "n" lets the caller's text read "a healthy" or "an
		// injured".
		int percent = this.saveData.health * 100 / this.skills[(int)Skill.MaxHealth];
		if (percent > 75) {
			return " healthy";
		} else if (percent > 50) {
			return "n injured";
		} else if (percent > 25) {
			return " crippled";
		} else {
			return " nearly dead";
		}
	}

	public void SetLight (float range, float intensity, int count) {
		Light light = this.GetComponentInChildren<Light>();
		// Without a child Light, neither the light nor lightCounter changes.
		if (light != null) {
			light.range = range;
			light.intensity = intensity;
			saveData.lightCounter = count;
		}
	}

	public void Save() {
		if (parentTile != null) {
			this.saveData.cardX = this.parentTile.parentCard.position.x;
			this.saveData.cardY = this.parentTile.parentCard.position.y;
			// The tile is stored as one row-major index, x + cardSize * y.
			this.saveData.tile = this.parentTile.position.x + CardMgr.i.cardSize * this.parentTile.position.y;

			if (inventory != null && inventory.GetCount() > 0) {
				inventory.SaveItems();
			}
		}
	}

	public void Sleep () {
		// Clears all action flags before saving.
		aggressive = false;
		acting = false;
		walking = false;
		distanceAttacking = false;
		Save();
	}

	public List<Creature> Aware () {
		List<Creature> list = new List<Creature>();

		for (int d = 0; d < 4; d ++) {
			Tile t = parentTile.neighbours[d];
			// Scans up to |Awareness| tiles straight out in each of the four directions; at each
			// step it also scans sideways, so the covered area narrows to a diamond. With
			// Awareness 3, the first tile out checks 1 tile to each side, the second checks 0 and
			// the third checks 0.
			for (int range = Mathf.Abs(skills[(int)Skill.Awareness]) - 1; range >= 0; range --) {
				if (t == null) {
					break;
				}
				if (t.creature != null && t.creature.saveData.invisibilityCounter < 0 && !list.Contains(t.creature)) {
					list.Add(t.creature);
				}

				int previousDirection = d > 0 ? d - 1 : 3; // Left
				Tile o = t.neighbours[previousDirection];
				for (int x = range - 1; x > 0; x --) {
					if (o == null) {
						break;
					}
					if (o.creature != null && o.creature.saveData.invisibilityCounter < 0 && !list.Contains(o.creature)) {
						list.Add(o.creature);
					}
					o = o.neighbours[previousDirection];
				}

				int nextDirection = d < 3 ? d + 1 : 0; // Right
				o = t.neighbours[nextDirection];
				for (int x = range - 1; x > 0; x --) {
					if (o == null) {
						break;
					}
					if (o.creature != null && o.creature.saveData.invisibilityCounter < 0 && !list.Contains(o.creature)) {
						list.Add(o.creature);
					}
					o = o.neighbours[nextDirection];
				}
				t = t.neighbours[d];
			}
		}

		return list;
	}

	/// <summary>
	/// A positive time makes the creature drop in from 20 units above. Zero or negative makes it
	/// fly 20 units up while it spins to random angles of up to ±900 degrees on each axis.
	/// </summary>
	public void Animate(float seconds) {
		bool animatingDeath = seconds > 0f;
		seconds = Mathf.Abs (seconds);
		if (animatingDeath) {
			iTween.MoveFrom(gameObject, iTween.Hash("time", seconds * 1f, "position", transform.position + Vector3.up * 20f, "easetype", iTween.EaseType.easeOutCirc));
		} else {
			iTween.MoveTo(gameObject, iTween.Hash("time", seconds, "position", transform.position + Vector3.up * 20f, "easetype", iTween.EaseType.easeInCirc));
			Vector3 rotation = 5f * new Vector3(Random.value * 360f - 180f, Random.value * 360f - 180f, Random.value * 360f - 180f);
			iTween.RotateTo(gameObject, iTween.Hash("time", seconds, "rotation", rotation, "easetype", iTween.EaseType.linear));
		}
	}

	/// <summary>
	/// Returns null when there is no tile, and also after the message is created. badness above 0
	/// is red, below 0 is green and 0 is yellow.
	/// </summary>
	public ShortMessage Message(string message, int badness = 0) {
		if (parentTile == null) {
			return null;
		}
		ShortMessage msg = GameMgr.i.CreateShortMessage(message, parentTile.worldPos + Vector3.up, 1.5f);
		msg.material.color = badness > 0 ? Color.red : (badness < 0 ? Color.green : Color.yellow);
		msg.maxHeight = 1.5f;
		msg.content = message;
		// The offset grows with text length, e.g. 10 characters give -25.
		msg.offset = -(message.Length * 2.5f);
		return null;
	}

	/// <summary>
	/// Unlike the other overload, this one does not check parentTile and returns the created
	/// message.
	/// </summary>
	public ShortMessage Message(string message, int badness, float heightModificator) {
		ShortMessage msg = GameMgr.i.CreateShortMessage(message, parentTile.worldPos + Vector3.up, 1.5f);
		msg.material.color = badness > 0 ? Color.red : (badness < 0 ? Color.green : Color.yellow);
		msg.maxHeight = 1.5f * heightModificator;
		msg.content = message;
		msg.offset = -(message.Length * 2.5f);
		return msg;
	}

	public void SetHostile(bool hostile) {
		if (hostile) {
			// The rim colour on the first child renderer's material shows hostility: red for
			// hostile and white for friendly.
			this.GetComponentInChildren<Renderer>().material.SetColor("_RimColor", Color.red);
		} else {
			this.GetComponentInChildren<Renderer>().material.SetColor("_RimColor", Color.white);
			// Non-player creatures that become friendly get fixed Awareness, Int and Block
			// values and +20 Dodge. Each such call adds the Dodge again.
			if (!this.saveData.isControlledByPlayer) {
				this.skills[(int)Skill.Dodge] += 20;
				this.skills[(int)Skill.Awareness] = 3;
				this.skills[(int)Skill.Int] = 2;
				this.skills[(int)Skill.Block] = 2;
			}
		}
		this.saveData.hostile = hostile;
	}

	public void UpdateShadow(float seconds) {
		if (shadow == null) {
			// The shadow is made on first use from CreatureMgr's template and reused after that.
			shadow = ((GameObject)Instantiate(CreatureMgr.i.shadow)).transform;
			Helpers.SetActive(shadow.gameObject, true, true);
			shadowMaterial = shadow.renderer.material;
		}
		shadow.renderer.enabled = true;
		shadow.parent = parentTile.parentCard.transform;
		shadow.position = parentTile.worldPos + Vector3.up * 0.005f;
		// Stops any running fade, and every other coroutine on this behaviour, so a fade in and a
		// fade out never run together.
		StopAllCoroutines();
		// Times under 0.02 seconds skip the fade and set alpha to 0.75 at once.
		if (seconds >= 0.02f) {
			StartCoroutine(UpdateShadowCR(seconds));
		} else {
			Color c = shadowMaterial.color;
			c.a = 0.75f;
			shadowMaterial.color = c;
		}
	}

	private IEnumerator UpdateShadowCR(float seconds) {
		Color c = shadowMaterial.color;
		c.a = 0f;
		shadowMaterial.color = c;
		while (c.a < 0.75f) {
			yield return null;
			// Alpha rises by 1/seconds per second from 0 to 0.75, so the fade takes 0.75*seconds,
			// e.g. 0.75 s for seconds = 1.
			c.a += Time.deltaTime * (1f / seconds);
			if (c.a > 0.75f) {
				c.a = 0.75f;
			}
			shadowMaterial.color = c;
		}
	}

	public void HideShadow(float seconds) {
		// Coroutines stop even when no shadow exists yet.
		StopAllCoroutines();
		if (shadow == null) {
			return;
		}
		if (seconds >= 0.02f) {
			StartCoroutine(HideShadowCR(seconds));
		} else {
			Color c = shadowMaterial.color;
			c.a = 0f;
			shadowMaterial.color = c;
			shadow.renderer.enabled = false;
		}
	}

	/// <summary>
	/// Fades from the current alpha, so a shadow that is half faded in hides sooner. The renderer
	/// is turned off only after alpha reaches zero.
	/// </summary>
	private IEnumerator HideShadowCR(float seconds) {
		Color c = shadowMaterial.color;
		while (c.a > 0f) {
			yield return null;
			c.a -= Time.deltaTime * (1f / seconds);
			if (c.a < 0f) {
				c.a = 0f;
			}
			shadowMaterial.color = c;
		}
		shadow.renderer.enabled = false;
	}
}
