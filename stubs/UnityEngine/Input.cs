// Stands in for UnityEngine.Input: key and mouse state set by the host between frames, with the default input axes.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Input
	{
		static HashSet<KeyCode> down = new HashSet<KeyCode>(), once = new HashSet<KeyCode>();
		static HashSet<KeyCode> now = new HashSet<KeyCode>(), last = new HashSet<KeyCode>();
		static Vector3 mouse, lastMouse;
		static float dx, dy;
		const float MouseSensitivity = 0.1f;

		/// <summary>Axes and buttons by name: the keys that pull the value negative and positive.</summary>
		static readonly Dictionary<string, KeyCode[][]> axes = new Dictionary<string, KeyCode[][]>
		{
			{ "Horizontal", new[] { new[] { KeyCode.A, KeyCode.LeftArrow }, new[] { KeyCode.D, KeyCode.RightArrow } } },
			{ "Vertical", new[] { new[] { KeyCode.S, KeyCode.DownArrow }, new[] { KeyCode.W, KeyCode.UpArrow } } },
			{ "Fire1", new[] { new KeyCode[0], new[] { KeyCode.LeftControl, KeyCode.Mouse0 } } },
			{ "Left Mouse Click", new[] { new KeyCode[0], new[] { KeyCode.Mouse0 } } },
			{ "Submit", new[] { new KeyCode[0], new[] { KeyCode.Return, KeyCode.KeypadEnter } } },
			{ "Cancel", new[] { new KeyCode[0], new[] { KeyCode.Escape } } },
		};

		public static Vector3 mousePosition { get { return mouse; } }

		/// <summary>Key down this frame, released the next.</summary>
		internal static void Press(KeyCode k) { down.Add(k); once.Add(k); }
		internal static void Hold(KeyCode k) { down.Add(k); once.Remove(k); }
		internal static void Release(KeyCode k) { down.Remove(k); once.Remove(k); }
		internal static void SetMouse(float x, float y) { mouse = new Vector3(x, y, 0); }

		/// <summary>Start of a frame: takes this frame's key state and mouse movement.</summary>
		internal static void NextFrame()
		{
			last = now;
			now = new HashSet<KeyCode>(down);
			down.ExceptWith(once);
			once.Clear();
			dx = mouse.x - lastMouse.x;
			dy = mouse.y - lastMouse.y;
			lastMouse = mouse;
		}

		public static bool GetKey(KeyCode key) { return now.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return now.Contains(key) && !last.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return !now.Contains(key) && last.Contains(key); }

		public static float GetAxis(string axisName)
		{
			switch (axisName)
			{
			case "Mouse X": case "Mouse Horizontal": return dx * MouseSensitivity;
			case "Mouse Y": case "Mouse Vertical": return dy * MouseSensitivity;
			// The scroll wheel always reads zero here, while Unity returns the wheel's movement
			// for the frame.
			case "Mouse ScrollWheel": case "Mouse Scrollwheel": return 0f;
			}
			KeyCode[][] a = Axis(axisName, "Axis");
			// Keyboard axes jump straight to -1, 0 or 1 here, as with Unity's GetAxisRaw, without
			// the gravity and sensitivity smoothing that Unity's GetAxis applies.
			return (Array.Exists(a[1], now.Contains) ? 1f : 0f) - (Array.Exists(a[0], now.Contains) ? 1f : 0f);
		}

		public static bool GetButtonDown(string buttonName) { return Array.Exists(Axis(buttonName, "Button")[1], GetKeyDown); }
		public static bool GetButtonUp(string buttonName) { return Array.Exists(Axis(buttonName, "Button")[1], GetKeyUp); }

		static KeyCode[][] Axis(string name, string kind)
		{
			KeyCode[][] a;
			if (name == null || !axes.TryGetValue(name, out a)) throw new ArgumentException("Input " + kind + " " + name + " is not setup.");
			return a;
		}
	}
}
