/*
 * Tints the arrow's material with its highlight color while hovered, but only when the saved game
 * holds any dungeon cards.
 */
using UnityEngine;

public class Arrow : MonoBehaviour {

	Color startColor;
	public Color color;
	bool hovered;

	void Awake () {
		startColor = renderer.material.color;
	}

	public void Hover (bool hover) {
		if (hovered != hover) {
			renderer.material.color = (hover && GameSave.data.dungeonCards > 0) ? color : startColor;
		}
		hovered = (hover && GameSave.data.dungeonCards > 0);
	}
}
