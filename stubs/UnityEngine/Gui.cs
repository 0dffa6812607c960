// Stands in for UnityEngine.GUI, GUIContent, GUIStyle, GUISkin, GUIUtility, GUILayoutOption, Event and EventType:
// the immediate-mode GUI. Each control drawn is recorded as a text line on the TextScreen.
using System.Collections.Generic;
using UnityEngine.Internal;

namespace UnityEngine
{
	public class GUI
	{
		static GUISkin _skin;

		public static Color color { get; set; } = Color.white;
		public static Color backgroundColor { get; set; } = Color.white;
		public static Color contentColor { get; set; } = Color.white;
		public static Matrix4x4 matrix { get; set; }
		public static int depth { get; set; }
		public static string tooltip { get; set; } = "";
		/// <summary>The current skin; null restores the built-in one, as in the engine.</summary>
		public static GUISkin skin { get { return _skin ?? (_skin = new GUISkin()); } set { _skin = value; } }

		/// <summary>
		/// Position and style are never read by these controls; only the control kind and its text
		/// or texture name are passed to TextScreen.
		/// </summary>
		public static bool Button(Rect position, Texture image, GUIStyle style) { return DoButton(Name(image), ""); }
		public static bool Button(Rect position, string text) { return DoButton(text, ""); }
		public static bool Button(Rect position, string text, GUIStyle style) { return DoButton(text, ""); }
		public static void Box(Rect position, Texture image, GUIStyle style) { TextScreen.Add("Box", Name(image)); }
		public static void Box(Rect position, string text) { TextScreen.Add("Box", text); }
		public static void Box(Rect position, string text, GUIStyle style) { TextScreen.Add("Box", text); }
		public static void DrawTexture(Rect position, Texture image) { TextScreen.Add("Texture", Name(image)); }
		public static void Label(Rect position, Texture image) { TextScreen.Add("Label", Name(image)); }
		public static void Label(Rect position, Texture image, GUIStyle style) { TextScreen.Add("Label", Name(image)); }
		public static void Label(Rect position, string text, GUIStyle style) { TextScreen.Add("Label", text); }
		/// <summary>
		/// Both have empty bodies here, so naming the next control and moving keyboard focus, which
		/// Unity does, have no effect.
		/// </summary>
		public static void FocusControl(string name) { }
		public static void SetNextControlName(string name) { }

		internal static string Name(Texture image) { return image == null ? "" : image.name; }

		internal static bool DoButton(string text, string tip)
		{
			bool hit = TextScreen.Hit(text, tip);
			TextScreen.Add("Button", text);
			return hit;
		}
	}

	public class GUIContent
	{
		internal string text, tooltip;
		public GUIContent(string text, string tooltip) { this.text = text; this.tooltip = tooltip; }
	}

	/// <summary>A named style; only its name is kept.</summary>
	public class GUIStyle
	{
		internal string name;
		public static implicit operator GUIStyle(string str) { return GUI.skin.GetStyle(str); }
	}

	public class GUISkin : Object
	{
		Dictionary<string, GUIStyle> styles = new Dictionary<string, GUIStyle>();

		/// <summary>The skin's style of that name, made on first use.</summary>
		internal GUIStyle GetStyle(string name)
		{
			GUIStyle s;
			// An unknown name makes and stores a new style here, whereas Unity reports the missing
			// style and returns its error style.
			if (!styles.TryGetValue(name ?? "", out s)) styles[name ?? ""] = s = new GUIStyle { name = name };
			return s;
		}
	}

	public class GUILayoutOption { }

	public class GUIUtility
	{
		public static int hotControl { get; set; }
		public static void RotateAroundPivot(float angle, Vector2 pivotPoint) { }
		public static void ScaleAroundPivot(Vector2 scale, Vector2 pivotPoint) { }
	}

	public enum EventType { MouseDown = 0, MouseUp = 1, Repaint = 7, Layout = 8 }

	public class Event
	{
		public EventType type { get; set; }
		public static Event current { get; set; }
	}
}
