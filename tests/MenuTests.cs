/*
 * Drives the main menu through scripted clicks, typing and keys, often across two runs on one data
 * folder, and checks both the captured screens and the tab-separated prefs files the game writes
 * there. Read and Write reach those files directly, so a test can plant old or hand-made saves
 * before a run and inspect what the run stored afterwards. Play returns all captures joined with
 * -- separator lines, and tests split on them to tell captures apart in script order.
 */
using System.IO;
using Xunit;
using static HostTests;

/// <summary>The main menu's jobs from the start: new game, resume, saves, options, key bindings, migration, licence, servers, exit.</summary>
public class MenuTests
{
	static string Read(string folder, string file) { return File.ReadAllText(Path.Combine(folder, file)); }

	/// <summary>
	/// Writes one entry per line with a newline after the last, so entries can be given in whatever
	/// column order each prefs file uses.
	/// </summary>
	static void Write(string folder, string file, params string[] lines) { File.WriteAllText(Path.Combine(folder, file), string.Join("\n", lines) + "\n"); }

	[Fact]
	public void NewGameRefusesAnEmptyCallSignAndStoresThePilotAndDifficulty()
	{
		string dir = NewDataFolder();
		// A call sign of blank spaces leaves Commit as a plain label rather than a button.
		// Choosing Brutal is stored as difficulty 2 in the options file.
		string screen = Play("frames 120\nclick New Game\ntype   \nscreen\ntype Maverick\nclick Commit\nclick Brutal\nframes 600\n", dir);
		Assert.Contains("Label: Commit", screen);
		Assert.DoesNotContain("Button: Commit", screen);
		Assert.Contains("s\tname\tMaverick", Read(dir, "Player-BBQ.txt"));
		Assert.Contains("s\tlocation\tHomestead", Read(dir, "Player-BBQ.txt"));
		Assert.Contains("i\tdifficulty\t2", Read(dir, "Options-BBQ.txt"));
	}

	[Fact]
	public void ResumeGameAfterARestartBringsBackThePilot()
	{
		string dir = NewDataFolder();
		Play(NewGame, dir);
		// The first capture, taken before any click, already marks Resume Game as the default
		// choice. The last one, in the inventory, shows the Pulse Cannon still waiting to be
		// fitted.
		string screen = Play("frames 120\nscreen\nclick Resume Game\nframes 600\nscreen\nkey F11\nscreen\n", dir);
		Assert.Contains("Button: >> Resume Game <<", screen);
		Assert.Contains("Deep Forward A", screen);
		Assert.Contains("Button: Equip Pulse Cannon", screen);
		Assert.Contains("s\tname\tMaverick", Read(dir, "Player-BBQ.txt"));
	}

	[Fact]
	public void ManageSavesSavesAndLoadsSlotsAndObliterationNeedsDestruct()
	{
		string dir = NewDataFolder();
		Write(dir, "Player-BBQ.txt.Tier_00", "s\tname\tGoose", "i\tmetric.Level\t5", "s\tlocation\tBeta Station");
		// The five captures are, in order: the new-game prompt after DESTROY is typed (Commit
		// stays a label), the menu after that prompt is committed with DESTRUCT and aborted, the
		// player slots, the tier snapshots read from the planted Tier_00 file, and the menu after
		// Maverick is loaded with DESTRUCT.
		string screen = Play("frames 120\nclick New Game\ntype Maverick\nclick Commit\nclick Abort\n"
			+ "click Manage Saves\nframes 10\nclick Slot 0\ntype DESTRUCT\nclick Commit\n"
			+ "click New Game\ntype DESTROY\nscreen\ntype DESTRUCT\nclick Commit\nclick Abort\nframes 2\nscreen\n"
			+ "click Manage Saves\nframes 10\nscreen\nclick Tier Snapshots\nframes 10\nscreen\n"
			+ "click Player Slots\nclick Maverick\nclick Load\ntype DESTRUCT\nclick Commit\nframes 2\nscreen\n", dir);
		string[] parts = screen.Split("--\n");
		Assert.Contains("Label: Commit", parts[0]);
		Assert.Contains("Button: >> New Game <<", parts[1]);
		Assert.Contains("Button: Maverick (L1/Nautilus Galaxy)\n", parts[2]);
		Assert.Contains("Button: Goose (L5/Beta Station)\n", parts[3]);
		Assert.Contains("Button: Resume Game", parts[4]);
		// The run leaves a numbered slot file beside the main pilot file, and the main file holds
		// Maverick after the load.
		Assert.True(File.Exists(Path.Combine(dir, "Player-BBQ.txt.1")));
		Assert.Contains("s\tname\tMaverick", Read(dir, "Player-BBQ.txt"));
	}

