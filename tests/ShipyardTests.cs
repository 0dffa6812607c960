/*
 * Captures a ship through a scripted fight and then drives ship select and the shipyard within one
 * Session per run, so state from the capture carries into the later steps. Scrollbars pulls the
 * paint slider values out of a capture, so paint can be compared before and after a restart.
 * ShipyardRuleTests calls AddToShipyard directly on fresh prefs to check its limits.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;
using static HostTests;

/// <summary>Ship select and the shipyard from the start: capture a ship, switch ships, rename and paint them, enter the galaxy.</summary>
public class ShipyardTests
{
	/// <summary>A new pilot jumps to the Drift Yard, shoots the Rogue Corvette there in bursts until it shows disabled, docks with it and captures it.</summary>
	static string Capture(Session s)
	{
		s.Do(NewGame + "key M\nframes 3\nclick Drift Yard\nkey M\nwait 10\nkey J\nwait 20\nkey F11\nframes 5\nclick Equip Pulse Cannon\nclick Port 1\nkey F11\nframes 5\nkey Tab\nframes 5\nkey Home\nwait 3\n");
		// Fires in 1.5-second bursts with half-second pauses until the target shows Disabled,
		// giving up after 60 rounds.
		for (int i = 0; i < 60 && !s.Do("hold Space\nwait 1.5\nrelease Space\nwait 0.5\n").Contains("[Disabled]"); i++) { }
		return s.Do("key G\nwait 10\nclick Capture Rogue Corvette\nclick Capture ship Rogue Corvette\nframes 60\n");
	}

	/// <summary>
	/// Joins every Scrollbar value found, in screen order, with single spaces.
	/// </summary>
	static string Scrollbars(string screen) { return string.Join(" ", Regex.Matches(screen, @"Scrollbar: (\S+)").Select(m => m.Groups[1].Value)); }

	[Fact]
	public void ADisabledShipIsCapturedIntoTheShipyardAndTheShipyardSwitchesShipsInTheRunningGame()
	{
		using (var s = new Session(NewDataFolder(), Seed(101)))
		{
			Assert.Contains("Label: Added Corvette to shipyard", Capture(s));
			string corvette = s.Do("key F11\nframes 2\n");
			// The captured Corvette took the fitted cannon and has a second, empty weapon slot.
			Assert.Contains("Button: Unequip Pulse Cannon (Weapon 1)", corvette);
			Assert.Contains("Label: Weapon 2: empty", corvette);
			string yard = s.Do("key F11\nkey Semicolon\nframes 2\nclick Back to shipyard\nclick Go to shipyard\nframes 300\n");
			Assert.Contains("Button: >> Corvette <<", yard);
			Assert.Contains("Button: Scout", yard);
			// RightArrow moves the selection from the Corvette to the Scout before Enter Galaxy,
			// so the switch is to the Scout, which has no second weapon slot.
			Assert.Contains("Label: Switching to Scout...", s.Do("key RightArrow\nframes 60\nclick Enter Galaxy\nframes 120\n"));
			string scout = s.Do("key F11\nframes 2\n");
			Assert.Contains("Button: Unequip Pulse Cannon (Weapon 1)", scout);
			Assert.DoesNotContain("Weapon 2", scout);
		}
	}

	[Fact]
	public void ShipSelectRenamesAndPaintsEachSlotAndKeepsThemAfterEnterGalaxyAndARestart()
	{
		string dir = NewDataFolder(), scoutPaint;
		using (var s = new Session(dir, Seed(101)))
		{
			Capture(s);
			s.Do("key Slash\nframes 2\nclick Place Exit\nclick F3 empty\nkey Slash\nkey F3\nframes 400\n");
			Assert.Contains("Button: >> Gunboat <<", s.Do("click Next\nclick Rename\ntype Gunboat\nclick Done\nframes 2\n"));
			scoutPaint = Scrollbars(s.Do("key RightArrow\nframes 60\nclick Random\nframes 2\n"));
			// The random paint must differ from the Scout's starting slider values.
			Assert.NotEqual("0.55 0.6 0.65", scoutPaint);
			Assert.Contains("Label: Star Map: Drift Yard in Deep Forward", s.Do("key LeftArrow\nframes 60\nclick Enter Galaxy\nframes 600\nkey M\nframes 3\n"));
		}
		// Slot 1's chosen texture index is stored in the pilot file.
		Assert.Contains("i\tshipyard.1.textureIndex\t1", File.ReadAllText(Path.Combine(dir, "Player-BBQ.txt")));
		using (var s = new Session(dir))
		{
			Assert.Contains("Button: >> Gunboat <<", s.Do("frames 120\nclick Resume Game\nframes 600\nkey Semicolon\nframes 2\nclick Back to shipyard\nclick Go to shipyard\nframes 300\n"));
			// After the restart the Scout's sliders read back the same paint.
			Assert.Equal(scoutPaint, Scrollbars(s.Do("key RightArrow\nframes 60\n")));
		}
	}

}

/// <summary>The shipyard's rules, run here on the prefs alone.</summary>
[Collection("Engine in this process")]
public class ShipyardRuleTests
{
	[Fact]
	public void TheShipyardTakesNoDuplicateAndFourShipsUnregisteredOrTwentyFiveRegistered()
	{
		// Fresh prefs and an empty member table make the four ships fill the first four slots.
		GhettoPrefs.current = new GhettoPrefsInstance();
		CharacterMenu.shipyardMembers = new Dictionary<string, bool>();
		foreach (string ship in new[] { "Scout", "Corvette", "Raider", "Marauder" })
			Assert.Equal(CaptureUnitState.Success, CombatUnit.AddToShipyard(ship));
		// A second Corvette is refused. A fifth ship is refused while unregistered and writes no
		// shipyard.4 key.
		Assert.Equal(CaptureUnitState.AlreadyHave, CombatUnit.AddToShipyard("Corvette"));
		Assert.Equal(CaptureUnitState.ShipyardFull, CombatUnit.AddToShipyard("Trading Post"));
		Assert.False(GhettoPrefs.HasKey("shipyard.4"));
		// A non-empty hash counts as registered here, which raises the limit so the fifth ship is
		// stored in shipyard.4. The finally block clears the hash for other tests in the
		// collection.
		MasterMenu.hash = "registered";
		try { Assert.Equal(CaptureUnitState.Success, CombatUnit.AddToShipyard("Trading Post")); }
		finally { MasterMenu.hash = string.Empty; }
		Assert.Equal("Trading Post", GhettoPrefs.GetString("shipyard.4"));
	}
}
