// The start: does the engine player's part. It fills the scene table, loads scene 0, then runs the
// frame loop as the commands on standard input ask (see README).
using System;
using System.Globalization;
using System.IO;
using UnityEngine;
using UnityEngine.Internal;
using Loop = UnityEngine.Internal.Engine;

public static class Program
{
	public static int Main(string[] args)
	{
		SceneTable.Fill();
		if (Loop.Scenes.Count > 0) Loop.LoadScene(0);
		Run(Console.In, Console.Out);
		return 0;
	}

	/// <summary>Reads commands, one a line, and acts on them; ends at `quit`, at the end of input, or when the game quits.</summary>
	public static void Run(TextReader input, TextWriter output)
	{
		string line;
		while ((line = input.ReadLine()) != null)
		{
			line = line.Trim();
			if (line.Length == 0 || line.StartsWith("#")) continue;
			int space = line.IndexOf(' ');
			string command = space < 0 ? line : line.Substring(0, space);
			string arg = space < 0 ? "" : line.Substring(space + 1).Trim();
			switch (command)
			{
				case "frames": for (int i = int.Parse(arg); i > 0 && !Loop.QuitRequested; i--) Loop.Frame(); break;
				case "wait":
					float until = Time.time + float.Parse(arg, CultureInfo.InvariantCulture);
					for (int guard = 0; Time.time < until && !Loop.QuitRequested && guard < 1000000; guard++) Loop.Frame();
					break;
				case "key": Input.Press(Key(arg)); Loop.Frame(); break;
				case "hold": Input.Hold(Key(arg)); break;
				case "release": Input.Release(Key(arg)); break;
				case "click": TextScreen.Click(arg); Loop.Frame(); break;
				case "type": TextScreen.Type(arg); Loop.Frame(); break;
				case "add": SceneTable.AddTool(arg); Loop.Frame(); break;
				case "mouse":
					string[] xy = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries);
					Input.SetMouse(float.Parse(xy[0], CultureInfo.InvariantCulture), float.Parse(xy[1], CultureInfo.InvariantCulture));
					break;
				case "screen": foreach (string s in TextScreen.Lines) output.WriteLine(s); output.WriteLine("--"); break;
				case "quit": Quit(); return;
				default: output.WriteLine("unknown command: " + command); break;
			}
			if (Loop.QuitRequested) { Quit(); return; }
		}
		Quit();
	}

	static KeyCode Key(string name) { return (KeyCode)Enum.Parse(typeof(KeyCode), name, true); }

	/// <summary>Quits as the engine does; a script that cancels the quit gets frames until it quits itself.</summary>
	static void Quit()
	{
		for (int i = 0; i < 600; i++)
		{
			if (Loop.Quit()) return;
			while (!Loop.QuitRequested && i++ < 600) Loop.Frame();
		}
	}
}