	[Fact]
	public void GameOptionsAreKeptAfterARestart()
	{
		string dir = NewDataFolder();
		// One click turns Show drones off and one press of Field of view + gives 65. Both values
		// are read back after a fresh start.
		Play("frames 120\nclick Game Options\nclick Show drones\nclick Field of view +\nclick Done\n", dir);
		string screen = Play("frames 120\nclick Game Options\nframes 2\nscreen\n", dir);
		Assert.Contains("Toggle [ ]: Show drones", screen);
		Assert.Contains("Label: Field of view: 65", screen);
	}

	[Fact]
	public void FullscreenIsRestoredAfterARestart()
	{
		string dir = NewDataFolder();
		Play(NewGame + "key Insert\nframes 2\n", dir);
		string screen = Play("frames 120\nscreen\n", dir);
		Assert.Contains("Resume Game", screen);
		Assert.DoesNotContain("zoomTexture", screen);
		// The fullscreen flag set in game with Insert is stored in the options file, and the next
		// start comes up at the menu.
		Assert.Contains("b\tfullscreen\tTrue", Read(dir, "Options-BBQ.txt"));
	}

	[Fact]
	public void AKeyBoundInTheOptionsIsSavedAndDrivesItsCommandInTheGalaxy()
	{
		string dir = NewDataFolder();
		// Clicking the Pause binding and then pressing Semicolon rebinds it; the keybinds file
		// stores it as key code 59.
		string options = Play("frames 120\nclick Game Options\nframes 2\nscreen\nclick Pause: P\nkey Semicolon\nclick Done\n", dir);
		Assert.Contains("Button: Forward Thrust: W", options);
		Assert.Contains("i\tkeybind.commandKeys.Pause\t59", Read(dir, "Keybinds-BBQ.txt"));
		// In the galaxy the old key P no longer pauses, while Semicolon does.
		string screen = Play(NewGame + "key P\nframes 2\nscreen\nkey Semicolon\nframes 2\nscreen\n", dir);
		string[] parts = screen.Split("--\n");
		Assert.DoesNotContain("Game Paused", parts[0]);
		Assert.Contains("Label: Game Paused", parts[1]);
	}

	[Fact]
	public void OldPrefsAreMigratedOnce()
	{
		string dir = NewDataFolder();
		// The legacy files mix pilot entries under player.0, option entries and keybinds. After
		// one start they are found in the per-kind files, with bank entries going to Shared.
		Write(dir, "PlayerPrefs.txt", "player.0.shipyard.0\ts\tScout", "player.0.name\ts\tIceman", "player.0.metric.Level\ti\t7", "showDrones\ti\t0", "keybind.commandKeys.Map\ti\t107");
		Write(dir, "Player.txt", "s\tbank.0.name\tDuct Tape");
		Write(dir, "Keybinds.txt", "i\tkeybind.keys.ForwardVector\t264", "i\tkeybind.commandKeys.Pause\t59");
		string screen = Play("frames 120\nscreen\nclick Game Options\nframes 2\nscreen\n", dir);
		Assert.Contains("Button: >> Resume Game <<", screen);
		Assert.Contains("Toggle [ ]: Show drones", screen);
		Assert.Contains("Button: Pause: Semicolon", screen);
		Assert.Contains("Button: Map: K", screen);
		Assert.Contains("s\tname\tIceman", Read(dir, "Player-BBQ.txt"));
		Assert.Contains("i\tmetric.Level\t7", Read(dir, "Player-BBQ.txt"));
		Assert.Contains("s\tbank.0.name\tDuct Tape", Read(dir, "Shared-BBQ.txt"));
		// Changing the legacy keybinds file afterwards has no effect: Pause stays Semicolon on the
		// next start, so the files are not migrated again.
		Write(dir, "Keybinds.txt", "i\tkeybind.keys.ForwardVector\t264", "i\tkeybind.commandKeys.Pause\t112");
		Assert.Contains("Button: Pause: Semicolon", Play("frames 120\nclick Game Options\nframes 2\nscreen\n", dir));
	}

