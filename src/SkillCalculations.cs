/*
 * Holds static combat and skill formulas over a creature's skills, equipped weapon and armour.
 * IsHitting decides whether an attack lands. HitAmount then rolls the damage, spending mana for
 * spell weapons and wearing down weapon and armour. HitChance and MaxHitAmount give unrolled sums,
 * and ManaNeed prices magic items.
 */
using UnityEngine;

public class SkillCalculations {

  /// <summary>
  /// Invisibility or a deadly-touch weapon reports 999. Otherwise the result is Dex plus the
  /// weapon's bonusMalus, the matching Blade, Blunt or Bow skill and each armour piece's
  /// bonusMalus, at least 1. Dex 5, a blade with -1, Blade 3 and armour -2 give 5.
  /// </summary>
  public static int HitChance(Creature c){
    if(c.saveData.invisibilityCounter > 0) return 999;
    int hitChance = c.skills[(int)Skill.Dex];
    if(c.currentWeapon != null){
      if(c.currentWeapon.template.weaponType == WeaponType.DeadlyTouch) return 999;
      hitChance += c.currentWeapon.bonusMalus;
      hitChance += c.currentWeapon.template.weaponType == WeaponType.Blade ? c.skills[(int)Skill.Blade] : 0;
      hitChance += c.currentWeapon.template.weaponType == WeaponType.Blunt ? c.skills[(int)Skill.Blunt] : 0;
      hitChance += c.currentWeapon.template.weaponType == WeaponType.Bow ? c.skills[(int)Skill.Bow] : 0;
    }
    for(int i=0; i<c.currentArmour.Length; i++) if(c.currentArmour[i] != null) hitChance += c.currentArmour[i].bonusMalus;
    return Mathf.Max(hitChance, 1);
  }

  public static bool IsHitting(Creature a, Creature b){
    // a is attacker, b is defender
    if(a.saveData.invisibilityCounter > 0){
      // An invisible attacker always hits, but the attack ends its invisibility.
      a.saveData.invisibilityCounter = 0; CreatureMgr.i.Invisible(a);
      return true;
    }
    int aHitChance = a.skills[(int)Skill.Dex];
    if(a.currentWeapon != null){
      // A deadly touch hits whenever the mana suffices; HitAmount spends that mana.
      if(a.currentWeapon.template.weaponType == WeaponType.DeadlyTouch && ManaNeed(a.currentWeapon) <= a.saveData.mana) return true;
      aHitChance += a.currentWeapon.bonusMalus;
      aHitChance += a.currentWeapon.template.weaponType == WeaponType.Blade ? a.skills[(int)Skill.Blade] : 0;
      aHitChance += a.currentWeapon.template.weaponType == WeaponType.Blunt ? a.skills[(int)Skill.Blunt] : 0;
      aHitChance += a.currentWeapon.template.weaponType == WeaponType.Bow ? a.skills[(int)Skill.Bow] : 0;
      // Bows and magic missiles lose twice the distance, less Dex minus 1: distance 3 with Dex 4
      // subtracts 3.
      if(a.currentWeapon.template.weaponType == WeaponType.Bow || a.currentWeapon.template.weaponType == WeaponType.MagicMissile)
        aHitChance -= Position.GetDistance(b.parentTile.absPosition, a.parentTile.absPosition) * 2 - (a.skills[(int)Skill.Dex]-1);
    }
    for(int i=0; i<a.currentArmour.Length; i++) if(a.currentArmour[i] != null) aHitChance += a.currentArmour[i].bonusMalus;
    int bHitChance = b.skills[(int)Skill.Dex];
    for(int i=0; i<b.currentArmour.Length; i++) if(b.currentArmour[i] != null) bHitChance += b.currentArmour[i].bonusMalus;
    // Only a third of the defender's Dex and armour counts, plus Dodge in full.
    bHitChance /= 3;
    bHitChance += b.skills[(int)Skill.Dodge];
    // The attacker rolls 1 to aHitChance and the defender 0 to bHitChance, with ties going to the
    // attacker: 6 against 4 hits in 24 of 30 pairs.
    if(aHitChance < 1) aHitChance = 1;
    aHitChance = Random.Range(1, aHitChance + 1);
    bHitChance = Random.Range(0, bHitChance + 1);
    return aHitChance >= bHitChance;
  }

