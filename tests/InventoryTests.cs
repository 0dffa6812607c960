/*
 * Plays the inventory, toolbar, commands and loadout screens, docking and the station vendor from
 * a new game through scripted input, and asserts on the text each screen step captures. Docked is
 * prefixed to many scripts: it docks with the nearby station and opens the inventory, so vendor
 * and inventory buttons show together. Tests about persistence pass a data folder and then resume
 * from it in a second Play, so anything seen in the second run was written to disk by the first.
 * The salvage test plays the seeded fight twice, once to find the step where the Raider dies and
 * again to stop just after it.
 */
using System;
using System.Linq;
using Xunit;
using static HostTests;

/// <summary>The inventory, toolbar, docking and trading screens, played through the start from a new game.</summary>
public class InventoryTests
{
	const string Docked = "key G\nwait 12\nkey I\nframes 2\n";

	[Fact]
	public void InventoryEquipsUnequipsInspectsJettisonsAndShowsItsContexts()
	{
		// Port 1 answers the slot choice after Equip Pulse Cannon. The Ion Engine is then taken
		// off and the Hyperdrive inspected, which shows its sale price and cooldown in s[1]. Comma
		// and Semicolon then switch the pause screen to its Templates and Stats tabs.
		string[] s = Screens("key I\nframes 1\nscreen\nclick Equip Basic Shield\nframes 1\nclick Equip Pulse Cannon\nframes 1\nclick Port 1\nframes 1\nclick Unequip Ion Engine\nframes 1\nclick Inspect Hyperdrive\nframes 1\nscreen\n"
			+ "click Jettison Hyperdrive\nframes 1\nkey Comma\nframes 1\nscreen\nkey Semicolon\nframes 1\nscreen\n");
		Assert.Contains("Label: Game Paused", s[0]);
		Assert.Contains("Label: Pulse Cannon, level 1", s[0]);
		Assert.Contains("Label: Shield: empty", s[0]);
		Assert.Contains("Button: Unequip Basic Shield (Shield)", s[1]);
		// The newly fitted shield shows 0 of its 750 capacity.
		Assert.Contains("Label: Hull 1000/1000, shield 0/750", s[1]);
		Assert.Contains("Button: Unequip Pulse Cannon (Weapon 1)", s[1]);
		Assert.Contains("Label: Engine: empty", s[1]);
		Assert.Contains("Label: Ion Engine, level 1", s[1]);
		Assert.Contains("Label: Level 1, durability 100%, cooldown 10s, sells for 449 Credits", s[1]);
		Assert.Contains("Label: Jettisoned item:", s[2]);
		Assert.Contains("Label: Templates, 0 Credits", s[2]);
		Assert.Contains("Label: Stats, 0 Credits", s[3]);
		Assert.Contains("Label: Level: 1", s[3]);
	}

	[Fact]
	public void ItemsTheShipCannotUseAreRefusedAndNothingIsJettisonedWhileDocked()
	{
		// The Hyperdrive is sold first to raise credits for the two purchases. Fitting then fails
		// on level 5 for the cannon and on ship size for the drive, so weapon slot 1 stays empty,
		// the Ion Engine stays fitted, and the shield can't be jettisoned while docked.
		string[] s = Screens(Docked + "click Sell Hyperdrive\nframes 1\nclick Buy Heavy Pulse Cannon\nframes 1\nclick Buy Fusion Drive\nframes 1\nclick Equip Heavy Pulse Cannon\nframes 1\nclick Port 1\nframes 1\n"
			+ "click Equip Fusion Drive\nframes 1\nclick Jettison Basic Shield\nframes 1\nscreen\n");
		Assert.Contains("Label: You must reach level 5 to use Heavy Pulse Cannon.", s[0]);
		Assert.Contains("Label: Fusion Drive requires large ship", s[0]);
		Assert.Contains("Label: You can't jettison items while docked.", s[0]);
		Assert.Contains("Label: Weapon 1: empty", s[0]);
		Assert.Contains("Button: Unequip Ion Engine (Engine)", s[0]);
		Assert.Contains("Label: Basic Shield, level 1", s[0]);
	}

