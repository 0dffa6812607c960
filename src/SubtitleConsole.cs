using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Subtitles across the middle of the screen: each line written shows for a few seconds. A scene
/// object draws them; writing works without one.
/// </summary>
[Serializable]
public class SubtitleConsole : MonoBehaviour
{
	/// <summary>Marks the next line written as an alert (drawn red).</summary>
	[NonSerialized]
	public static bool isAlert;
	[NonSerialized]
	static List<string> lines = new List<string>();
	[NonSerialized]
	static List<Color> colors = new List<Color>();
	[NonSerialized]
	static List<float> times = new List<float>();
	const float seconds = 4f;

	public static void Write(string message)
	{
		Write(message, Color.white);
	}

	public static void Write(string message, Color color)
	{
		Expire();
		lines.Add(message);
		colors.Add(isAlert ? Color.red : color);
		times.Add(Time.realtimeSinceStartup);
		isAlert = false;
	}

	public static void Clear()
	{
		lines.Clear();
		colors.Clear();
		times.Clear();
	}

	static void Expire()
	{
		while (times.Count != 0 && Time.realtimeSinceStartup - times[0] > seconds) {
			lines.RemoveAt(0);
			colors.RemoveAt(0);
			times.RemoveAt(0);
		}
	}

	public virtual void OnGUI()
	{
		Expire();
		for (int i = 0; i < lines.Count; i++) {
			GUI.color = colors[i];
			GUILayout.Label(lines[i]);
		}
		GUI.color = Color.white;
	}
}
