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
	static List<StatusMessage> lines = new List<StatusMessage>();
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
		StatusMessage line = new StatusMessage(message.ToString().Replace("\n", " ") + (myTransform ? " (" + myTransform.name + ")" : string.Empty));
		line.color = color;
		line.time = Time.time;
		lines.Add(line);
		if (lines.Count > maxLines) lines.RemoveAt(0);
	}

	static void Expire()
	{
		while (lines.Count != 0 && Time.time - lines[0].time > seconds) lines.RemoveAt(0);
	}

	public virtual void OnGUI()
	{
		if (Zigfrak.hideGUI) return;
		Expire();
		foreach (StatusMessage line in lines) {
			GUI.color = line.color;
			GUILayout.Label(line.text);
		}
		GUI.color = Color.white;
	}
}
