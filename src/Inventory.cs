/*
 * Keeps a creature's carried items in order, and the list stays null while it is empty. AddItem
 * creates the list, RemoveItem sets it back to null after the last removal, and GetCount reports 0
 * for null. Each add or remove also sets or clears the item's parentInventory link.
 */
using System.Collections.Generic;

public class Inventory {

  public List<Item> items;
  public Creature parentCreature;

  public bool AddItem(Item i){
    if(items == null) items = new List<Item>();
    items.Add(i);
    i.parentInventory = this;
    return true;
  }

  public void RemoveItem(Item i){
    if(items == null || !items.Contains(i)) return;
    if(parentCreature != null) parentCreature.NotifyItemRemove(i);
    i.parentInventory = null;
    items.Remove(i);
    if(items.Count == 0) items = null;
  }

  public void SaveItems(){
    if(items == null) return;
    foreach(Item i in items) i.saveData.UpdateTile(parentCreature.parentTile);
  }

  public void MakeFirst(Item i){
    // An item not yet held is first appended, so the remove and insert that follow move it to
    // index 0.
    if(items == null || !items.Contains(i)) AddItem(i);
    items.Remove(i);
    items.Insert(0, i);
  }

  public void MakeLast(Item i){
    if(items == null || !items.Contains(i)){ AddItem(i); return; }
    items.Remove(i);
    items.Add(i);
  }

  public int GetCount(){
    if(items == null) return 0;
    return items.Count;
  }

}
