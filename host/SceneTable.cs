// The scene table: one builder for each scene the game loads, creating the objects that carry the
// game's scripts, with the settings the scene would give them.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Internal;
using Loop = UnityEngine.Internal.Engine;

public static class SceneTable
{
	public static void Fill()
	{
		Loop.Scenes.Clear();
		Add("Splash", Splash);
	}

	static void Add(string name, Action build) { Loop.Scenes.Add(new KeyValuePair<string, Action>(name, build)); }

	/// <summary>Scene 0: the loading line, then the main menu.</summary>
	static void Splash()
	{
		var go = new GameObject("Splash");
		go.AddComponent<Splash>().gooeyText = go.AddComponent<GUIText>();
	}
}
