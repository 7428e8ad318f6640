/*
 * A single scene instance, reached through ItemMgr.i, loads item templates from a text asset and
 * creates items with reproducible random stats. It moves items between tiles, inventories and the
 * save data. Every item created or reloaded is tracked in items, and each placement method keeps
 * Item.parentTile, Item.parentInventory and the record's tile and inCreature flag in step. UseItem
 * applies an item for a creature, and ReloadData rebuilds all items from the saved records.
 */
using UnityEngine;
using System.Collections.Generic;

public class ItemMgr : MonoBehaviour {

  public static ItemMgr i;
  public GameObject itemObject;
  [System.NonSerialized] public float itemObjectHeight;
  public TextAsset itemDefinitions;
  [System.NonSerialized] public int itemLayer;
  public Texture2D[] textures;

  [System.NonSerialized] public List<ItemTemplate> itemTemplates = new List<ItemTemplate>();
  [System.NonSerialized] public float[] probabilities;
  [System.NonSerialized] public List<Item> items = new List<Item>();

  public GameObject[] projectiles;

  /// <summary>
  /// The template object and projectile prefabs go to the Ignore Raycast layer and are deactivated,
  /// so only their clones act in the scene. itemLayer holds a bit mask (1 shifted by the layer
  /// number) for raycast filters. Templates must be loaded here before any CreateItem call.
  /// </summary>
  void Awake(){
    i = this;
    itemObjectHeight = itemObject.GetComponentInChildren<Renderer>().bounds.size.y;
    itemObject.layer = LayerMask.NameToLayer("Ignore Raycast");
    Helpers.SetActive(itemObject, false, true);
    itemLayer = 1 << LayerMask.NameToLayer("Items");
    foreach(GameObject p in projectiles){
      p.layer = LayerMask.NameToLayer("Ignore Raycast");
      Helpers.SetActive(p, false, true);
    }
    InitializeItemDefinitions();
  }

  private void InitializeItemDefinitions(){
    string[] lines = itemDefinitions.text.Split(Helpers.linesSplitter, System.StringSplitOptions.RemoveEmptyEntries);
    int i = 0, numItems = 0, numDone = 0;
    // The split drops empty lines, so every remaining line has a first character to test for the
    // '#' comment marker. The first non-comment line gives the template count as its first word.
    while(true){
      if(lines[i][0] == '#'){ i ++; continue; }
      string[] words = lines[i].Split(Helpers.spaceSplitter, System.StringSplitOptions.RemoveEmptyEntries);
      if(numDone == 0){ numItems = int.Parse(words[0]); break;} else numDone ++;
    }
    i ++;
    int[] itemProbabilities = new int[numItems];
    // Each following non-comment line is one template: type, picture index, spawn weight and
    // impact. Weapons and armour then add their weapon or armour type, bonusMalus and start
    // condition. Magic items add the effect, bonusMalus and, except for potions, the start
    // condition. The name is the second non-empty piece after splitting on Helpers.quoteSplitter.
    for(int n=0; n<numItems; n++){
      ItemTemplate it = new ItemTemplate();
      int numDone2 = 0;
      while(true){
        if(lines[i][0] == '#'){ i ++; continue; }
        string[] words = lines[i].Split(Helpers.spaceSplitter, System.StringSplitOptions.RemoveEmptyEntries);
        if(numDone2 == 0 ){
          it.type = (ItemType)(int.Parse(words[0]));
          it.pictureIndex = int.Parse(words[1]);
          itemProbabilities[n] = int.Parse(words[2]);
          it.impact = int.Parse(words[3]);
          if(it.type == ItemType.Weapon){
            it.weaponType = (WeaponType)(int.Parse(words[4]));
            it.isDistanceWeapon = it.weaponType == WeaponType.Bow || it.weaponType == WeaponType.MagicMissile;
            it.bonusMalus = int.Parse(words[5]);
            it.startCondition = int.Parse(words[6]);
          }else if(it.type == ItemType.Armour){
            it.armourType = (ArmourType)(int.Parse(words[4]));
            it.bonusMalus = int.Parse(words[5]);
            it.startCondition = int.Parse(words[6]);
          }else if(it.type == ItemType.MagicPotion || it.type == ItemType.MagicScroll || it.type == ItemType.MagicRune){
            it.magicEffect = (MagicEffect)(int.Parse(words[4]));
            it.bonusMalus = int.Parse(words[5]);
            if(it.type != ItemType.MagicPotion) it.startCondition = int.Parse(words[6]);
          }
          it.name = lines[i].Split(Helpers.quoteSplitter, System.StringSplitOptions.RemoveEmptyEntries)[1];
          break;
        }else numDone2 ++;
      }
      itemTemplates.Add(it);
      i ++;
    }
    // The raw integer weights become the probabilities that Helpers.GetRandomIndex draws from in
    // CreateRandomItem.
    probabilities = Helpers.NormalizeProbabilites(itemProbabilities);
  }

