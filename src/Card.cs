/*
 * Builds a card's tile grid from its template string, places and turns the card on the board, and
 * links tiles to each other and to the tiles of adjacent cards. Initialize creates the tiles, then
 * ResetTiles lays them out for the current rotation and UpdateNeighbours stitches the edges to
 * adjacent cards. Rotate repeats those two steps after saving the new rotation. ResetTiles also
 * rewrites the saved tile index of decorations, creatures and items, so save data follows the
 * turn. GetRandomFreeTile and GetRandomWallTile pick random tiles for placing things.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class Card : MonoBehaviour {

	public Position position;
	public CardTemplate template;
	
	public Tile[] tiles;
	/// <summary>
	/// Holds the same Tile objects as tiles, but indexed by rotated row-major position (x + y *
	/// cardSize), so neighbour links follow the card's current orientation.
	/// </summary>
	public Tile[] rotatedTiles;
	public int rotation;
	public bool isImportant;
	
	/// <summary>
	/// Adjacent cards indexed 0 for +y, 1 for +x, 2 for -y and 3 for -x; slot i on this card pairs
	/// with slot (i + 2) % 4 on the neighbour.
	/// </summary>
	public Card[] neighbours = new Card[4];
	
	public void Initialize (Position position, int rotation, CardTemplate template) {
		this.position = position;
		this.rotation = rotation;
		this.template = template;
		
		transform.position = new Vector3(position.x * CardMgr.i.cardSize, 0f, position.y * CardMgr.i.cardSize);
		transform.eulerAngles = new Vector3(0f, rotation * 90f, 0f);

		// One Tile per template character: 'X' is wall, 'O' is abyss and anything else is floor,
		// with ';' and ',' also marking floor where decorations may not go.
		tiles = new Tile[template.tiles.Length];
		for (int n = 0; n < template.tiles.Length; n++) {
			Tile t = new Tile();
			t.parentCard = this;
			t.height = CardMgr.i.GetTileTemplateHeight(template.tiles[n]);
			switch(template.tiles[n]) {
			case 'X':
				t.type = TileType.Wall;
				break;
			case 'O':
				t.type = TileType.Abyss;
				break;
			default:
				t.type = TileType.Floor;
				break;
			}
			t.noDecoArea = template.tiles[n] == ';' || template.tiles[n] == ',';
			tiles[n] = t;
		}

		rotatedTiles = new Tile[template.tiles.Length];
		// ResetTiles must run before UpdateNeighbours, because edge stitching reads rotatedTiles,
		// which ResetTiles fills.
		ResetTiles();
		UpdateNeighbours(false);
	}
	
	/// <summary>
	/// Adds a number of quarter turns and wraps the total into 0..3; for example rotation 3 plus 2
	/// gives 5, reduced to 1.
	/// </summary>
	public void Rotate (int rotation) {
		this.rotation += rotation;
		while(this.rotation > 3) {
			this.rotation -= 4;
		}
		while(this.rotation < 0) {
			this.rotation += 4;
		}
		GameSave.SetCardRotation(position.x, position.y, this.rotation);
		transform.eulerAngles = new Vector3(0f, this.rotation * 90f, 0f);
		ResetTiles();
		UpdateNeighbours(false);
	}
	
	public Tile GetRandomFreeTile (bool forDeco) {
		List<Tile> validTiles = new List<Tile>();
		foreach (Tile t in tiles) {
			// With forDeco, tiles in no-decoration areas are also excluded; the method returns
			// null when no floor tile qualifies.
			if (t.type == TileType.Floor && !t.IsOccupied() && (!forDeco || (forDeco && !t.noDecoArea))) {
				validTiles.Add(t);
			}
		}
		if (validTiles.Count > 0) {
			return validTiles[UnityEngine.Random.Range(0, validTiles.Count)];
		}
		return null;
	}

	public Tile GetRandomWallTile () {
		List<Tile> validTiles = new List<Tile>();
		foreach (Tile t in tiles) {
			// Only walls that border at least one non-wall tile qualify, including tiles across
			// card edges once UpdateTiles has linked them.
			if (t.type == TileType.Wall && t.HasNonWallNeighbours()) {
				validTiles.Add(t);
			}
		}
		if (validTiles.Count > 0) {
			return validTiles[UnityEngine.Random.Range(0, validTiles.Count)];
		}
		return null;
	}
	
	/// <summary>
	/// Registers this card with each existing card on the four sides and re-stitches their edge
	/// tiles. With deleteMe true, the neighbours drop their link to this card and this card's own
	/// tiles are not re-stitched.
	/// </summary>
	public void UpdateNeighbours (bool deleteMe) {
		Position p = new Position(position.x, position.y + 1);
		if (CardMgr.i.cards.ContainsKey(p)) {
			neighbours[0] = CardMgr.i.cards[p];
			neighbours[0].neighbours[2] = (deleteMe ? null : this);
			neighbours[0].UpdateTiles();
		}
		
		p = new Position(position.x + 1, position.y);
		if (CardMgr.i.cards.ContainsKey(p)) {
			neighbours[1] = CardMgr.i.cards[p];
			neighbours[1].neighbours[3] = (deleteMe ? null : this);
			neighbours[1].UpdateTiles();
		}
		
		p = new Position(position.x, position.y - 1);
		if (CardMgr.i.cards.ContainsKey(p)) {
			neighbours[2] = CardMgr.i.cards[p];
			neighbours[2].neighbours[0] = (deleteMe ? null : this);
			neighbours[2].UpdateTiles();
		}
		
		p = new Position(position.x - 1, position.y);
		if (CardMgr.i.cards.ContainsKey(p)) {
			neighbours[3] = CardMgr.i.cards[p];
			neighbours[3].neighbours[1] = (deleteMe ? null : this);
			neighbours[3].UpdateTiles();
		}

		if (!deleteMe) {
			UpdateTiles();
		}
	}
	
	/// <summary>
	/// Maps each template tile at column c, row r to its rotated position and recomputes the data
	/// derived from it. With cardSize 5, rotation 1 moves template tile c=0, r=0 to (4, 0), and
	/// rotation 2 moves it to (4, 4).
	/// </summary>
	void ResetTiles () {
		int size = CardMgr.i.cardSize;
		// Saved decorations for this card are matched by their stored tile index, which was
		// written under the previous rotation.
		List<GameSaveDataDecoration> cardDecorations = GameSave.data.decorations.FindAll(gsdd => gsdd.cardX == position.x && gsdd.cardY == position.y);
		for(int r = 0; r < size; r++) {
			for (int c = 0; c < size; c++) {
				Tile t = tiles[c + r * size];
				// The lookup reads t.position before it is reassigned below, so it matches the
				// index saved under the old layout.
				GameSaveDataDecoration deco = cardDecorations.Find(gsdd => gsdd.tile == t.position.x + t.position.y * size);
				switch(rotation) {
				case 0:
					t.position = new Position(c, r);
					break;
				case 1:
					t.position = new Position(size - 1 - r, c);
					break;
				case 2:
					t.position = new Position(size - 1 - c, size - 1 - r);
					break;
				case 3:
					t.position = new Position(r, size - 1 - c);
					break;
				}
				t.absPosition.x = position.x * size + t.position.x;
				// The y axis is flipped so that row 0 lies at the card's highest board y; with
				// size 5 and card y=2, row 0 gives 14 and row 4 gives 10.
				t.absPosition.y = position.y * size + (size - t.position.y) - 1;
				// New saved tile index in rotated row-major order, the same index used for
				// rotatedTiles.
				int order = t.position.x + size * t.position.y;
				if (deco != null) {
					deco.tile = order;
					// Removing the matched entry keeps a later tile, whose old index equals this
					// new one, from matching the same decoration again.
					cardDecorations.Remove(deco);
				}
				
				// A usable decoration, or else a creature together with its carried items, takes
				// the new index; loose items on the tile take it in either case.
				if(t.usableDecoration != null) {
					t.usableDecoration.saveData.tile = order;
				} else if(t.creature != null) {
					t.creature.saveData.tile = order;
					if(t.creature.inventory.items != null && t.creature.inventory.items.Count > 0) {
						foreach(Item i in t.creature.inventory.items) {
							i.saveData.tile = order;
						}
					}
				}
				if(t.items != null && t.items.Count > 0) {
					foreach(Item i in t.items) {
						i.saveData.tile = order;
					}
				}
				
				// Local offsets centre the grid on the card: with size 5, x runs from -2 to 2 and
				// z from 2 to -2, so row 0 lies toward +z.
				float x = t.position.x - size * 0.5f + 0.5f;
				float z = size * 0.5f - t.position.y - 0.5f;
				t.worldPos = transform.position + new Vector3(x, t.height, z);
				rotatedTiles[t.position.x + t.position.y * size] = t;
			}
		}
		
		// Inner links use the same direction indices as cards: 0 is the previous row, 1 the next
		// column, 2 the next row and 3 the previous column. Edge slots set to null here are filled
		// by UpdateTiles.
		for (int r = 0; r < size; r++) {
			for (int c = 0; c < size; c++) {
				Tile t = rotatedTiles[c + r * size];
				
				// on the outskirts, only set valid neighbours
				if (r == 0) {
					t.neighbours[0] = null;
				} else {
					t.neighbours[0] = rotatedTiles[c + (r - 1) * size];
				}
				if (c == size - 1) {
					t.neighbours[1] = null;
				} else {
					t.neighbours[1] = rotatedTiles[c + 1 + r * size];
				}
				if (r == size - 1) {
					t.neighbours[2] = null;
				} else {
					t.neighbours[2] = rotatedTiles[c + (r + 1) * size];
				}
				if (c == 0) {
					t.neighbours[3] = null;
				} else {
					t.neighbours[3] = rotatedTiles[(c - 1) + r * size];
				}
			}
		}
	}
	
	/// <summary>
	/// Stitches edge tiles to the adjacent card's facing edge: top row to its bottom row, right
	/// column to its left column, and so on; with no card on a side, that edge links to nothing.
	/// </summary>
	void UpdateTiles () {
		// With size 5, top-row tile l links to tile l + 20 of the upper card, which is its bottom
		// row, and right-column tile 4 + 5c links to tile 5c of the right card.
		int size = CardMgr.i.cardSize;
		int lastIndex = size - 1;
		
		for (int l = 0; l < size; l++) {
			rotatedTiles[l].neighbours[0] = neighbours[0] != null ? neighbours[0].rotatedTiles[l + lastIndex * size] : null;
		}
		for (int c = 0; c < size; c++) {
			rotatedTiles[lastIndex + c * size].neighbours[1] = neighbours[1] != null ? neighbours[1].rotatedTiles[0 + c * size] : null;
		}
		for (int l = 0; l < size; l++) {
			rotatedTiles[l + lastIndex * size].neighbours[2] = neighbours[2] != null ? neighbours[2].rotatedTiles[l] : null;
		}
		for (int c = 0; c < size; c++) {
			rotatedTiles[0 + c * size].neighbours[3] = neighbours[3] != null ? neighbours[3].rotatedTiles[lastIndex + c * size] : null;
		}
	}
	
	/// <summary>
	/// Positive seconds drop the card in from 20 units above while it spins back to its
	/// orientation, then unflatten it. Negative seconds lift it 20 units up with a random spin over
	/// the absolute time.
	/// </summary>
	public void Animate (float seconds) {
		bool gatherUp = seconds > 0f;
		seconds = Mathf.Abs(seconds);
		if (gatherUp) {
			iTween.MoveFrom(gameObject, iTween.Hash("time", seconds * 0.75f, "position", transform.position + Vector3.up * 20f, "easetype", iTween.EaseType.easeOutCirc));
			Vector3 r = transform.eulerAngles;
			// The random start angles are scaled by 10, so each axis ranges over about ±1800
			// degrees before turning back to r.
			transform.eulerAngles = 10f * new Vector3(UnityEngine.Random.value * 360f - 180f, UnityEngine.Random.value * 360f - 180f, UnityEngine.Random.value * 360f - 180f);
			iTween.RotateTo(gameObject, iTween.Hash("time", seconds * 0.75f, "rotation", r, "easetype", iTween.EaseType.easeOutCirc));
			Vector3 s = transform.localScale;
			Vector3 ns = s;
			// The card starts at 5% of its height and regains its scale only after the move and
			// spin end, during the last 25% of the time.
			ns.y *= 0.05f;
			transform.localScale = ns;
			iTween.ScaleTo(gameObject, iTween.Hash("delay", seconds * 0.75f, "time", seconds * 0.25f, "scale", s, "easetype", iTween.EaseType.easeInOutQuad));
		} else {
			iTween.MoveTo(gameObject, iTween.Hash("time", seconds, "position", transform.position + Vector3.up * 20f, "easetype", iTween.EaseType.easeInCirc));
			Vector3 random = 5f * new Vector3(UnityEngine.Random.value * 360f - 180f, UnityEngine.Random.value * 360f - 180f, UnityEngine.Random.value * 360f - 180f);
			iTween.RotateTo(gameObject, iTween.Hash("time", seconds, "rotation", random, "easetype", iTween.EaseType.linear));
		}
	}
}