	[Fact]
	public void CommandsScreenPlacesACommandKeptAfterARestartAndLoadoutsReequipWeapons()
	{
		string data = NewDataFolder();
		// Specs is placed on F3 from the commands screen and F3 is pressed to open it. Loadout 1
		// is then saved with the cannon fitted and the cannon is taken off. F2 asks for the
		// unsaved loadout 2, and F1 restores loadout 1, which refits the cannon.
		string[] s = Screens("key Slash\nframes 1\nclick Place Specs\nframes 1\nclick F3 empty\nframes 1\nkey Escape\nframes 1\nkey F3\nframes 1\nscreen\nkey Escape\nframes 1\n"
			+ "key I\nframes 1\nclick Equip Pulse Cannon\nframes 1\nclick Port 1\nframes 1\nclick Save loadout 1\nframes 1\nclick Unequip Pulse Cannon\nframes 1\nkey I\nframes 1\nkey F2\nframes 1\nkey F1\nframes 1\nkey I\nframes 1\nscreen\n", data);
		Assert.Contains("Label: Spec points: 0, skill points: 0", s[0]);
		Assert.Contains("Label: Loadout 2 has not been created yet!", s[1]);
		Assert.Contains("Label: Switched to loadout 1.", s[1]);
		Assert.Contains("Button: Unequip Pulse Cannon (Weapon 1)", s[1]);
		// The resumed game still shows Specs on F3, so the placement was written to the data
		// folder.
		string resumed = Play("frames 120\nclick Resume Game\nframes 600\nscreen\n", data);
		Assert.Contains("Button: F3 Specs", resumed);
	}

	[Fact]
	public void PackOnTheToolbarSpendsAChargeAndAutoUseFiresOnItsThreshold()
	{
		// The Shield Cell bought while docked appears on F3 with 3 charges. Pressing F3 spends
		// one, leaving 2 and a 10s cooldown. Once the Reactive Shield is fitted, the Shield Pack
		// effect appears without a key press within 12 frames and has worn off three seconds
		// later.
		string[] s = Screens(Docked + "click Equip Basic Shield\nframes 1\nclick Sell Hyperdrive\nframes 1\nclick Buy Shield Cell\nframes 1\nclick Buy Reactive Shield\nframes 1\nkey I\nframes 1\nkey G\nwait 3\nscreen\n"
			+ "key F3\nframes 1\nscreen\nkey I\nframes 1\nclick Equip Reactive Shield\nframes 1\nkey I\nframes 12\nscreen\nwait 3\nscreen\n");
		Assert.Contains("Button: F3 Shield Cell x3", s[0]);
		Assert.DoesNotContain("Effect Shield Pack", s[0]);
		Assert.Contains("Button: F3 Shield Cell x2 (10s)", s[1]);
		Assert.Contains("Label: Effect Cooldown: Shield Cell 10s", s[1]);
		Assert.Contains("Label: Effect Shield Pack", s[2]);
		Assert.DoesNotContain("Effect Shield Pack", s[3]);
	}

	[Fact]
	public void UnequippedReactiveShieldStaysInTheHold()
	{
		// 120 frames after unequipping, the shield is still offered for equipping, so it returned
		// to the hold.
		string[] s = Screens(Docked + "click Sell Hyperdrive\nframes 1\nclick Buy Reactive Shield\nframes 1\nclick Equip Reactive Shield\nframes 1\nclick Unequip Reactive Shield\nframes 120\nscreen\n");
		Assert.Contains("Button: Equip Reactive Shield", s[0]);
	}

	[Fact]
	public void DockKeyAndContextKeyDockOpenTheVendorAndUndockCloseIt()
	{
		// G docks and then undocks. A third G, with no target left, reports that none is selected,
		// and the vendor's Repair button is gone.
		string[] s = Screens("key G\nwait 12\nscreen\nkey G\nframes 1\nkey G\nframes 1\nscreen\n");
		Assert.Contains("Label: Docked with Deep Forward A", s[0]);
		Assert.Contains("Button: Buy Shield Cell (59 Credits)", s[0]);
		Assert.Contains("Label: Docking clamps released.", s[1]);
		Assert.Contains("Label: No docking target selected.", s[1]);
		Assert.DoesNotContain("Button: Repair", s[1]);
		// F, the context key, docks with the station that offers Repair; a second press undocks
		// and the button goes away.
		s = Screens("key F\nwait 12\nscreen\nkey F\nframes 1\nscreen\n");
		Assert.Contains("Button: Repair", s[0]);
		Assert.Contains("Label: Docking clamps released.", s[1]);
		Assert.DoesNotContain("Button: Repair", s[1]);
	}