  /// <summary>
  /// Gives the damage sum before any roll. Spell weapons give WeaponPower alone, and a blade adds
  /// Str twice plus half of Blade, so power 4, Str 3 and Blade 4 give 4+3+3+2=12.
  /// </summary>
  public static int MaxHitAmount(Creature c){
    int hitAmount = c.WeaponPower();
    if(c.currentWeapon != null){
      if(c.currentWeapon.template.weaponType == WeaponType.DeadlyTouch || c.currentWeapon.template.weaponType == WeaponType.MagicMissile) return c.WeaponPower();
      hitAmount += c.skills[(int)Skill.Str];
      hitAmount += c.currentWeapon.template.weaponType != WeaponType.Blade ? 0 : c.skills[(int)Skill.Str] + (c.skills[(int)Skill.Blade] / 2);
      hitAmount += c.currentWeapon.template.weaponType != WeaponType.Blunt ? 0 : c.skills[(int)Skill.Str] + (c.skills[(int)Skill.Blunt] / 2);
      hitAmount += c.currentWeapon.template.weaponType != WeaponType.Bow ? 0 : c.skills[(int)Skill.Dex] + (c.skills[(int)Skill.Bow] / 2);
    }else hitAmount += c.skills[(int)Skill.Str];
    return hitAmount;
  }

  public static int HitAmount(Creature a, Creature b, bool makeSound){
    // a is attacker, b is defender
    int hitAmount = a.WeaponPower();
    if(a.currentWeapon != null){
      // With enough mana, a spell weapon returns WeaponPower unrolled, with no armour or wear
      // applied. Without mana, a magic missile deals 0 and a deadly touch falls back to bare Str.
      // The error feedback appears only when makeSound is set.
      if(a.currentWeapon.template.weaponType == WeaponType.DeadlyTouch || a.currentWeapon.template.weaponType == WeaponType.MagicMissile){
        if(ManaNeed(a.currentWeapon) <= a.saveData.mana){
          a.ChangeMana(-ManaNeed(a.currentWeapon));
          return a.WeaponPower();
        }else{
          if(makeSound){
            a.Message("Not enough mana!", 1);
            SoundMgr.i.Play_Error();
          }
        }
        if(a.currentWeapon.template.weaponType == WeaponType.MagicMissile) return 0;
        else hitAmount = a.skills[(int)Skill.Str];
      }else{
        hitAmount += a.skills[(int)Skill.Str];
        hitAmount += a.currentWeapon.template.weaponType != WeaponType.Blade ? 0 : a.skills[(int)Skill.Str] + (a.skills[(int)Skill.Blade] / 2);
        hitAmount += a.currentWeapon.template.weaponType != WeaponType.Blunt ? 0 : a.skills[(int)Skill.Str] + (a.skills[(int)Skill.Blunt] / 2);
        hitAmount += a.currentWeapon.template.weaponType != WeaponType.Bow ? 0 : a.skills[(int)Skill.Dex] + (a.skills[(int)Skill.Bow] / 2);
        // Bows lose a quarter of the distance, rounded down.
        if(a.currentWeapon.template.weaponType == WeaponType.Bow)
          hitAmount -= Position.GetDistance(b.parentTile.absPosition, a.parentTile.absPosition) / 4;
        a.DegenerateWeapon();
      }
    }else hitAmount = a.skills[(int)Skill.Str];
    // Armour wears on every call that reaches here, even when the final damage is 0. Damage is a
    // roll from 1 to hitAmount minus a roll from 0 to defAmount, floored at 0.
    int defAmount = b.ArmourPower() + b.skills[(int)Skill.Block];
    b.DegenerateArmour();
    hitAmount = Random.Range(1, hitAmount + 1);
    defAmount = Random.Range(0, defAmount + 1);
    int totalHitAmount = hitAmount - defAmount;
    return Mathf.Max(totalHitAmount, 0);
  }

  /// <summary>
  /// Gives 4 plus 3 per Str point, kept within 5 to 50: Str 0 gives 5, Str 2 gives 10 and Str 16 or
  /// more gives 50.
  /// </summary>
  public static int InventoryMax(int[] skills){ return Mathf.Clamp(4 + skills[(int)Skill.Str] * 3, 5, 50); }

  /// <summary>
  /// The strength part is at least 1 before the template's startCondition is added. Impact -6 and
  /// bonusMalus -3 give 6+1=7, and a start condition of 2 makes 9.
  /// </summary>
  public static int ManaNeed(Item magic){
    return Mathf.Max(1, Mathf.Abs(magic.impact) + (Mathf.Abs(magic.bonusMalus) / 2)) + magic.template.startCondition;
  }

  public static int FollowingDuration(int[] skills){
    return skills[(int)Skill.Int] * 2;
  }
}
