using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using Xunit;

/// <summary>Plays the game as a player would: the start, fed commands on standard input, in its own data folder.</summary>
public class HostTests
{
	public static string NewDataFolder()
	{
		string dir = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		return dir;
	}

	/// <summary>Starts the start in the data folder with the extra environment, its standard error drained.</summary>
	public static Process Start(string dataFolder, params (string name, string value)[] environment)
	{
		var info = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "Host.dll") + "\"")
		{
			RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false,
		};
		info.Environment["GAME_DATA_DIR"] = dataFolder;
		foreach (var (name, value) in environment) info.Environment[name] = value;
		Process p = Process.Start(info);
		p.ErrorDataReceived += (s, e) => { };
		p.BeginErrorReadLine();
		return p;
	}

	/// <summary>Runs the start with the commands (and the extra environment) and returns what it printed to standard output.</summary>
	public static string Play(string commands, string dataFolder = null, params (string name, string value)[] environment)
	{
		using (Process p = Start(dataFolder ?? NewDataFolder(), environment))
		{
			p.StandardInput.Write(commands);
			p.StandardInput.Close();
			string output = p.StandardOutput.ReadToEnd();
			p.WaitForExit();
			return output;
		}
	}

	/// <summary>The start fed a batch of commands at a time; each batch ends with a screen, read before the next batch is chosen.</summary>
	public class Session : IDisposable
	{
		readonly Process p;

		/// <summary>What the start printed to standard error.</summary>
		public readonly StringBuilder Errors = new StringBuilder();

		public Session(string dataFolder, params (string name, string value)[] environment)
		{
			p = Start(dataFolder, environment);
			p.ErrorDataReceived += (s, e) => { lock (Errors) Errors.AppendLine(e.Data); };
		}

		/// <summary>Runs the commands, then returns the screen's lines.</summary>
		public List<string> Screen(string commands)
		{
			p.StandardInput.Write(commands.TrimEnd('\n') + "\nscreen\n");
			p.StandardInput.Flush();
			var lines = new List<string>();
			for (string l; (l = p.StandardOutput.ReadLine()) != null && l != "--";) lines.Add(l);
			return lines;
		}

		/// <summary>Runs the commands, then returns the screen.</summary>
		public string Do(string commands) { return string.Join("\n", Screen(commands)) + "\n"; }

		/// <summary>The screen once done holds for it, running the step (first the commands) between looks.</summary>
		public List<string> Until(string commands, Func<List<string>, bool> done, string step = "frames 15", int tries = 400)
		{
			List<string> s = Screen(commands);
			while (!done(s) && tries-- > 0) s = Screen(step);
			Assert.True(done(s), string.Join("\n", s));
			return s;
		}

		public void Dispose()
		{
			p.StandardInput.Close();
			p.StandardOutput.ReadToEnd();
			p.WaitForExit();
			p.Dispose();
		}
	}

	/// <summary>Plays a new game then the commands (with the extra environment), and returns the screens printed.</summary>
	public static string[] Screens(string commands, string dataFolder = null, params (string, string)[] environment)
	{
		return Play(NewGame + commands, dataFolder, environment).Split("--\n");
	}

	/// <summary>The setting that makes a run's fight repeatable: Random starts from this seed.</summary>
	public static (string, string) Seed(int seed) { return ("GAME_RANDOM_SEED", seed.ToString()); }

	public const string NewGame = "frames 120\nclick New Game\ntype Maverick\nclick Commit\nclick Normal\nframes 600\n";

	[Fact]
	public void SplashShowsALoadingLineThenTheMainMenu()
	{
		string screen = Play("frames 2\nscreen\nframes 120\nscreen\n");
		Assert.Matches("GUIText: (Loading Torpedo Tubes|Based on a True Story|Welcome to the BBQ|Careful what you ask for|Let's get this shitshow started)", screen);
		Assert.Contains("Button: >> New Game <<", screen);
		Assert.Contains("Label: Zigfrak v1.0 (DRMFree)", screen);
	}

	[Fact]
	public void NewGameEntersTheGalaxyWithTheHud()
	{
		string screen = Play(NewGame + "screen\n");
		Assert.Contains("Deep Forward A", screen);
		Assert.Contains("Button: F11 Show Inventory", screen);
	}
}
