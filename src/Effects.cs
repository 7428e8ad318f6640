/*
 * Applies a magic effect to a creature according to the effect kind. Card effects go to CardMgr's
 * card picking, and health and mana change the creature directly. Timed effects (poison, shield,
 * invisibility) store bonusMalus as their counter and impact as their strength in the creature's
 * save data before CreatureMgr applies them.
 */
using UnityEngine;
using System.Collections.Generic;

public class Effects {

  public static void Magical(MagicEffect me, int impact, int bonusMalus, Creature c){
    switch(me){
      case MagicEffect.CardDestroy:
        CardMgr.i.PickCard(me);
      break;
      case MagicEffect.CardRotate:
        CardMgr.i.PickCard(me);
      break;
      case MagicEffect.Poison:
        // A positive impact is the caster's side: a cloud appears 0.75 units above the caster, and
        // the effect is applied again with the impact negated to each creature that c.Aware()
        // returns. A negative impact is the receiving side, which stores the strength as a
        // positive number. An impact of zero does nothing.
        if(impact > 0){
          GameObject cloud = (GameObject)MonoBehaviour.Instantiate(CreatureMgr.i.poisonCloudEffect);
          Helpers.SetActive(cloud, true, false);
          cloud.transform.position = c.transform.position + new Vector3(0, 0.75f, 0);
          List<Creature> enemies = c.Aware();
          foreach(Creature e in enemies) Magical(me, -impact, bonusMalus, e);
        }else if(impact < 0){
          c.saveData.poisonCounter = bonusMalus;
          c.saveData.poisonImpact = -impact;
          CreatureMgr.i.Poison(c);
        }
      break;
      case MagicEffect.ChangeHealth:
        c.ChangeHealth(impact, string.Empty);
      break;
      case MagicEffect.ChangeMana:
        c.ChangeMana(impact);
      break;
      case MagicEffect.Shield:
        c.saveData.magicShieldCounter = bonusMalus;
        c.saveData.magicShieldImpact = impact;
        CreatureMgr.i.MagicShield(c);
      break;
      case MagicEffect.ChangeSkill:
      break;
      case MagicEffect.Invisibility:
        c.saveData.invisibilityCounter = bonusMalus;
        c.saveData.invisibilityImpact = impact;
        CreatureMgr.i.Invisible(c);
      break;
    }
  }
}
