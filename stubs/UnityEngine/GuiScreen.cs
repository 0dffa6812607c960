// Stands in for UnityEngine.Screen, Cursor and CursorLockMode, and holds the text screen: the controls drawn each frame as lines.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Screen
	{
		public static int width { get; private set; } = 1280;
		public static int height { get; private set; } = 720;
		public static bool fullScreen { get; set; }
		public static void SetResolution(int width, int height, bool fullscreen) { Screen.width = width; Screen.height = height; fullScreen = fullscreen; }
	}

	public enum CursorLockMode { None = 0, Locked = 1 }

	public class Cursor
	{
		public static CursorLockMode lockState { get; set; }
		public static bool visible { get; set; } = true;
	}
}

namespace UnityEngine.Internal
{
	/// <summary>The screen as text: one line per control drawn in a frame ("Kind: text") then per clip played, and the pending click or typed text.</summary>
	public static class TextScreen
	{
		static List<string> drawing = new List<string>(), heard = new List<string>();
		static string click, typed;
		static int skip = -1;

		/// <summary>The lines of the last finished frame.</summary>
		public static List<string> Lines { get; private set; } = new List<string>();

		public static void BeginFrame()
		{
			drawing = new List<string>();
			GUI.tooltip = "";
			Event.current = new Event { type = EventType.Repaint };
		}

		public static void EndFrame()
		{
			foreach (Object o in Object.FindObjectsOfType(typeof(GUIText)))
			{
				GUIText g = (GUIText)o;
				if (g.enabled && g.gameObject.activeInHierarchy) Add("GUIText", g.text);
			}
			drawing.AddRange(heard);
			heard.Clear();
			Lines = drawing;
			if (click != null) Console.Error.WriteLine("click: no control with text \"" + click + "\"");
			if (typed != null) Console.Error.WriteLine("type: no text field drawn");
			click = typed = null;
		}

		/// <summary>The first clickable control drawn next whose text contains t gets a click; "#N t": the Nth whose text is t.</summary>
		public static void Click(string t)
		{
			click = t ?? "";
			skip = -1;
			int space = (click + " ").IndexOf(' '), n;
			if (click.StartsWith("#") && int.TryParse(click.Substring(1, space - 1), out n) && n > 0) { skip = n - 1; click = click.Substring(Math.Min(space + 1, click.Length)); }
		}

		/// <summary>The first text field drawn next takes the text t.</summary>
		public static void Type(string t) { typed = t ?? ""; }

		internal static void Add(string kind, string text) { drawing.Add(kind + ": " + text); }

		/// <summary>A clip played since the last frame's screen, shown at the end of this one's.</summary>
		internal static void Hear(AudioClip clip, float volume) { if (clip != null && volume > 0) heard.Add("Sound: " + clip.name); }

		/// <summary>Whether a clickable control with this text takes the pending click; the mouse then hovers it.</summary>
		internal static bool Hit(string text, string tooltip)
		{
			if (click == null || (skip < 0 ? (text ?? "").IndexOf(click, StringComparison.Ordinal) < 0 : (text ?? "") != click || skip-- > 0)) return false;
			click = null;
			GUI.tooltip = tooltip ?? "";
			return true;
		}

		internal static string TakeTyped() { string t = typed; typed = null; return t; }
	}
}
