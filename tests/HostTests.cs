using System;
using System.Diagnostics;
using System.IO;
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
