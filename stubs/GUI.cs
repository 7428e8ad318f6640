// Stand-in for the engine's immediate-mode GUI, written from what the game's scripts call. Nothing
// is drawn: each OnGUI pass records what it drew, and a touch that ends is a click. Not the
// engine's code.
using System.Collections.Generic;

namespace UnityEngine
{
	public class GUIStyleState
	{
		public Color textColor = Color.black;
		public Texture2D background;

		public GUIStyleState() { }

		internal GUIStyleState(GUIStyleState other)
		{
			textColor = other.textColor;
			background = other.background;
		}
	}

	public class GUIStyle
	{
		public GUIStyleState normal = new GUIStyleState();
		public GUIStyleState active = new GUIStyleState();
		public GUIStyleState onActive = new GUIStyleState();
		public Font font;
		public int fontSize;
		public TextAnchor alignment;
		public bool wordWrap;
		public RectOffset padding = new RectOffset();
		public RectOffset margin = new RectOffset();
		public RectOffset overflow = new RectOffset();
		public Vector2 contentOffset;

		public GUIStyle() { }

		public GUIStyle(GUIStyle other)
		{
			normal = new GUIStyleState(other.normal);
			active = new GUIStyleState(other.active);
			onActive = new GUIStyleState(other.onActive);
			font = other.font;
			fontSize = other.fontSize;
			alignment = other.alignment;
			wordWrap = other.wordWrap;
			padding = new RectOffset(other.padding.left, other.padding.right, other.padding.top, other.padding.bottom);
			margin = new RectOffset(other.margin.left, other.margin.right, other.margin.top, other.margin.bottom);
			overflow = new RectOffset(other.overflow.left, other.overflow.right, other.overflow.top, other.overflow.bottom);
			contentOffset = other.contentOffset;
		}
	}

	/// <summary>One control an OnGUI pass drew: its kind, its rectangle on the screen, its text.</summary>
	public class GUIRecord
	{
		public string kind;
		public Rect rect;
		public string text;
	}

	public static class GUI
	{
		internal static readonly List<Component> elements = new List<Component>();
		static List<GUIRecord> pass = new List<GUIRecord>();
		static readonly Stack<Vector2> groups = new Stack<Vector2>();
		static Vector2 offset;
		static bool clicked;
		static Vector2 clickPoint;

		/// <summary>What the last OnGUI pass drew.</summary>
		public static List<GUIRecord> records { get; private set; } = new List<GUIRecord>();

		/// <summary>The GUITexts and GUITextures on the scene.</summary>
		public static List<Component> Elements() { return new List<Component>(elements); }

		internal static void BeginPass()
		{
			pass = new List<GUIRecord>();
			groups.Clear();
			offset = Vector2.zero;
			clicked = false;
			for (int i = 0; i < Input.touchCount; i++) {
				Touch t = Input.GetTouch(i);
				if (t.phase == TouchPhase.Ended) {
					// Touches count y up from the bottom, GUI rectangles y down from the top.
					clickPoint = new Vector2(t.position.x, Screen.height - t.position.y);
					clicked = true;
					break;
				}
			}
		}

		internal static void EndPass() { records = pass; }

		static Rect Record(string kind, Rect r, string text)
		{
			Rect abs = new Rect(r.x + offset.x, r.y + offset.y, r.width, r.height);
			pass.Add(new GUIRecord { kind = kind, rect = abs, text = text ?? string.Empty });
			return abs;
		}

		/// <summary>The first control under a click takes it.</summary>
		static bool Click(Rect abs)
		{
			if (!clicked || !abs.Contains(clickPoint)) return false;
			clicked = false;
			return true;
		}

		public static void Label(Rect position, string text) { Record("label", position, text); }
		public static void Label(Rect position, string text, GUIStyle style) { Record("label", position, text); }
		public static void Label(Rect position, Texture image) { Record("picture", position, image != null ? image.name : string.Empty); }

		public static void DrawTexture(Rect position, Texture image) { Record("picture", position, image != null ? image.name : string.Empty); }

		public static bool Button(Rect position, string text, GUIStyle style) { return Click(Record("button", position, text)); }

		public static bool Toggle(Rect position, bool value, string text, GUIStyle style)
		{
			bool click = Click(Record(value ? "toggle on" : "toggle", position, text));
			return click ? !value : value;
		}

		public static void BeginGroup(Rect position)
		{
			groups.Push(offset);
			offset = new Vector2(offset.x + position.x, offset.y + position.y);
		}

		public static void EndGroup()
		{
			if (groups.Count > 0) offset = groups.Pop();
		}
	}
}