	[Fact]
	public void VendorSellsBuysBacksRepairsRefillsAndTheBankKeepsItemsAcrossARestart()
	{
		string data = NewDataFolder();
		// A moment's boost wears the engine, so Repair has something to mend.
		string[] s = Screens("hold W\nhold LeftShift\nframes 10\nrelease LeftShift\nrelease W\n" + Docked + "click Sell Hyperdrive\nframes 1\nclick Buy Pulse Cannon\nframes 1\nscreen\nclick Sell Basic Shield\nwait 2\nscreen\nclick Buy back Basic Shield\nframes 1\nclick Buy Shield Cell\nwait 2\nscreen\n"
			+ "click Equip Pulse Cannon\nframes 1\nclick Port 1\nframes 1\nclick Replenish ammo\nframes 1\nclick Repair\nframes 1\nscreen\nclick Deposit Shield Cell\nframes 1\nscreen\n", data);
		Assert.Contains("Label: You can't afford", s[0]);
		Assert.Contains("Label: Received 748 Credits", s[1]);
		Assert.Contains("Button: Buy back Basic Shield (299 Credits)", s[1]);
		Assert.Contains("Label: Spent 358 Credits", s[2]);
		Assert.Contains("Label: Shield Cell, level 1, 3 charges", s[2]);
		Assert.Contains("Label: Purchased 750 charges of", s[3]);
		Assert.Contains("Label: Repaired for 1 Trade Cr:", s[3]);
		Assert.Contains("Label: Gave to Player Bank:", s[4]);
		Assert.Contains("Button: Withdraw Shield Cell", s[4]);
		Assert.Contains("Label: Inventory, 353 Credits", s[4]);
		// The Withdraw button after resuming shows the bank kept the deposited Shield Cell across
		// the restart.
		string resumed = Play("frames 120\nclick Resume Game\nframes 600\n" + Docked + "screen\n", data);
		Assert.Contains("Button: Withdraw Shield Cell", resumed);
	}

	[Fact]
	public void TheContextKeySalvagesTheWreckTheRaiderLeavesUnderTheCrosshair()
	{
		// The fight plays the same each time with one seed: a first run finds the second the Raider falls, in which its wreck is left under the crosshair.
		const string Fight = "key F11\nclick Equip Pulse Cannon\nclick Port 1\nkey F11\nwait 55\nhold Space\n";
		// seconds(n) repeats n times a Home press, 59 frames and a capture, so each capture is one
		// step further into the shooting.
		Func<int, string> seconds = n => string.Concat(Enumerable.Repeat("key Home\nframes 59\nscreen\n", n));
		// This is the index of the first capture that announces the Raider's destruction in the
		// seeded fight.
		int kill = Array.FindIndex(Screens(Fight + seconds(40), null, Seed(11)), x => x.Contains("Label: Raider Destroyed"));
		// The second run stops one step after the kill. Skip(kill) makes that capture s[0],
		// followed by the captures after F and two seconds later.
		string[] s = Screens(Fight + seconds(kill + 1) + "key F\nframes 2\nscreen\nwait 2\nscreen\n", null, Seed(11)).Skip(kill).ToArray();
		Assert.Contains("Label: Wrecked Raider\n[Click to Salvage]", s[0]);
		Assert.Contains("Label: «F» \nLabel: Salvage\n", s[0]);
		Assert.Contains("Label: Wrecked Raider: Salvaging...", s[1]);
		Assert.Contains("Label: Added Cargo:\nLabel:  [\nButton: Salvage Crate", s[2]);
		Assert.DoesNotContain("[Click to Salvage]", s[2]);
	}
}