  /// <summary>
  /// The card is found by the saved card coordinates, and the tile by its index into that card's
  /// rotatedTiles. The item returns to the creature on that tile, re-equipped if it was equipped,
  /// only when the record says inCreature and a creature with an inventory is still there.
  /// Otherwise it is laid on the tile.
  /// </summary>
  void ReloadItem(GameSaveDataItem saveData){
    Item it = CreateItem(saveData.index, saveData.startLevel, saveData);
    Card ca = CardMgr.i.cards[new Position(saveData.cardX, saveData.cardY)];
    Tile ti = ca.rotatedTiles[saveData.tile];
    if(saveData.inCreature && ti.creature != null && ti.creature.inventory != null){
      PutInInventory(it, ti.creature.inventory);
      if(saveData.equipped) ti.creature.Equip(it);
    }else SetOnTile(it, ti);
  }

  private Item CreateItem(int n, int level){
    return CreateItem(n, level, null);
  }

  private Item CreateItem(int n, int level, GameSaveDataItem saveData){
    ItemTemplate t = itemTemplates[n];
    Item i = new Item();
    i.template = t;
    i.level = level;
    // A new item gets a fresh save record, a seed from 1 to 65535 (the integer Random.Range
    // excludes its maximum) and the template's start condition. A reloaded item reuses its record,
    // and saves older than version 9 have their condition reset to the start value.
    if(saveData == null){
      i.saveData = GameSave.AddItem(n);
      i.saveData.startLevel = level;
      i.saveData.randomSeed = Random.Range(1, 65536);
      i.saveData.condition = t.startCondition;
    }else{
      i.saveData = saveData;
      if(GameSave.data.version < 9) i.saveData.condition = t.startCondition;
    }

    // Seeding from the record makes the rolls below give the same impact and bonusMalus each time
    // the item is rebuilt from a save.
    Random.seed = i.saveData.randomSeed;

    // impact
    if(i.template.type == ItemType.Armour || i.template.type == ItemType.Weapon){
      // The maximum is excluded, so level 2 with template impact 3 rolls a value from 2 to 5.
      i.impact = Random.Range(level, i.template.impact * level);
      // Other weapons and armour keep the sign of the template bonusMalus: a template value of -2
      // at level 3 gives a value from -3 to -5.
      if(i.template.bonusMalus != 0){
        if(i.template.type == ItemType.Weapon && (i.template.weaponType == WeaponType.DeadlyTouch || i.template.weaponType == WeaponType.MagicMissile)){
          // Example at level 2 with a template value of -4: the bounds are 1+1=2 and
          // -(1+(-8)/2)=3, so the roll is 2 and bonusMalus becomes -2. The roll is repeated while
          // ManaNeed would not be positive.
          i.bonusMalus = -Random.Range(1 + level/2, -(1 + (i.template.bonusMalus*level)/2));
          while(SkillCalculations.ManaNeed(i) <= 0)
            i.bonusMalus = -Random.Range(1 + level/2, -(1 + (i.template.bonusMalus*level)/2));
        }else
          i.bonusMalus = i.template.bonusMalus > 0 ? Random.Range(level, i.template.bonusMalus*level) : -Random.Range(level, -i.template.bonusMalus*level);
      }
    }
    // Magic items roll impact and bonusMalus in the same sign-keeping way, and a zero template
    // value stays zero. ChangeSkill and CardRotate items have level forced to 1, which lowers the
    // intelligence GetName needs to reveal them.
    if(i.template.type == ItemType.MagicPotion || i.template.type == ItemType.MagicScroll || i.template.type == ItemType.MagicRune){
      if(i.template.impact != 0) i.impact = i.template.impact > 0 ? Random.Range(level, i.template.impact*level) : -Random.Range(level, -i.template.impact*level);
      if(i.template.bonusMalus != 0) i.bonusMalus = i.template.bonusMalus > 0 ? Random.Range(level, i.template.bonusMalus*level) : -Random.Range(level, -i.template.bonusMalus*level);
      if(i.template.magicEffect == MagicEffect.ChangeSkill || i.template.magicEffect == MagicEffect.CardRotate) i.level = 1;
    }
    items.Add(i);
    return i;
  }

