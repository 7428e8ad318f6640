/*
 * Draws a ShortMessage's text through immediate-mode GUI in its material's colour; Update draws
 * nothing and returns false when no message is set.
 */
using UnityEngine;

public struct GUIMessage {
	public GUIStyle style;
	public ShortMessage sm;

	public GUIMessage(GUIStyle style, ShortMessage sm) {
		this.style = style;
		this.sm = sm;
	}

	public bool Update() {
		if (sm == null) return false;
		style.normal.textColor = sm.material.color;
    GUI.Label(new Rect(sm.text.pixelOffset.x, Screen.height - sm.text.pixelOffset.y, Screen.width, Screen.height), sm.text.text, style);
		return true;
	}
}
