// What the host prints for `screen` and `map`: the GUI the last frame drew, the texts and textures
// shown, the things in view with their screen points, and the dungeon as text.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

public static class Report
{
	static string Show(string s) { return s.Replace("\n", "\\n"); }

	static string Point(Vector3 s) { return "(" + (int)Math.Round(s.x) + ", " + (int)Math.Round(s.y) + ")"; }

	static string Exact(Vector3 v) { return "(" + v.x.ToString("0.00") + ", " + v.y.ToString("0.00") + ", " + v.z.ToString("0.00") + ")"; }

	public static bool OnScreen(Vector3 s) { return s.z > 0f && s.x >= 0f && s.y >= 0f && s.x < UnityEngine.Screen.width && s.y < UnityEngine.Screen.height; }

	static string At(Tile t) { return " tile " + t.absPosition.x + " " + t.absPosition.y; }

	public static Tile FindTile(int x, int y)
	{
		foreach (Card c in CardMgr.i.cards.Values) {
			foreach (Tile t in c.tiles) {
				if (t.absPosition.x == x && t.absPosition.y == y) return t;
			}
		}
		return null;
	}

	/// <summary>The decoration objects standing on a card: its children on the decoration layer.</summary>
	static IEnumerable<KeyValuePair<GameObject, Tile>> Decorations()
	{
		int layer = LayerMask.NameToLayer("Decorations");
		foreach (Card c in CardMgr.i.cards.Values) {
			for (int i = 0; i < c.transform.childCount; i++) {
				GameObject go = c.transform.GetChild(i).gameObject;
				if (go.layer != layer) continue;
				UsableDecoration ud = go.GetComponent<UsableDecoration>();
				Vector3 p = go.transform.position;
				Tile tile = ud != null ? ud.parentTile : c.tiles.OrderBy(t => (t.worldPos.x - p.x) * (t.worldPos.x - p.x) + (t.worldPos.z - p.z) * (t.worldPos.z - p.z)).First();
				yield return new KeyValuePair<GameObject, Tile>(go, tile);
			}
		}
	}

	static string Describe(Creature c)
	{
		string who = c.saveData.isControlledByPlayer ? "hero " : (c.saveData.hostile ? "enemy " : "friend ");
		return who + c.name + " level " + c.saveData.level + " health " + c.saveData.health + "/" + c.skills[(int)Skill.MaxHealth] + " mana " + c.saveData.mana + "/" + c.skills[(int)Skill.MaxMana];
	}

	static string Lit(Creature c)
	{
		Light l = c.GetComponentInChildren<Light>();
		return l != null ? " light intensity " + l.intensity.ToString("0.00") + " range " + l.range.ToString("0.00") : string.Empty;
	}

	static string Describe(GameObject decoration)
	{
		StringBuilder b = new StringBuilder(decoration.name);
		UsableDecoration ud = decoration.GetComponent<UsableDecoration>();
		if (ud != null && ud.saveData != null && ud.saveData.wasUsed) b.Append(" (used)");
		for (int i = 0; i < decoration.transform.childCount; i++) {
			Light l = decoration.transform.GetChild(i).GetComponent<Light>();
			if (l != null) b.Append(" light " + l.color + " intensity " + l.intensity.ToString("0.00") + " range " + l.range.ToString("0.00"));
		}
		b.Append(" turned " + decoration.transform.eulerAngles.y.ToString("0.0"));
		return b.ToString();
	}

