/*
 * Holds one item instance: its template, where it lies (a tile or an inventory), its rolled impact
 * and bonusMalus, an identification level and its save record. GetName builds the displayed name,
 * hiding or revealing a magic item's details by comparing the reader's intelligence with level.
 * GetVerb gives the action word for using each item type.
 */
using UnityEngine;

public class Item {

  public GameObject gameObject;
  public ItemTemplate template;
  public Tile parentTile;
  public Inventory parentInventory;

  public int impact;
  public int bonusMalus;

  public int level; // used for magic stuff

  public GameSaveDataItem saveData;

  public string GetName(int intelligence){ return GetName(intelligence, false); }

  public string GetName(int intelligence, bool small){
    // After this increment, an intelligence at or below level shows only a generic label. One
    // above level shows the name, plus the mana cost where there is one, but no numbers, and
    // anything higher shows everything. Example with level 2: a caller passing 1 gets "Rune",
    // passing 2 gets the name and cost, and passing 3 also gets the impact.
    intelligence ++;
    switch(template.type){
      default: return template.name;
      // A negative storyIndex ties the book to no story entry and shows the template name. An
      // index past the story contents shows a generic unreadable title.
      case ItemType.Book: if(saveData.storyIndex >= 0){
        if(CardMgr.i.story.contents.Length > saveData.storyIndex) return CardMgr.i.story.contents[saveData.storyIndex].name;
        else return "Strange writings";
      }else return template.name;
      // Condition is shown as a whole percentage of the template's starting condition. It is
      // multiplied by 100 before the integer division, so condition 15 of 20 shows 75%.
      case ItemType.Armour: if(small) return template.name;
        else return "+" + impact + "/" + (bonusMalus >= 0 ? "+" : string.Empty) + bonusMalus + " " + template.name + " " + (100 * saveData.condition / template.startCondition) + "%";
      case ItemType.Weapon: if(template.weaponType == WeaponType.DeadlyTouch || template.weaponType == WeaponType.MagicMissile){
        if(intelligence <= level) return "Rune";
        else if(small) return template.name;
        else if(intelligence-1 == level) return template.name + " Cost: " + SkillCalculations.ManaNeed(this) + " Mana";
        else return template.name + (impact != 0 ? " " + (impact > 0 ? "+" : string.Empty) + impact : string.Empty) + " Cost: " + SkillCalculations.ManaNeed(this) + " Mana";
      }else{
        if(small) return template.name;
        else return "+" + impact + "/" + (bonusMalus >= 0 ? "+" : string.Empty) + bonusMalus + " " + template.name + " " + (100 * saveData.condition / template.startCondition) + "%";
      }
      // The bonusMalus of potions, scrolls and runes appears as a duration in seconds, and only
      // when it is positive.
      case ItemType.MagicPotion: if(intelligence <= level) return "Potion";
        else if(small || intelligence-1 == level) return template.name;
        else return template.name + (impact != 0 ? (impact > 0 ? " +" : " ") + impact : string.Empty) + (bonusMalus > 0 ? " (" + bonusMalus + "s)" : string.Empty);
      case ItemType.MagicScroll: if(intelligence <= level) return "Magic Scroll";
        else if(small) return template.name;
        else if(intelligence-1 == level) return template.name + " Cost: " + SkillCalculations.ManaNeed(this) + " Mana";
        else return template.name + (impact != 0 ? (impact > 0 ? " +" : " ") + impact : string.Empty) + (bonusMalus > 0 ? " (" + bonusMalus + "s)" : string.Empty) + " Cost: " + SkillCalculations.ManaNeed(this) + " Mana";
      case ItemType.MagicRune: if(intelligence <= level) return "Rune";
        else if(small) return template.name;
        else if(intelligence-1 == level) return template.name + " Cost: " + SkillCalculations.ManaNeed(this) + " Mana";
        else return template.name + (impact != 0 ? (impact > 0 ? " +" : " ") + impact : string.Empty) + (bonusMalus > 0 ? " (" + bonusMalus + "s)" : string.Empty) + " Cost: " + SkillCalculations.ManaNeed(this) + " Mana";
    }
  }

  public static string GetVerb(ItemType it){
    switch(it){
      default: return "use";
      case ItemType.Weapon:
      case ItemType.Armour: return "equip";
      case ItemType.LightSource: return "light";
      case ItemType.Food: return "consume";
      case ItemType.Book: return "read";
      case ItemType.MagicPotion: return "quaff";
      case ItemType.MagicScroll:
      case ItemType.MagicRune: return "conjure";
    }
  }

}
