/*
 * Drives the game through HostTests to check item effects, gadgets, pets and procs as the HUD
 * labels report them, then tests the effect components directly on units built in this process.
 * Bought is the common path: it places the purchase between a dock-and-sell prefix and an undock,
 * appends the test's commands, and returns one string per "screen" command. Closing, Buy and Times
 * build further command text, and Hull and the regex asserts read numbers off the labels.
 * EffectRuleTests runs no frames: it calls ApplyToUnit, _SlowUpdate, OnEvent and OnDisable by hand
 * in a set order and reads the result from TakeDamage's modifiers.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

/// <summary>Jobs 25-27 from the start: item effects, abilities and pets, bought at the Trading Post of Deep Forward A and used in space.</summary>
public class EffectTests
{
	/// <summary>Out of the dock, the nearest hostile targeted and closed on.</summary>
	const string Closing = "key C\nframes 2\nwait 30\nkey Tab\nframes 2\nkey Home\nwait 3\nhold W\n";

	/// <summary>The commands that buy the item at the vendor (and open it if it is a crate).</summary>
	static string Buy(string item) { return "click Buy " + item + "\nframes 1\n" + (item.EndsWith("Crate") ? "click Use " + item + "\nframes 1\n" : ""); }

	/// <summary>A new game that docks, sells the Hyperdrive, buys and undocks; then the commands, split into screens.</summary>
	static string[] Bought(string buy, string commands, params (string, string)[] environment)
	{
		return HostTests.Screens("key G\nwait 12\nkey I\nframes 2\nclick Sell Hyperdrive\nframes 1\n" + buy + "key I\nframes 1\nkey G\nwait 6\n" + commands, null, environment);
	}

	/// <summary>
	/// Reads the current hull from a label such as "Hull 650/1000". If the label is missing,
	/// Groups[1].Value is empty and int.Parse throws, which fails the test.
	/// </summary>
	static int Hull(string screen) { return int.Parse(Regex.Match(screen, @"Label: Hull (\d+)/1000").Groups[1].Value); }

	[Fact]
	public void BuffShowsItsNumbersBurnsTheHullWhileItLastsAndEndsOnTimeAndAHealRestoresIt()
	{
		// s[0] comes 30 frames after F3 fires the stims, and s[1] five seconds later, midway
		// through the 10-second buff. s[2] follows H and the heal. s[3] comes six seconds after
		// that, when Stim Rush has ended and the Health Pack has about 4 seconds left.
		string[] s = Bought(Buy("Combat Stims"), "key F3\nframes 30\nscreen\nwait 5\nkey I\nframes 1\nscreen\nkey I\nframes 1\nkey H\nframes 30\nscreen\nwait 6\nkey I\nframes 1\nscreen\n");
		Assert.Contains("Label: Effect Stim Rush 10s: +50% damage, +25% crit chance.", s[0]);
		Assert.Contains("Button: F3 Combat Stims x2 (2s)", s[0]);
		Assert.Contains("Label: Effect Stim Rush 5s: Suffering ~40 damage to health every 1.0s. +50% damage, +25% crit chance.", s[1]);
		// About five ticks of ~40 damage take 1000 to near 800. The range allows for a tick more
		// or less.
		Assert.InRange(Hull(s[1]), 650, 850);
		Assert.Contains("Label: Effect Health Pack 10s: Restoring around 50 health every 1.0 seconds.", s[2]);
		Assert.DoesNotContain("Stim Rush", s[3]);
		Assert.Contains("Label: Effect Health Pack 4s", s[3]);
		// The message argument prints the screen when the heal did not raise the hull.
		Assert.True(Hull(s[3]) > Hull(s[1]), s[3]);
	}

	[Fact]
	public void GadgetsActOnTheShipsAroundWithTheirMessages()
	{
		// HostTests.Seed(101) is passed as an environment pair, so the ships around are the same
		// on every run.
		string[] s = Bought(Buy("Gadget Crate"), "wait 12\nscreen\nkey F3\nframes 30\nkey F4\nframes 2\nscreen\nwait 6\nkey F4\nframes 2\nkey F8\nframes 2\nscreen\nkey F6\nframes 30\nkey F5\nframes 30\nscreen\n", HostTests.Seed(101));
		Assert.Contains("Label: Effect Cloaking Device!: Hides your ship while out of combat.", s[0]);
		// F3 followed by F4 drops a remote mine and sets it off. For s[2], F4 finds no mine left
		// in range, and F8 is refused because nothing hostile is targeted.
		Assert.Contains("Label: Activated Remote Mine(Clone)", s[1]);
		Assert.Contains("Label: No remote bombs in range (25.0K)", s[2]);
		Assert.Contains("Label: Polymorph requires a hostile target!", s[2]);
		// For s[3], F6 launches holoships and F5 sets off an EMP, which disables the pilot's own
		// ship and drops the cloak. The EMP's remaining seconds depend on when the screen is
		// taken, hence the 5-10 range.
		Assert.Contains("Label: Preparing to launch Holoships...", s[3]);
		Assert.Contains("Label: Your ship has been disabled", s[3]);
		Assert.Contains("Label: Cloaking Device Fades! (Maverick)", s[3]);
		Assert.Matches(@"Label: Effect EMP Pulse (5|6|7|8|9|10)s", s[3]);
		Assert.Contains("Label: Effect Hunter's Mark 10s: +25% damage.", s[3]);
	}

	[Fact]
	public void DisplacerJumpsTowardTheHostileTheDisruptorBurnsItAndItsNeighbourThePaintStacksAndPlasmaBurnsAllNear()
	{
		// Closing brings the ship toward the nearest hostile, and releasing W lets it coast before
		// F7 jumps toward the Raider. F10 fires the disruptor, the Plasma Orb is used from the
		// inventory, and F8 casts Polymorph. The last screen comes five seconds later.
		string[] s = Bought(Buy("Gadget Crate"), Closing + "wait 3\nrelease W\nwait 3\nkey F7\nframes 2\nscreen\nkey F10\nframes 60\nscreen\n"
			+ "key I\nframes 1\nclick Use Plasma Orb\nframes 1\nkey I\nframes 30\nscreen\nkey F8\nframes 30\nscreen\nwait 5\nscreen\n", HostTests.Seed(2));
		// The regex allows any tenths in the distance left after the jump, about 9K.
		Assert.Matches(@"Label: Raider\nLabel: d: 9\.\dK", s[0]);
		Assert.Contains("Label: Laser Burn (Raider)", s[1]);
		Assert.Matches(@"Label: \d+ \(Raider\)", s[1]);
		Assert.Contains("Label: Laser Burn (Hunter Marauder)", s[1]);
		Assert.Contains("Label: Effect Cruelty x2: ", s[1]);
		Assert.Contains("Label: Effect Predator: ", s[1]);
		// The cooldown names the Raider, because destroying it clears the disruptor's cooldown.
		Assert.Contains("Label: Effect Cooldown: Ion Disruptor 4s: Destroying «Raider» will clear this cooldown.", s[1]);
		Assert.Matches("Label: Effect Hunter's Mark x[1-9]\\d*: ", s[1]);
		Assert.Matches(@"Label: \d+ \(Hunter Marauder\)", s[2]);
		Assert.Contains("Label: Effect Plasma Ball 10s", s[2]);
		// With the Raider targeted, Polymorph now takes effect instead of being refused as it was
		// in the gadget test.
		Assert.Contains("Label: Effect Polymorph 15s", s[3]);
		Assert.DoesNotContain("requires a hostile target", s[3]);
		// Five seconds on, Cruelty and Predator have lapsed while Hunter's Rush is present.
		Assert.Contains("Label: Effect Hunter's Rush ", s[4]);
		Assert.DoesNotContain("Cruelty", s[4]);
		Assert.DoesNotContain("Predator", s[4]);
	}

	[Fact]
	public void MassInfectionTurnsEveryXenoidShipSymbioid()
	{
		// The 40-second wait comes before the vial, and the renamed "Infected Raider" label shows
		// that the infection took hold.
		string[] s = Bought(Buy("Gadget Crate"), "wait 40\nkey I\nframes 1\nclick Use Infection Vial\nframes 1\nkey I\nwait 4\nscreen\n", HostTests.Seed(11));
		Assert.Contains("Label: Raider becomes infected by\nLabel:  [\nButton: Symbioid Virus", s[0]);
		Assert.Contains("Label: Hunter Marauder becomes infected by", s[0]);
		Assert.Contains("Label: Infected Raider\n", s[0]);
	}

	[Fact]
	public void PetIsCalledCountedByItsBondAndRecalledWhenUnequipped()
	{
		// s[0] is taken just after undocking with the crate's Wingman Beacon equipped. s[1] comes
		// 11 seconds after unequipping it, by which time Pack Bond has gone with the pet.
		string[] s = Bought(Buy("Wingman Crate"), "screen\nkey I\nframes 1\nclick Unequip Wingman Beacon\nframes 1\nkey I\nwait 11\nscreen\n");
		Assert.Contains("Label: Called pet:", s[0]);
		Assert.Contains("Label: Effect Pack Bond x1: +5% damage per pet; at your last chance a pet dies in your place.", s[0]);
		Assert.Contains("Label: Unequipped Pet:", s[1]);
		Assert.DoesNotContain("Pack Bond", s[1]);
	}

	[Fact]
	public void PetFightsBesideAnUnarmedPilotClosingOnTheHostile()
	{
		// Twenty screens are taken two seconds apart while closing on the hostile, then s[20]
		// shows the inventory. Since Weapon 1 is empty, any damage number on the earlier screens
		// came from the pet.
		string[] s = Bought(Buy("Wingman Crate"), "wait 45\nkey Tab\nframes 2\nkey Home\nwait 3\nhold W\n" + Times(20, "wait 2\nscreen\n") + "release W\nkey I\nframes 1\nscreen\n", HostTests.Seed(11));
		// [1-9]\d+ requires a damage figure of at least two digits that does not start with 0.
		Assert.Contains(s, x => Regex.IsMatch(x, @"Label: [1-9]\d+ \((Raider|Hunter Marauder)\)"));
		Assert.Contains("Label: Weapon 1: empty", s[20]);
		Assert.Contains("Button: Unequip Wingman Beacon (Pet 1)", s[20]);
	}

	[Fact]
	public void APetDiesInThePilotsPlaceAtTheLastChanceTheBondNames()
	{
		// With the shield sold, three stims two seconds apart wear the hull down. Eighteen
		// screens, two seconds apart, are searched for the last-chance message and for any
		// "destroyed" report.
		string[] s = Bought("click Sell Basic Shield\nframes 1\n" + Buy("Wingman Crate") + Buy("Combat Stims"),
			"key F3\nwait 2\nkey F3\nwait 2\nkey F3\n" + string.Concat(System.Linq.Enumerable.Repeat("wait 2\nscreen\n", 18)));
		Assert.Contains(s, x => x.Contains("Label: LAST CHANCE!"));
		Assert.DoesNotContain(s, x => x.Contains("destroyed"));
	}

	[Fact]
	public void EmpSparesAShipDisabledInTheLastFifteenSecondsAndPayloadsWaitOutTheirCooldown()
	{
		// Two F5 presses 30 frames apart: the second is refused as still cooling down, and no
		// disabled message appears.
		string[] s = Bought(Buy("Gadget Crate"), "key F5\nframes 30\nkey F5\nframes 2\nscreen\n");
		Assert.DoesNotContain("Your ship has been disabled", s[0]);
		Assert.Contains("Label: Item is cooling down:", s[0]);
	}

	[Fact]
	public void ARemoteMineDroppedOnTheHostileAndDetonatedDamagesIt()
	{
		// Seed 101 and Closing bring the Raider within reach. F3 drops the mine, F4 sets it off,
		// and four seconds later the Raider's damage number shows the blast hit it.
		string[] s = Bought(Buy("Gadget Crate"), Closing + "wait 3\nrelease W\nwait 3\nkey F3\nframes 30\nkey F4\nframes 2\nwait 4\nscreen\n", HostTests.Seed(101));
		Assert.Matches(@"Label: \d+ \(Raider\)", s[0]);
	}

	[Fact]
	public void TractorDropsTheCloakAndPullsLooseCargoBackAboardLeavingAMineWhereItWas()
	{
		// Four seconds of thrust, then jettisoning the Ricochet Drive, leaves cargo loose in
		// space. F9 tractors it back, which drops the cloak and starts a 5-second cooldown, and F4
		// then sets off the mine left where the cargo was.
		string[] s = Bought(Buy("Gadget Crate"), "hold W\nwait 4\nrelease W\nwait 8\nkey I\nframes 1\nclick Jettison Ricochet Drive\nframes 1\nkey I\nwait 2\nkey F9\nframes 30\nscreen\nwait 5\nscreen\nkey F4\nframes 2\nscreen\n");
		Assert.Contains("Label: Cloaking Device Fades! (Maverick)", s[0]);
		Assert.Contains("Label: Effect Cooldown: Tractor Beam 5s", s[0]);
		Assert.Contains("Label: Added Payload:", s[1]);
		Assert.Contains("Label: Activated Remote Mine(Clone)", s[2]);
	}

	/// <summary>
	/// Repeats the command text n times; for n of 0 the result is empty.
	/// </summary>
	static string Times(int n, string commands) { return string.Concat(System.Linq.Enumerable.Repeat(commands, n)); }

	[Fact]
	public void MomentumDrainsWhileStillAndTheAfterburnerRepairsTheEngineItWearsUntilTheHeatDisablesTheShip()
	{
		// s[0] is taken at rest just after undocking, s[1] after 12 seconds of held thrust and
		// boost, and s[2] nine seconds later, when the boost heat has disabled the ship. The
		// Momentum stack count is matched as any multiple of ten from 10 to 90.
		string[] s = Bought(Buy("Gadget Crate"), "screen\nhold W\nhold LeftShift\nwait 12\nscreen\nwait 9\nscreen\n");
		Assert.Matches("Label: Effect Momentum x[1-9]0: Speed builds damage", s[0]);
		Assert.Matches(@"Label: Effect Momentum \d+s: \+25% damage\.", s[0]);
		Assert.DoesNotContain("Effect Momentum x", s[1]);
		Assert.Contains("Label: Effect Afterburner: Boost heat raises damage", s[1]);
		Assert.Matches(@"Label: Effect Afterburner \d+s: Repairing damage to your Ion Engine", s[1]);
		Assert.Contains("Label: Your ship has been disabled", s[2]);
		Assert.DoesNotContain("Effect Afterburner:", s[2]);
		Assert.Matches(@"Label: Effect Hunter's Mark \d+s: \+25% damage\.", s[2]);
	}

	[Fact]
	public void IonCannonCritsShockAndRushTheStimmedCritAmpsAndTheKillRepairsAndLeavesMines()
	{
		// The shield is sold before three purchases. Closing, held fire and 24 rounds of Home with
		// 59 frames come before the stims are used. After that, 36 more screens are searched, so
		// each expected label may appear on any one of them.
		string[] s = Bought("click Sell Basic Shield\nframes 1\n" + Buy("Gadget Crate") + Buy("Combat Stims") + Buy("Ion Cannon"),
			Closing + "hold Space\n" + Times(24, "key Home\nframes 59\n")
			+ "key I\nframes 1\nclick Use Combat Stims\nframes 1\nkey I\n" + Times(36, "key Home\nframes 59\nscreen\n"), HostTests.Seed(6));
		Assert.Contains(s, x => x.Contains("Label: Amp! (Maverick)"));
		Assert.Contains(s, x => x.Contains("Label: Effect Ion Cannon 10s: +25% damage."));
		Assert.Contains(s, x => x.Contains("Label: Raider Destroyed"));
		Assert.Contains(s, x => Regex.IsMatch(x, @"Label: Effect Hunter's Mark \d+s: Repairing damage to your "));
		// The kill leaves a proximity and a remote mine; the proximity mine's blast hits the remote one.
		Assert.Contains(s, x => Regex.IsMatch(x, @"Label: \d+ \(Remote Mine\(Clone\)\)"));
	}

	[Fact]
	public void ADisabledShipInfectedAsThePilotDocksEntersSymbiosisWithThePilot()
	{
		// A Session keeps one game running across several Do calls, each returning its output as
		// text. The using block disposes it at the end.
		using (var p = new HostTests.Session(HostTests.NewDataFolder(), HostTests.Seed(101)))
		{
			p.Do(HostTests.NewGame + "key G\nwait 12\nkey I\nframes 2\nclick Sell Basic Shield\nframes 1\n" + Buy("Gadget Crate") + "key I\nframes 1\nkey G\nwait 6\n"
				+ "key M\nframes 3\nclick Drift Yard\nkey M\nwait 10\nkey J\nwait 20\nkey F11\nframes 5\nclick Equip Pulse Cannon\nclick Port 1\nkey F11\nframes 5\nkey Tab\nframes 5\nkey Home\nwait 3\n");
			// Fires in short bursts up to 60 times, stopping once the target shows [Disabled]. If
			// it never does, the loop simply ends and the asserts below fail.
			for (int i = 0; i < 60 && !p.Do("hold Space\nwait 1.5\nrelease Space\nwait 0.5\n").Contains("[Disabled]"); i++) { }
			// The vial is used on the disabled ship, and key G docks straight after, so the
			// infection lands as the pilot docks.
			string s = p.Do("key I\nframes 1\nclick Use Infection Vial\nframes 1\nkey I\nkey G\nwait 4\n");
			Assert.Contains("Label: Maverick infects Rogue Corvette with", s);
			Assert.Contains("Label: Entering symbiosis with Infected Rogue Corvette", s);
			Assert.Contains("Label: Symbiotic Healing (Infected Rogue Corvette)", s);
			Assert.Matches(@"Label: Effect Symbiotic Healing \d+s: Bending Infected Rogue Corvette to your will", s);
		}
	}

	[Fact]
	public void PrototypesPootAnAmmoCacheCallAWeaponBoostHatchAnOrbRushOnALockThrowTheTargetAndClearTheCooldown()
	{
		// s[0] comes after F3 (ammo cache and overcharge) and s[1] after F4 and 70 frames (the
		// orb). s[2] is four seconds later, once it has hatched, and s[3] after closing on the
		// target (Sharpshooter). s[4] follows F6, which throws the target and starts a 30s
		// Repulsor cooldown, and s[5] follows F5, which clears that cooldown.
		string[] s = Bought(Buy("Prototype Crate"), "key F3\nwait 3\nscreen\nkey F4\nframes 70\nscreen\nwait 4\nscreen\n" + Closing + "wait 3\nrelease W\nwait 3\nscreen\nkey F6\nframes 30\nscreen\nkey F5\nframes 30\nscreen\n", HostTests.Seed(101));
		Assert.Contains("Label: Effect Ammo Cache 8s: Regenerating around 50 Pulse ammo every 1.0 seconds.", s[0]);
		Assert.Matches(@"Label: Effect Overcharge \d+s: Double weapon damage.", s[0]);
		Assert.Contains("Label: The orb hums...", s[1]);
		Assert.Contains("Label: \"Fortune favours the bold.\"", s[2]);
		Assert.Contains("Button: F7 Shield Cell x3", s[2]);
		Assert.Matches(@"Label: Effect Sharpshooter \ds: \+25% damage.", s[3]);
		// A negative v means the gap to the target is growing.
		Assert.Matches(@"Label: v: -\d+\.\dK/s", s[4]);
		Assert.Contains("Label: Effect Cooldown: Repulsor 30s", s[4]);
		Assert.DoesNotContain("Effect Cooldown: Repulsor", s[5]);
	}

	[Fact]
	public void SupplyBeaconCallsAnotherWeaponBoostOnceTheFirstIsTaken()
	{
		// Overcharge must show both 2 and 17 seconds after undocking.
		string[] s = Bought(Buy("Prototype Crate"), "wait 2\nscreen\nwait 15\nscreen\n");
		Assert.Contains("Effect Overcharge", s[0]);
		Assert.Contains("Effect Overcharge", s[1]);
	}

	[Fact]
	public void KinshipCountsFreerunnersOnTheActionSkillTheSafetyPinGoesWithAnItemAndTheTruceFlagWithCombat()
	{
		// Builds its own prefix instead of using Bought. It finishes the Scrap Run for points,
		// sells the Hyperdrive, buys the crate and learns Specialist None before undocking.
		string[] s = HostTests.Screens("key F\nwait 20\nclick Mission offer Scrap Run\nframes 1\nclick Accept Scrap Run\nframes 1\nclick Hand in Scrap Run\nframes 2\nkey I\nframes 2\nclick Sell Hyperdrive\nframes 1\n"
			+ Buy("Prototype Crate") + "key I\nframes 1\nkey K\nframes 2\nclick Spec Specialist\nframes 2\nclick Learn Specialist None\nframes 2\nclick Close specs\nframes 2\nscreen\nkey V\nframes 30\nkey G\nwait 6\nkey F3\nframes 30\nscreen\n"
			+ Closing + "wait 3\nrelease W\nwait 3\nscreen\n", null, HostTests.Seed(101));
		// s[0] is taken docked, before the action skill. V is pressed before undocking and F3 uses
		// an item in space, so s[1] has Kinship but no Safety Pin. Closing then starts combat,
		// which furls the Truce Flag.
		Assert.DoesNotContain("Kinship", s[0]);
		Assert.Contains("Label: Effect Safety Pin: Pulled by the first item you use.", s[0]);
		Assert.Matches(@"Label: Effect Kinship x[1-9]: \+5% damage per Freerunner ship", s[1]);
		Assert.DoesNotContain("Safety Pin", s[1]);
		Assert.Contains("Label: Effect Truce Flag: Furled when combat starts.", s[1]);
		Assert.DoesNotContain("Truce Flag", s[2]);
	}

	[Fact]
	public void AFissionDrivesWakeBurnsTheHostilesItRushesPast()
	{
		// Only the second screen is kept: the one after closing and six seconds of boost. The
		// first is taken before flying off.
		string s = Bought(Buy("Fission Crate"), "screen\n" + Closing + "hold LeftShift\nwait 6\nscreen\n", HostTests.Seed(11))[1];
		Assert.Matches(@"Label: \d+ \((Elite |Hunter )?(Raider|Marauder)\)", s);
	}

	[Fact]
	public void AFlakRocketBurstsOnItsFuseAndHurtsAllNear()
	{
		// Forty screens are taken while firing, and one must show a damage figure from 100 to 299
		// on a Raider or Marauder.
		string[] s = Bought(Buy("Flak Crate"), Closing + "hold Space\n" + Times(40, "key Home\nframes 59\nscreen\n"), HostTests.Seed(11));
		Assert.Contains(s, x => Regex.IsMatch(x, @"Label: [12]\d\d \((Elite |Hunter )?(Raider|Marauder)\)"));
	}

	[Fact]
	public void AMagnetChargeDroppedOnEnteringCombatIsDrawnToAHostileAndHitsIt()
	{
		// \d{4,} requires a damage figure of at least 1000.
		string[] s = Bought(Buy("Magnet Crate"), Closing + Times(30, "key Home\nframes 59\nscreen\n"), HostTests.Seed(11));
		Assert.Contains(s, x => Regex.IsMatch(x, @"Label: \d{4,} \((Elite |Hunter )?(Raider|Marauder)\)"));
	}

	[Fact]
	public void ASharedBurnShowsOnlyWhileThePilotAndItsTargetBothBurn()
	{
		// The first F10 and the wait that follows leave no Shared Burn on s[0] or s[1]; only the
		// screen after the second F10 shows it.
		string[] s = Bought(Buy("Gadget Crate") + Buy("Edge Crate"), Closing + "wait 3\nrelease W\nwait 3\nkey F7\nframes 2\nkey F10\nframes 60\nscreen\nwait 5\nscreen\nkey F10\nframes 60\nscreen\n", HostTests.Seed(2));
		Assert.Contains("Label: Laser Burn (Raider)", s[0]);
		Assert.Contains("Label: Effect Hunter's Rush", s[1]);
		Assert.DoesNotContain("Shared Burn", s[0] + s[1]);
		Assert.Contains("Label: Effect Shared Burn: +25% thermal damage while you and your target both carry a thermal effect.", s[2]);
	}

	[Fact]
	public void HighGroundShowsAtHomesteadWhileTheTargetIsDeeperInThePlanetsWell()
	{
		using (var p = new HostTests.Session(HostTests.NewDataFolder(), HostTests.Seed(11)))
		{
			// After undocking and jumping to Homestead, no High Ground shows before a target is
			// chosen.
			Assert.DoesNotContain("High Ground", p.Do(HostTests.NewGame + "key G\nwait 12\nkey I\nframes 2\nclick Sell Basic Shield\nframes 1\n" + Buy("Edge Crate")
				+ "key I\nframes 1\nkey G\nwait 6\nkey M\nframes 3\nclick Homestead\nkey M\nwait 10\nkey J\nwait 60\n"));
			// Until is given the opening commands, the label test, the commands to repeat and a
			// limit of 120 repeats.
			p.Until("key Tab\nframes 2\nkey Home\nwait 3\nhold W\n", l => l.Contains("Label: Effect High Ground: +25% damage while your target is deeper in the planet's well than you."), "key Home\nframes 59", 120);
		}
	}

	[Fact]
	public void AnOrbSwarmCallsSeveralOrbsThatEachGiveAShieldCell()
	{
		// F3 calls the swarm. After the orbs are taken, the inventory must list at least two
		// Shield Cells, and the message prints the screen if it does not.
		string s = Bought(Buy("Orb Swarm"), "key F3\nframes 70\nwait 4\nkey I\nframes 2\nscreen\n")[0];
		Assert.True(Regex.Matches(s, "Label: Shield Cell, level 1").Count >= 2, s);
	}

	[Fact]
	public void APocketSingularitySwallowsJettisonedCargoAndSpewsItOut()
	{
		// Seventeen screens: one just after jettisoning the shield, then 16 one second apart,
		// searched for the Pocket Singularity label.
		string[] s = Bought(Buy("Flak Crate"), "key I\nframes 1\nclick Jettison Basic Shield\nframes 1\nkey I\nframes 5\nscreen\n" + Times(16, "wait 1\nscreen\n"));
		Assert.Matches(@"Label: \S+ \(Basic Shield\)", s[0]);
		Assert.Contains(s, x => Regex.IsMatch(x, @"Label: \S+ \(Pocket Singularity\)"));
	}

	[Fact]
	public void ThreeStimsBringTheLastChanceScreenAndABoughtHullJoinsTheShipyard()
	{
		// The hull purchase is checked in a separate Play, with 200 frames so that the switch
		// message follows the added message.
		Assert.Contains("Label: Added Corvette to shipyard\nLabel: Switching to Corvette...", HostTests.Play(HostTests.NewGame + "key G\nwait 12\nkey I\nframes 2\nclick Sell Hyperdrive\nframes 1\nclick Buy Corvette Hull\nframes 200\nscreen\n"));
		// Three stims three seconds apart, then 20 seconds of waiting, bring up the Last Chance
		// screen.
		string[] s = Bought(Buy("Combat Stims"), "key F3\nwait 3\nkey F3\nwait 3\nkey F3\nwait 20\nscreen\n");
		Assert.Contains("Label: Last Chance!\nLabel: Your ship is badly damaged.", s[0]);
	}
}

/// <summary>The rules the effect components rest on, run on units made here (no frames run).</summary>
[Collection("Engine in this process")]
public class EffectRuleTests
{
	[Fact]
	public void DamageModAddsItsModifiersOnceAndTakesThemBackOnce()
	{
		// Units are built by hand and no frames run, so each test calls the component methods
		// itself.
		var unit = new GameObject("Unit").AddComponent<CombatUnit>();
		unit.td = unit.gameObject.AddComponent<TakeDamage>();
		var all = new GameObject("Stim Rush").AddComponent<DamageMod>();
		var thermal = new GameObject("Burn").AddComponent<DamageMod>();
		all.amount = 0.5;
		all.critChanceAmount = 0.25;
		thermal.damageType = DamageType.Thermal;
		thermal.amount = 0.2;
		// Modifiers multiply: the stim gives Electro 1.5, and Thermal is 1.5 × 1.2 = 1.8. OnEnable
		// after ApplyToUnit must not add the 0.5 a second time.
		all.ApplyToUnit(unit);
		all.OnEnable();
		thermal.ApplyToUnit(unit);
		Assert.Equal(1.5f, unit.td.DamageModifier(DamageType.Electro), 3);
		Assert.Equal(1.8f, unit.td.DamageModifier(DamageType.Thermal), 3);
		Assert.Equal(1.25f, unit.td.CritChanceModifier(DamageType.Kinetic), 3);
		// Two OnDisable calls must take the stim's share off only once, leaving Electro at 1 and
		// Thermal at the burn's 1.2.
		all.OnDisable();
		all.OnDisable();
		Assert.Equal(1f, unit.td.DamageModifier(DamageType.Electro), 3);
		Assert.Equal(1.2f, unit.td.DamageModifier(DamageType.Thermal), 3);
		Assert.Equal(1f, unit.td.CritChanceModifier(DamageType.Kinetic), 3);
	}

	/// <summary>A unit of 1000 hull with a rigidbody, thrust, targeting and inventory.</summary>
	static CombatUnit Unit(string name)
	{
		// Health and maxHealth both start at 1000, so a health fraction is simply health / 1000.
		var unit = new GameObject(name).AddComponent<CombatUnit>();
		unit.td = unit.gameObject.AddComponent<TakeDamage>();
		unit.td.maxHealth = unit.td.health = 1000;
		unit.gameObject.AddComponent<Rigidbody>();
		unit.thrust = unit.gameObject.AddComponent<VectorThrust>();
		unit.ta = unit.gameObject.AddComponent<TargetAcquire>();
		unit.inventory = unit.gameObject.AddComponent<Inventory>();
		unit.inventory.combatUnit = unit;
		return unit;
	}

	/// <summary>An effect item carrying the component, applied to the unit.</summary>
	static T Applied<T>(CombatUnit unit) where T : Component
	{
		// Each effect component sits on an object with an Item. SendMessage calls ApplyToUnit on
		// every component of that object that has the method, so the helper works for any T.
		T c = new GameObject(typeof(T).Name).AddComponent<Item>().gameObject.AddComponent<T>();
		c.SendMessage("ApplyToUnit", unit);
		return c;
	}

	/// <summary>
	/// Every rule in this class is read through the thermal modifier.
	/// </summary>
	static float Damage(CombatUnit unit) { return unit.td.DamageModifier(DamageType.Thermal); }

	[Fact]
	public void DamageModsFromTheUnitsOwnStateAddTheirShareWhileItHoldsAndTakeItBackAfter()
	{
		CombatUnit unit = Unit("Pilot");
		var body = unit.GetComponent<Rigidbody>();
		var stat = Applied<DamageModFromStat>(unit);
		stat.useShield = false;
		// With health at 300 of 1000, 70% is missing, so the stat mod gives 1 + 0.7 × 0.25 =
		// 1.175.
		unit.td.health = 300;
		stat._SlowUpdate();
		Assert.Equal(1 + 0.7f * 0.25f, Damage(unit), 3);
		unit.td.health = 1000;
		stat._SlowUpdate();
		Assert.Equal(1, Damage(unit), 3);
		var velocity = Applied<DamageModFromVelocity>(unit);
		// At rest, the velocity mod marks its item as a debuff and costs 0.05.
		velocity._SlowUpdate();
		Assert.True(velocity.GetComponent<Item>().isDebuff);
		Assert.Equal(1 - 0.05f, Damage(unit), 3);
		// At a speed of 15000 it takes two slow updates to reach 1 + 2 × 0.0125 = 1.025.
		body.velocity = new Vector3(0, 0, 15000);
		velocity._SlowUpdate();
		velocity._SlowUpdate();
		Assert.Equal(1 + 2 * 0.0125f, Damage(unit), 3);
		// The velocity share is taken off before the drift mod is checked, so the two do not mix.
		velocity.OnDisable();
		var drift = Applied<DamageModFromDrift>(unit);
		// With a maximum of 0.4, a sideways speed of 11250 gives 1.2, half of that maximum.
		drift.maxAmount = 0.4;
		body.velocity = new Vector3(11250, 0, 0);
		drift._SlowUpdate();
		Assert.Equal(1.2f, Damage(unit), 3);
		// Back at rest, the drift mod gives its share back, which the final 1 after the boost
		// proves.
		body.velocity = Vector3.zero;
		drift._SlowUpdate();
		var boost = Applied<DamageModFromBoost>(unit);
		unit.thrust.overheatAmount = 0.5f;
		boost._SlowUpdate();
		// An overheat of 0.5 gives 1.625.
		Assert.Equal(1.625f, Damage(unit), 3);
		boost.OnDisable();
		Assert.Equal(1, Damage(unit), 3);
	}

	[Fact]
	public void DamageModsFromWhatIsAroundCountItOrWaitForItAndTakeItBackAfter()
	{
		CombatUnit unit = Unit("Pilot"), target = Unit("Target");
		// The burn is a thermal debuff on the target and the buff a plain effect, both with 5
		// seconds to live.
		Item burn = Applied<DamageOverTime>(target).GetComponent<Item>(), buff = Applied<DamageMod>(target).GetComponent<Item>();
		burn.isDebuff = true;
		burn.timeToLive = buff.timeToLive = 5;
		burn.SetDamageType(DamageType.Thermal);
		var debuffs = Applied<DamageModFromDebuffCount>(unit);
		// The burn added twice counts once and the buff not at all, so one debuff gives 1.05.
		// Removing the burn once brings the count to zero.
		debuffs.AddEffect(burn);
		debuffs.AddEffect(burn);
		debuffs.AddEffect(buff);
		Assert.Equal(1.05f, Damage(unit), 3);
		debuffs.RemoveEffect(burn);
		Assert.Equal(1, Damage(unit), 3);
		// The counter mod reads CounterManager.counters["Drones"]: two entries give 1.1, that is
		// 0.05 each. Removing the key and updating hands the share back.
		unit.petController = unit.gameObject.AddComponent<PetController>();
		var counter = Applied<DamageModFromCounter>(unit);
		counter.key = "Drones";
		CounterManager.counters["Drones"] = new List<GameObject> { new GameObject(), new GameObject() };
		counter._SlowUpdate();
		Assert.Equal(1.1f, Damage(unit), 3);
		CounterManager.counters.Remove("Drones");
		counter._SlowUpdate();
		var factions = Applied<DamageModFromFactionCount>(unit);
		// One Guardian ship registered with TargetAcquire, plus a UsedActionSkill event whose
		// skill carries the buff, gives 1.05.
		factions.faction = target.ta.faction = Faction.Guardian;
		factions.ignoreProjectiles = false;
		TargetAcquire.AddTarget(target.ta);
		var skill = new GameObject("Skill").AddComponent<Skill>();
		skill.effect = buff;
		factions.OnEvent(new RegistrarEvent(ZigEvent.UsedActionSkill, unit.gameObject, skill.gameObject));
		factions._SlowUpdate();
		Assert.Equal(1.05f, Damage(unit), 3);
		// The mod is disabled and the target unregistered because TargetAcquire's list is static
		// and would carry over to later tests.
		factions.OnDisable();
		TargetAcquire.RemoveTarget(target.ta);
		target.inventory.effects.Add(burn);
		var crosshairs = Applied<DamageModFromXHairs>(unit);
		crosshairs.damageType = DamageType.Thermal;
		crosshairs.amount = 0.5;
		// The crosshair mod gives its 0.5 only while the static lowestCenterTarget is the target
		// carrying the thermal burn. It is reset to null afterwards.
		TargetAcquireUI.lowestCenterTarget = target.transform;
		crosshairs._SlowUpdate();
		Assert.Equal(1.5f, Damage(unit), 3);
		TargetAcquireUI.lowestCenterTarget = null;
		crosshairs._SlowUpdate();
		var mutual = Applied<DamageModFromMutualEffect>(unit);
		mutual.damageType = DamageType.Thermal;
		unit.ta.combatTarget = target.transform;
		// While only the target burns, the mutual mod gives nothing (1), which also shows the
		// crosshair share was returned. Once the pilot carries the same burn, the value is 2.5.
		mutual._SlowUpdate();
		Assert.Equal(1, Damage(unit), 3);
		unit.inventory.effects.Add(burn);
		mutual._SlowUpdate();
		Assert.Equal(2.5f, Damage(unit), 3);
		mutual.OnDisable();
		var altitude = Applied<DamageModFromAltitude>(unit);
		target.transform.position = Vector3.one;
		// With the target at (1,1,1), a deckGradient of 0.9 gives 2.5 and a value of 1 gives 1.
		// The static is left at 1.
		CameraController.deckGradient = 0.9f;
		altitude._SlowUpdate();
		Assert.Equal(2.5f, Damage(unit), 3);
		CameraController.deckGradient = 1;
		altitude._SlowUpdate();
		Assert.Equal(1, Damage(unit), 3);
	}

	/// <summary>The effects the unit carries with that title.</summary>
	static int Carries(CombatUnit unit, string title) { return unit.inventory.effects.FindAll(e => e && e.name == title).Count; }

	[Fact]
	public void ProcsGiveTheirItemOnlyForTheirOwnersEventAndWaitOutTheirCooldown()
	{
		var rush = (Item)Resources.Load("items/Hunter's Rush", typeof(Item));
		// Item.itemPaths is created only if no earlier test in this process already set it.
		Item.itemPaths = Item.itemPaths ?? new Dictionary<string, string>();
		Item.InitializeItem(rush, "items/Hunter's Rush");
		CombatUnit pilot = Unit("Pilot"), raider = Unit("Raider");
		var crit = Applied<OnCrit>(pilot);
		crit.whenAppliedToTarget = false;
		crit.spawnItem = rush;
		crit.GetComponent<Item>().owner = pilot.transform;
		// Of three crit events, one has the ships in the other order and one repeats, yet the
		// raider ends up carrying one item.
		crit.OnEvent(new RegistrarEvent(ZigEvent.Crit, raider.gameObject, pilot.gameObject));
		crit.OnEvent(new RegistrarEvent(ZigEvent.Crit, pilot.gameObject, raider.gameObject));
		crit.OnEvent(new RegistrarEvent(ZigEvent.Crit, pilot.gameObject, raider.gameObject));
		Assert.Equal(1, Carries(raider, "OnCrit"));
		var kill = Applied<OnDeath>(pilot);
		kill.spawnItem = rush;
		// The kill events come before and after combatTarget is set, in both orders, and only one
		// item results.
		kill.OnEvent(new RegistrarEvent(ZigEvent.DestroyedTarget, pilot.gameObject, raider.gameObject));
		pilot.ta.combatTarget = raider.transform;
		kill.OnEvent(new RegistrarEvent(ZigEvent.DestroyedTarget, raider.gameObject, pilot.gameObject));
		kill.OnEvent(new RegistrarEvent(ZigEvent.DestroyedTarget, pilot.gameObject, raider.gameObject));
		Assert.Equal(1, Carries(pilot, "OnDeath"));
		var boost = Applied<OnBoost>(pilot);
		boost.spawnItem = rush;
		// A chance of 1 means the roll always passes. Across one cool update and two heated ones,
		// only one item is given.
		boost.chance = 1;
		boost._SlowUpdate();
		pilot.thrust.overheatAmount = 0.25f;
		boost._SlowUpdate();
		boost._SlowUpdate();
		Assert.Equal(1, Carries(pilot, "OnBoost"));
		var amp = Applied<Amp>(pilot);
		amp.GetComponent<Item>().owner = pilot.transform;
		// A crit with 400 shield leaves 50-100 shield and takes the raider's 1000 health down to
		// 500-700, so the spent shield turns into damage.
		pilot.td.maxShield = pilot.td.shield = 400;
		amp.OnEvent(new RegistrarEvent(ZigEvent.Crit, raider.gameObject, pilot.gameObject));
		Assert.InRange(pilot.td.shield, 50, 100);
		Assert.InRange(raider.td.health, 500, 700);
	}

	[Fact]
	public void AShockDisablesTheShipItHitOrElseItsCarrierARecycledShotForgetsItAndAProximityMineGoesOffByAnyShip()
	{
		CombatUnit pilot = Unit("Pilot"), raider = Unit("Raider");
		// Runs twice: with the raider as hit target, the shock disables the raider; with null, it
		// falls back to the ship behind ownerInventory, the pilot. Update is called by hand
		// because no frames run.
		foreach (TakeDamage hit in new[] { raider.td, null })
		{
			var shock = new GameObject("Ion Shock").AddComponent<Item>();
			shock.timeToLive = 2;
			shock.ownerInventory = pilot.inventory;
			shock.gameObject.AddComponent<DamageHitInfo>().targetTD = hit;
			shock.gameObject.AddComponent<ChanceToDisable>().npcMultiplier = 2;
			shock.GetComponent<ChanceToDisable>().Update();
		}
		Assert.InRange(raider.td.DisabledTimer(), 4, 8);
		Assert.InRange(pilot.td.DisabledTimer(), 4, 8);
		var shot = new GameObject("Projectile").AddComponent<TakeDamage>();
		shot.debuff = (Item)Resources.Load("items/Ion Shock", typeof(Item));
		// ResetStates clears the debuff, so a recycled shot carries no old shock.
		shot.ResetStates();
		Assert.Null(shot.debuff);
		var game = new GameObject("Game");
		// The inactive Game object supplies the statics that a detonation uses, and finally clears
		// them so later tests in the collection do not see them.
		game.SetActive(false);
		Zigfrak.game = game.AddComponent<Zigfrak>();
		Zigfrak.game.mainCamera = game.AddComponent<Camera>();
		Smoker.current = game.AddComponent<Smoker>();
		try
		{
			var mine = new GameObject("Proximity Mine").AddComponent<TakeDamage>();
			var fuse = mine.gameObject.AddComponent<ProximityDetonation>();
			// With a radius of 2000, the raider's collider at 2500 is out of reach and at 1500
			// inside. The raider has no hostile faction set, so any ship can set the mine off.
			fuse.radius = 2000;
			raider.gameObject.AddComponent<BoxCollider>();
			raider.transform.position = new Vector3(0, 0, 2500);
			fuse._SlowUpdate();
			Assert.False(mine.Exploded());
			raider.transform.position = new Vector3(0, 0, 1500);
			fuse._SlowUpdate();
			Assert.True(mine.Exploded());
		}
		finally { Zigfrak.game = null; Smoker.current = null; }
	}
}