	public static void Screen()
	{
		Console.WriteLine("GUI:");
		foreach (GUIRecord r in GUI.records) Console.WriteLine("  " + r.kind + " " + r.rect + " \"" + Show(r.text) + "\"");
		Console.WriteLine("shown:");
		foreach (Component e in GUI.Elements()) {
			if (e == null || !e.gameObject.activeInHierarchy) continue;
			GUIText text = e as GUIText;
			GUITexture tex = e as GUITexture;
			Vector3 p = e.transform.position, s = e.transform.localScale;
			if (text != null && text.enabled && text.text.Length > 0) {
				Console.WriteLine("  text \"" + Show(text.text) + "\" at " + Point(new Vector3(p.x * UnityEngine.Screen.width + text.pixelOffset.x, p.y * UnityEngine.Screen.height + text.pixelOffset.y)));
			} else if (tex != null && tex.enabled && s.x != 0f && s.y != 0f) {
				Rect r = new Rect((p.x - s.x * 0.5f) * UnityEngine.Screen.width, (p.y - s.y * 0.5f) * UnityEngine.Screen.height, s.x * UnityEngine.Screen.width, s.y * UnityEngine.Screen.height);
				Console.WriteLine("  texture " + e.name + " " + r);
			}
		}
		Camera cam = Camera.main;
		Console.WriteLine("in view:");
		if (CardMgr.i.cards.Count == 0) return;
		foreach (Creature c in CreatureMgr.i.creatures) {
			Vector3 s = cam.WorldToScreenPoint(c.transform.position + Vector3.up * 0.45f);
			if (OnScreen(s)) Console.WriteLine("  " + Describe(c) + " at " + Point(s) + At(c.parentTile) + Lit(c));
		}
		foreach (KeyValuePair<GameObject, Tile> d in Decorations()) {
			Vector3 s = cam.WorldToScreenPoint(d.Key.transform.position + Vector3.up * 0.5f);
			if (OnScreen(s)) Console.WriteLine("  decoration " + Describe(d.Key) + " at " + Point(s) + At(d.Value));
		}
		foreach (Card card in CardMgr.i.cards.Values) {
			foreach (Tile t in card.tiles) {
				Vector3 s = cam.WorldToScreenPoint(t.worldPos);
				if (t.items != null && OnScreen(s)) Console.WriteLine("  items " + string.Join(", ", t.items.Select(i => i.template.name)) + " at " + Point(s) + At(t));
			}
		}
		foreach (Arrow a in Engine.FindAll<Arrow>()) {
			Vector3 s = cam.WorldToScreenPoint(a.transform.position);
			if (a.gameObject.activeInHierarchy && OnScreen(s)) Console.WriteLine("  arrow " + a.transform.parent.name + " at " + Point(s) + " " + Exact(a.transform.position));
		}
		foreach (Fire f in Engine.FindAll<Fire>()) {
			Console.WriteLine("  projectile " + f.name + " at " + Point(cam.WorldToScreenPoint(f.transform.position)) + " " + Exact(f.transform.position));
		}
		LineRenderer line = CreatureMgr.i.lineOfSight;
		if (line.GetPosition(0) != Vector3.zero || line.GetPosition(1) != Vector3.zero) {
			Console.WriteLine("  line of sight from " + Point(cam.WorldToScreenPoint(line.GetPosition(0))) + " to " + Point(cam.WorldToScreenPoint(line.GetPosition(1))));
		}
	}

	/// <summary>The dungeon as text, each tile at its absolute position, and what stands on it.</summary>
	public static void Map()
	{
		List<Tile> tiles = CardMgr.i.cards.Values.SelectMany(c => c.tiles).ToList();
		Console.WriteLine("Dungeon " + GameSave.data.dungeonLevel + " \"" + CardMgr.i.nameOfLevel + "\", cards left " + GameSave.data.dungeonCards);
		if (tiles.Count == 0) return;
		Dictionary<Tile, GameObject> decorations = new Dictionary<Tile, GameObject>();
		foreach (KeyValuePair<GameObject, Tile> d in Decorations()) decorations[d.Value] = d.Key;
		int minX = tiles.Min(t => t.absPosition.x), maxX = tiles.Max(t => t.absPosition.x);
		int minY = tiles.Min(t => t.absPosition.y), maxY = tiles.Max(t => t.absPosition.y);
		Dictionary<Position, Tile> at = tiles.ToDictionary(t => t.absPosition);
		Console.WriteLine("  legend: X wall, O abyss, . floor, @ hero, M enemy, F friend, D decoration, * items");
		StringBuilder head = new StringBuilder("  x ");
		for (int x = minX; x <= maxX; x++) head.Append(Math.Abs(x) % 10);
		Console.WriteLine(head);
		for (int y = maxY; y >= minY; y--) {
			StringBuilder row = new StringBuilder(y.ToString().PadLeft(3) + " ");
			for (int x = minX; x <= maxX; x++) {
				Tile t;
				if (!at.TryGetValue(new Position(x, y), out t)) row.Append(' ');
				else if (t.creature != null) row.Append(t.creature.saveData.isControlledByPlayer ? '@' : (t.creature.saveData.hostile ? 'M' : 'F'));
				else if (decorations.ContainsKey(t)) row.Append('D');
				else if (t.items != null) row.Append('*');
				else row.Append(t.type == TileType.Wall ? 'X' : (t.type == TileType.Abyss ? 'O' : '.'));
			}
			Console.WriteLine(row);
		}
		foreach (Card c in CardMgr.i.cards.Values) {
			Console.WriteLine("  card " + c.position.x + " " + c.position.y + " template " + CardMgr.i.cardTemplates.IndexOf(c.template) + " rotation " + c.rotation + " height " + c.transform.position.y.ToString("0.00"));
		}
		foreach (Creature c in CreatureMgr.i.creatures) Console.WriteLine("  " + Describe(c) + At(c.parentTile) + Lit(c));
		foreach (KeyValuePair<Tile, GameObject> d in decorations) Console.WriteLine("  decoration " + Describe(d.Value) + At(d.Key));
		foreach (Tile t in tiles.Where(t => t.items != null)) Console.WriteLine("  items " + string.Join(", ", t.items.Select(i => i.template.name)) + At(t));
	}
}
