/*
 * Tile layout string, with one character per tile, and the card's meshes.
 */
using UnityEngine;

public class CardTemplate {

	public string tiles = string.Empty;
	public Mesh[] meshes;

}
