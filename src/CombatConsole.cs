using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Combat text (hits, effects) written at a unit: each line shows briefly with the unit's name,
/// at most the newest eight. A scene object draws them; writing works without one.
/// </summary>
[Serializable]
public class CombatConsole : MonoBehaviour
{
	[NonSerialized]
	static List<string> lines = new List<string>();
	[NonSerialized]
	static List<Color> colors = new List<Color>();
	[NonSerialized]
	static List<float> times = new List<float>();
	const float seconds = 1.5f;
	const int maxLines = 8;

	public static void Write(object message, Transform transform)
	{
		Write(message, Color.white, transform, null);
	}

	public static void Write(object message, Color color, Transform owner)
	{
		Write(message, color, owner, null);
	}

	/// <summary>The style (hit, critical hit...) has no text form and is not kept.</summary>
	public static void Write(object message, Color color, Transform myTransform, string style)
	{
		if (message == null) return;
		Expire();
		lines.Add(message.ToString().Replace("\n", " ") + (myTransform ? " (" + myTransform.name + ")" : string.Empty));
		colors.Add(color);
		times.Add(Time.time);
		if (lines.Count > maxLines) Remove();
	}

	static void Remove()
	{
		lines.RemoveAt(0);
		colors.RemoveAt(0);
		times.RemoveAt(0);
	}

	static void Expire()
	{
		while (times.Count != 0 && Time.time - times[0] > seconds) Remove();
	}

	public virtual void OnGUI()
	{
		if (Zigfrak.hideGUI) return;
		Expire();
		for (int i = 0; i < lines.Count; i++) {
			GUI.color = colors[i];
			GUILayout.Label(lines[i]);
		}
		GUI.color = Color.white;
	}
}
