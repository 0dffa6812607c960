using System;
using UnityEngine;

/// <summary>
/// The about screen; ShowAbout toggles it. It shows the game's version and a close button.
/// </summary>
[Serializable]
public class AboutScreen : MonoBehaviour
{
	public bool showAbout;

	public virtual void OnGUI()
	{
		if (!showAbout) return;
		// The menu knows the version; outside it, the version it last stored is read back.
		string version = MasterMenu.current ? MasterMenu.current.version : PlayerPrefs.GetString(MasterMenu.versionKey);
		GUILayout.BeginArea(new Rect(0, 0, Screen.width, Screen.height));
		GUILayout.Label("Zigfrak v" + version);
		if (GUILayout.Button("Close about")) showAbout = false;
		GUILayout.EndArea();
	}
}