  public Item CreateItem(int n, Tile t, int level){
    // A null tile returns null before anything is created, so no save record is added.
    if(t == null) return null;
    Item i = CreateItem(n, level);
    SetOnTile(i, t);
    return i;
  }

  public Item CreateItem(int n, Creature c, int level){
    if(c == null) return null;
    Item i = CreateItem(n, level);
    // The item is recorded at the creature's tile with inCreature set, so a reload puts it back
    // into whichever creature stands there then.
    c.inventory.AddItem(i);
    i.saveData.UpdateTile(c.parentTile);
    i.saveData.inCreature = true;
    return i;
  }

  public Item CreateRandomItem(Tile t, int level){
    int index = Helpers.GetRandomIndex(probabilities);
    return CreateItem(index, t, level);
  }

  public Item CreateRandomItem(Creature c, int level){
    int index = Helpers.GetRandomIndex(probabilities);
    return CreateItem(index, c, level);
    
  }

  /// <summary>
  /// The world object is cloned from the hidden template object and gets the texture at
  /// pictureIndex. It is put on the Items layer so raycasts using itemLayer find it, and it is
  /// given a random turn about the vertical axis. Its position is not set here.
  /// </summary>
  public GameObject CreateObjectForItem(Item i){
    GameObject itemObj = (GameObject)Instantiate(itemObject);
    Helpers.SetActive(itemObj, true, false);
    Renderer render = itemObj.GetComponentInChildren<Renderer>();
    render.material.mainTexture = textures[i.template.pictureIndex];
    Helpers.SetLayer(itemObj, LayerMask.NameToLayer("Items"));
    itemObj.name = "Item " + i.GetName(0);
    itemObj.transform.eulerAngles += new Vector3(0, Random.value*360, 0);
    i.gameObject = itemObj;
    return itemObj;
  }

  /// <summary>
  /// Detaches the item from its inventory and tile, then drops its save record and its tracking
  /// entry.
  /// </summary>
  public void RemoveItem(Item i){
    if(i.parentInventory != null) i.parentInventory.RemoveItem(i);
    if(i.parentTile != null) i.parentTile.RemoveItem(i);
    GameSave.RemoveItem(i.saveData);
    items.Remove(i);
  }

  public void DestroyAllItems(List<Item> exception){
    // All save records and world objects are cleared. Only the items passed in, minus books, are
    // kept, and their records are added again. RemoveAll also strips the books from the caller's
    // list.
    GameSave.data.items.Clear();
    foreach(Item i in items) if(i.gameObject != null) Destroy(i.gameObject);
    items.Clear();
    if(exception != null){
      exception.RemoveAll(i => i.template.type == ItemType.Book);
      items.InsertRange(0, exception);
      foreach(Item it in items) GameSave.data.items.Add(it.saveData);
    }
  }

  public void SetOnTile(Item i, Tile t){
    // An item already on this tile is left alone. Otherwise it is first detached from any
    // inventory, which notifies the owning creature, and from any previous tile.
    if(i.parentTile == t) return;
    if(i.parentInventory != null) i.parentInventory.RemoveItem(i);
    if(i.parentTile != null) i.parentTile.RemoveItem(i);
    t.AddItem(i);
    i.saveData.UpdateTile(t);
    i.saveData.inCreature = false;
  }

  public Item PutInInventory(Item i, Inventory inventory){
    // The tile and inCreature in the record change only when the inventory belongs to a creature.
    // The world object is destroyed once the item is held.
    if(i.parentInventory == inventory) return i;
    if(i.parentInventory != null) i.parentInventory.RemoveItem(i);
    if(i.parentTile != null) i.parentTile.RemoveItem(i);
    inventory.AddItem(i);
    if(inventory.parentCreature != null){
      i.saveData.UpdateTile(inventory.parentCreature.parentTile);
      i.saveData.inCreature = true;
    }
    if(i.gameObject != null) Destroy(i.gameObject);
    return i;
  }

  public void FireAt(int p, Vector3 A, Vector3 B, float seconds){
    GameObject go = (GameObject)Instantiate(projectiles[p]);
    Helpers.SetActive(go, true, true);
    // The clone of projectile prefab p travels from A to B over the given seconds.
    Fire.Now(go, A, B, seconds);
  }

