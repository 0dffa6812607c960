// Stands in for UnityEngine.GUILayout: automatic-layout controls, recorded as text lines; layout itself records nothing.
using System;
using System.Globalization;
using UnityEngine.Internal;

namespace UnityEngine
{
	public class GUILayout
	{
		/// <summary>
		/// These options hold no values, so sizes and expansion passed to the layout calls never
		/// change anything here.
		/// </summary>
		public static GUILayoutOption ExpandHeight(bool expand) { return new GUILayoutOption(); }
		public static GUILayoutOption ExpandWidth(bool expand) { return new GUILayoutOption(); }
		public static GUILayoutOption Height(float height) { return new GUILayoutOption(); }
		public static GUILayoutOption Width(float width) { return new GUILayoutOption(); }

		public static bool Button(GUIContent content, GUIStyle style, params GUILayoutOption[] options) { return GUI.DoButton(content.text, content.tooltip); }
		public static bool Button(GUIContent content, params GUILayoutOption[] options) { return GUI.DoButton(content.text, content.tooltip); }
		public static bool Button(Texture image, params GUILayoutOption[] options) { return GUI.DoButton(GUI.Name(image), ""); }
		public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) { return GUI.DoButton(text, ""); }
		public static bool Button(string text, params GUILayoutOption[] options) { return GUI.DoButton(text, ""); }

		public static bool Toggle(bool value, string text, params GUILayoutOption[] options)
		{
			if (TextScreen.Hit(text, "")) value = !value;
			TextScreen.Add(value ? "Toggle [x]" : "Toggle [ ]", text);
			return value;
		}

		/// <summary>The value kept within leftValue..rightValue less the thumb size.</summary>
		public static float HorizontalScrollbar(float value, float size, float leftValue, float rightValue, params GUILayoutOption[] options)
		{
			float lo = Math.Min(leftValue, rightValue), hi = Math.Max(lo, Math.Max(leftValue, rightValue) - size);
			value = Math.Clamp(value, lo, hi);
			TextScreen.Add("Scrollbar", value.ToString(CultureInfo.InvariantCulture));
			return value;
		}

		public static string TextField(string text, int maxLength, GUIStyle style, params GUILayoutOption[] options)
		{
			string typed = TextScreen.TakeTyped();
			if (typed != null) text = maxLength > 0 && typed.Length > maxLength ? typed.Substring(0, maxLength) : typed;
			TextScreen.Add("TextField", text ?? "");
			return text ?? "";
		}

		public static void Box(string text, params GUILayoutOption[] options) { TextScreen.Add("Box", text); }
		public static void Label(Texture image, GUIStyle style, params GUILayoutOption[] options) { TextScreen.Add("Label", GUI.Name(image)); }
		public static void Label(Texture image, params GUILayoutOption[] options) { TextScreen.Add("Label", GUI.Name(image)); }
		public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { TextScreen.Add("Label", text); }
		public static void Label(string text, params GUILayoutOption[] options) { TextScreen.Add("Label", text); }

		/// <summary>
		/// Begin and End calls do nothing and are never paired or checked here, while Unity reports
		/// layout groups left unbalanced.
		/// </summary>
		public static void BeginArea(Rect screenRect) { }
		public static void EndArea() { }
		public static void BeginHorizontal(params GUILayoutOption[] options) { }
		public static void EndHorizontal() { }
		public static void BeginVertical(params GUILayoutOption[] options) { }
		public static void EndVertical() { }
		public static void FlexibleSpace() { }
		public static void Space(float pixels) { }
	}
}
