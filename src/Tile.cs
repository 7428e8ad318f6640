/*
 * Represents one square of a card: its kind, its position in the card, on the board and in the
 * world, and what stands on it. Card sets the four neighbour links, and the query methods use them
 * to pick floor or to judge walls. Items stack on the tile: each one added raises the tile height
 * by itemObjectHeight, and removing one lowers it and restacks the rest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Tile {

	public TileType type;
	public Position position;
	public Position absPosition;
	public Vector3 worldPos;
	public float height = 0f;
	
	public Card parentCard;
	public Creature creature;
	public List<Item> items;
	public bool hasDecoration;
	public UsableDecoration usableDecoration;
	public bool noDecoArea;
	public Tile[] neighbours = new Tile[4];

	public bool IsOccupied () {
		// A creature or the decoration flag occupies a tile; items do not.
		return creature != null || hasDecoration;
	}
	
	public bool HasNonWallNeighbours () {
		for (int n = 0; n < 4; n++) {
			if (neighbours[n] != null && neighbours[n].type != TileType.Wall) {
				return true;
			}
		}
		return false;
	}
	
	public Tile GetRandomFloorNeighbour (bool mustBeUnoccupied) {
		List<Tile> validTiles = new List<Tile>();
		for (int n = 0; n < 4; n++) {
			// Floor neighbours with a decoration are always excluded; mustBeUnoccupied also
			// excludes those holding a creature.
			if (neighbours[n] != null && neighbours[n].type == TileType.Floor && !neighbours[n].hasDecoration) {
				if (!mustBeUnoccupied || !neighbours[n].IsOccupied()) {
					validTiles.Add(neighbours[n]);
				}
			}
		}
		if (validTiles.Count > 0) {
			return validTiles[UnityEngine.Random.Range(0, validTiles.Count)];
		}
		return null;
	}
	
	/// <summary>
	/// Moves the tile's surface, and any creature standing on it, by f, so later items sit on top
	/// of the stack.
	/// </summary>
	void ChangeHeight (float f) {
		height += f;
		worldPos += Vector3.up * f;
		if (creature != null) {
			creature.transform.Translate(0f, f, 0f);
		}
	}
	
	public bool AddItem (Item i) {
		if (items == null) {
			items = new List<Item>();
		}
		items.Add(i);
		i.parentTile = this;
		if (i.gameObject == null) {
			ItemMgr.i.CreateObjectForItem(i);
		}
		// The item is placed at the current surface before the height rises, so each new item
		// rests on the previous one.
		i.gameObject.transform.parent = parentCard.transform;
		i.gameObject.transform.position = worldPos;
		ChangeHeight(ItemMgr.i.itemObjectHeight);
		return true;
	}
	
	public void RemoveItem (Item i) {
		if (items == null || !items.Contains(i)) {
			return;
		}
		i.parentTile = null;
		items.Remove(i);
		ChangeHeight(-ItemMgr.i.itemObjectHeight);
		if (items.Count == 0) {
			items = null;
		} else {
			int n = items.Count;
			foreach (Item it in items) {
				// Restacks the remaining items from the bottom: with 2 left, the first sits 2 item
				// heights below the lowered surface and the second 1 below.
				it.gameObject.transform.position = worldPos - n-- * Vector3.up * ItemMgr.i.itemObjectHeight;
			}
		}
	}
	
	public int GetItemCount () {
		if (items == null) {
			return 0;
		}
		return items.Count;
	}
}