  public void UseItem(Item i, Creature c){
    if(i == null) return;
    bool success = true;
    switch(i.template.type){
      case ItemType.Weapon:
      case ItemType.Armour:
        // Equip returns 1 when it equips and 0 when it unequips; any other result shows no
        // message.
        int eq = c.Equip(i);
        if(eq == 1) c.Message("Equipped " + i.GetName(c.skills[(int)Skill.Int], true) + ".", 0);
        else if(eq == 0) c.Message("Unequipped " + i.GetName(c.skills[(int)Skill.Int], true) + ".", 0);
      break;
      case ItemType.Food:
        c.Feed(i.template.impact, true);
        c.Message(i.template.name + " consumed.", 0);
        // The statistic counts only for the player and only for a template named exactly "Pretzl".
        if(c.saveData.isControlledByPlayer && i.template.name == "Pretzl") GameSave.data.statsPretzlsEaten ++;
        RemoveItem(i);
      break;
      case ItemType.LightSource:
        c.SetLight(15, 1, 150);
        RemoveItem(i);
      break;
      case ItemType.MagicRune:
      case ItemType.MagicPotion:
      case ItemType.MagicScroll:
        // Potions cost no mana, while scrolls and runes cost ManaNeed. Lacking mana ends the case
        // with success false, so the item is kept and the error sound plays instead of the use
        // sound.
        int mc = i.template.type == ItemType.MagicPotion ? 0 : SkillCalculations.ManaNeed(i);
        if(c.saveData.mana < mc){ success = false; c.Message("Not enough mana!", 1); break; }
        c.saveData.mana -= mc;
        if(c == GameMgr.i.mainCharacter) GameMgr.i.FakeGUI_UpdateMana();
        Effects.Magical(i.template.magicEffect, i.impact, i.bonusMalus, c);
        // Runes are not removed and can be cast again; potions and scrolls are used up.
        if(i.template.type == ItemType.MagicRune){
          GUIMgr.i.Enable(false);
          c.Message(i.GetName(c.saveData.level+1, true) + " conjured.", 0);
        }else if(i.template.type == ItemType.MagicPotion){
          c.Message(i.GetName(c.saveData.level+1, true) + " quaffed.", 0);
          RemoveItem(i);
        }else if(i.template.type == ItemType.MagicScroll){
          GUIMgr.i.Enable(false);
          c.Message(i.GetName(c.saveData.level+1, true) + " conjured.", 0);
          RemoveItem(i);
        }
      break;
      case ItemType.Book:
        // A negative or out-of-range story index gives empty text, which is then replaced by one
        // of four random filler lines. The book stays where it is.
        if(i.saveData.storyIndex < 0 || CardMgr.i.story.contents.Length <= i.saveData.storyIndex) GUIMgr.i.currentText = string.Empty;
        else GUIMgr.i.currentText = CardMgr.i.story.contents[i.saveData.storyIndex].text;
        Helpers.MakeLines(ref GUIMgr.i.currentText);
        GUIMgr.i.currentTextIsRead = true;
        if(GUIMgr.i.currentText.Length == 0) switch(Random.Range(0, 4)){
          case 0: GUIMgr.i.currentText = "This " + i.template.name + " doesn't contain anything interesting."; break;
          case 1: GUIMgr.i.currentText = "The " + i.template.name + " is empty."; break;
          case 2: GUIMgr.i.currentText = "Nothing you didn't know before."; break;
          case 3: GUIMgr.i.currentText = "This and that, but nothing specific in this " + i.template.name + "."; break;
        }
      break;
      case ItemType.Map:
        // A map adds its template impact to the exploration cards and uses singular wording when
        // the gain is exactly one.
        GameSave.data.dungeonCards += i.template.impact;
        if(i.template.impact != 1) GUIMgr.i.currentText = "You carefully read the " + i.template.name + " and earn " + i.template.impact + " Exploration Cards.";
        else GUIMgr.i.currentText = "You carefully read the " + i.template.name + " and earn one Exploration Card.";
        GUIMgr.i.currentTextIsRead = true;
        RemoveItem(i);
        GameMgr.i.FakeGUI_UpdateInfo(false);
        CreatureMgr.i.UpdateArrows(c);
      break;
    }
    // Item types with no case above still count as a success and play the use sound chosen by
    // picture index.
    if(success) SoundMgr.i.Play_ItemUse(i.template.pictureIndex);
    else SoundMgr.i.Play_Error();
  }

  public void ReloadData(){
    // Each saved record is passed back into CreateItem, which reuses it instead of adding a new
    // record.
    foreach(GameSaveDataItem it in GameSave.data.items) ReloadItem(it);
  }
}