	[Fact]
	public void TheLicenceServerRefusesAndSteamBuildsStopAtTheSteamDialog()
	{
		string dir = NewDataFolder();
		Write(dir, "PlayerPrefs.txt", "zigfrak.serial\ts\tABCD1234WXYZ");
		// With a stored serial, the first start tries to validate it. With no server to look up,
		// the check fails, Cancel goes on to the menu, and no hash is stored.
		string screen = Play("frames 120\nscreen\nclick Cancel\nframes 2\nscreen\n", dir);
		Assert.Contains("Box: Validating License Key", screen);
		Assert.Contains("Label: Unable to lookup license server.", screen);
		Assert.Contains("Button: >> New Game <<", screen);
		Assert.DoesNotContain("zigfrak.hash", Read(dir, "PlayerPrefs.txt"));
		foreach (string build in new[] { "Steam", "Demo" })
		{
			Write(dir = NewDataFolder(), "Player-BBQ.txt", "s\tname\tMaverick", "s\tlocation\tDeep Forward A");
			// For each distributor build in the loop, resuming the planted pilot with the arrow
			// keys and Return stops at the failure dialog instead of entering Deep Forward A.
			screen = Play("frames 120\nkey DownArrow\nkey UpArrow\nkey Return\nframes 600\nscreen\n", dir, ("GAME_DISTRIBUTOR", build));
			Assert.Contains("Box: Failed to load Steam...", screen);
			Assert.DoesNotContain("Deep Forward A", screen);
		}
	}

	[Fact]
	public void LootCodeUpdateAndLinksFailOfflineAndSaySo()
	{
		// Offline, both code validation and Update end in failure dialogs, and clicking the link
		// is captured as an OpenURL line.
		string screen = Play("frames 120\nclick Loot Code!\ntype ABCD-EFGH-IJKL\nframes 2\nclick Validate\nframes 5\nscreen\nclick OK\n"
			+ "click Update\nframes 5\nscreen\nclick Sadface\nclick spacegame.example\nclick OK\n");
		Assert.Contains("Box: Failed to Validate Code", screen);
		Assert.Contains("Box: Failed to contact server", screen);
		Assert.Contains("OpenURL: http://www.spacegame.example/", screen);
	}

	[Fact]
	public void ExitGoesThroughTheShipyardToTheMenuAndQuitsWithASaveAndAutosaveRuns()
	{
		string dir = NewDataFolder();
		Write(dir, "Player-BBQ.txt", "s\tname\tMaverick", "s\tshipyard.0\tScout", "s\tshipyard.1\tRaider", "s\tlocation\tDeep Forward A", "i\tcurrentShip\t0", "s\ttoolbar.0\tExit");
		// The Exit command on F1 leads to the shipyard, whose << Exit returns to the menu, and the
		// menu's Exit quits. The 910-second wait gives the auto-save time to run first.
		string screen = Play("frames 120\nclick Resume Game\nwait 910\nscreen\nkey F1\nframes 300\nclick << Exit\nframes 100\nscreen\nclick Exit\nframes 100\nscreen\n", dir);
		string[] parts = screen.Split("--\n");
		Assert.Contains("Label: Auto-saving...", parts[0]);
		Assert.Contains("Button: >> Resume Game <<", parts[1]);
		Assert.Equal(3, parts.Length);
		// _savetime in the pilot file shows that quitting saved the pilot.
		Assert.Contains("d\t_savetime\t", Read(dir, "Player-BBQ.txt"));
	}
}
