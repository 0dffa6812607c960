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
	static List<StatusMessage> lines = new List<StatusMessage>();
	const float seconds = 4f;

	public static void Write(string message)
	{
		Write(message, Color.white);
	}

	public static void Write(string message, Color color)
	{
		Expire();
		StatusMessage line = new StatusMessage(message);
		line.color = isAlert ? Color.red : color;
		line.time = Time.realtimeSinceStartup;
		lines.Add(line);
		isAlert = false;
	}

	public static void Clear()
	{
		lines.Clear();
	}

	static void Expire()
	{
		while (lines.Count != 0 && Time.realtimeSinceStartup - lines[0].time > seconds) lines.RemoveAt(0);
	}

	public virtual void OnGUI()
	{
		Expire();
		foreach (StatusMessage line in lines) {
			GUI.color = line.color;
			GUILayout.Label(line.text);
		}
		GUI.color = Color.white;
	}
}
