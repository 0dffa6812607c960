using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

/// <summary>Jobs 25-27 from the start: item effects, abilities and pets, bought at the Trading Post of Deep Forward A and used in space.</summary>
public class EffectTests
{
	/// <summary>The commands that buy the item at the vendor (and open it if it is a crate).</summary>
	static string Buy(string item) { return "click Buy " + item + "\nframes 1\n" + (item.EndsWith("Crate") ? "click Use " + item + "\nframes 1\n" : ""); }

	/// <summary>A new game that docks, sells the Hyperdrive, buys and undocks; then the commands, split into screens.</summary>
	static string[] Bought(string buy, string commands)
	{
		return HostTests.Play(HostTests.NewGame + "key G\nwait 12\nkey I\nframes 2\nclick Sell Hyperdrive\nframes 1\n" + buy + "key I\nframes 1\nkey G\nwait 6\n" + commands).Split("--\n");
	}

	static int Hull(string screen) { return int.Parse(Regex.Match(screen, @"Label: Hull (\d+)/1000").Groups[1].Value); }

	[Fact]
	public void BuffShowsItsNumbersBurnsTheHullWhileItLastsAndEndsOnTimeAndAHealRestoresIt()
	{
		string[] s = Bought(Buy("Combat Stims"), "key F3\nframes 30\nscreen\nwait 5\nkey I\nframes 1\nscreen\nkey I\nframes 1\nkey H\nframes 30\nscreen\nwait 6\nkey I\nframes 1\nscreen\n");
		Assert.Contains("Label: Effect Stim Rush 10s: +50% damage, +25% crit chance.", s[0]);
		Assert.Contains("Button: F3 Combat Stims x2 (2s)", s[0]);
		Assert.Contains("Label: Effect Stim Rush 5s: Suffering ~40 damage to health every 1.0s. +50% damage, +25% crit chance.", s[1]);
		Assert.InRange(Hull(s[1]), 650, 850);
		Assert.Contains("Label: Effect Health Pack 10s: Restoring around 50 health every 1.0 seconds.", s[2]);
		Assert.DoesNotContain("Stim Rush", s[3]);
		Assert.Contains("Label: Effect Health Pack 4s", s[3]);
		Assert.True(Hull(s[3]) > Hull(s[1]), s[3]);
	}

	[Fact]
	public void GadgetsActOnTheShipsAroundWithTheirMessages()
	{
		string[] s = Bought(Buy("Gadget Crate"), "wait 12\nscreen\nkey F3\nframes 30\nkey F4\nframes 2\nscreen\nwait 6\nkey F4\nframes 2\nkey F8\nframes 2\nscreen\nkey F6\nframes 30\nkey F5\nframes 30\nscreen\n");
		Assert.Contains("Label: Effect Cloaking Device!: Hides your ship while out of combat.", s[0]);
		Assert.Contains("Label: Activated Remote Mine(Clone)", s[1]);
		Assert.Contains("Label: No remote bombs in range (25.0K)", s[2]);
		Assert.Contains("Label: Polymorph requires a hostile target!", s[2]);
		Assert.Contains("Label: Preparing to launch Holoships...", s[3]);
		Assert.Contains("Label: Your ship has been disabled", s[3]);
		Assert.Contains("Label: Cloaking Device Fades! (Maverick)", s[3]);
		Assert.Matches(@"Label: Effect EMP Pulse (5|6|7|8|9|10)s", s[3]);
	}

	[Fact]
	public void DisplacerJumpsTowardTheHostileTheDisruptorBurnsItThePaintStacksAndPlasmaBurnsAllNear()
	{
		string[] s = Bought(Buy("Gadget Crate"), "key C\nframes 2\nwait 30\nkey Tab\nframes 2\nkey Home\nwait 3\nhold W\nwait 3\nrelease W\nwait 3\nkey F7\nframes 2\nscreen\nkey F10\nframes 60\nscreen\n"
			+ "key I\nframes 1\nclick Use Plasma Orb\nframes 1\nkey I\nframes 30\nscreen\nkey F8\nframes 30\nscreen\nwait 5\nscreen\n");
		Assert.Matches(@"Label: Raider\nLabel: d: 9\.\dK", s[0]);
		Assert.Contains("Label: Laser Burn (Raider)", s[1]);
		Assert.Matches(@"Label: 4\d \(Raider\)", s[1]);
		Assert.Contains("Label: Effect Cooldown: Ion Disruptor 4s: Destroying «Raider» will clear this cooldown.", s[1]);
		Assert.Matches("Label: Effect Hunter's Mark x[1-9]\\d*: ", s[1]);
		Assert.Matches(@"Label: \d+ \(Hunter Marauder\)", s[2]);
		Assert.Contains("Label: Effect Plasma Ball 10s", s[2]);
		Assert.Contains("Label: Effect Polymorph 15s", s[3]);
		Assert.DoesNotContain("requires a hostile target", s[3]);
		Assert.Contains("Label: Effect Hunter's Rush ", s[4]);
	}

	[Fact]
	public void MassInfectionTurnsEveryXenoidShipSymbioid()
	{
		string[] s = Bought(Buy("Gadget Crate"), "wait 40\nkey I\nframes 1\nclick Use Infection Vial\nframes 1\nkey I\nwait 4\nscreen\n");
		Assert.Contains("Label: Raider becomes infected by\nLabel:  [\nButton: Symbioid Virus", s[0]);
		Assert.Contains("Label: Hunter Marauder becomes infected by", s[0]);
		Assert.Contains("Label: Infected Raider\n", s[0]);
	}

	[Fact]
	public void PetIsCalledCountedByItsBondAndRecalledWhenUnequipped()
	{
		string[] s = Bought(Buy("Wingman Crate"), "screen\nkey I\nframes 1\nclick Unequip Wingman Beacon\nframes 1\nkey I\nwait 11\nscreen\n");
		Assert.Contains("Label: Called pet:", s[0]);
		Assert.Contains("Label: Effect Pack Bond x1: +5% damage per pet; at your last chance a pet dies in your place.", s[0]);
		Assert.Contains("Label: Unequipped Pet:", s[1]);
		Assert.DoesNotContain("Pack Bond", s[1]);
	}

	[Fact]
	public void PetFightsBesideAnUnarmedPilotClosingOnTheHostile()
	{
		string[] s = Bought(Buy("Wingman Crate"), "wait 30\nkey Tab\nframes 2\nkey Home\nwait 3\nhold W\nwait 40\nrelease W\nscreen\nkey I\nframes 1\nscreen\n");
		Assert.Matches(@"Label: [1-9]\d+ \(Raider\)", s[0]);
		Assert.Contains("Label: Weapon 1: empty", s[1]);
		Assert.Contains("Button: Unequip Wingman Beacon (Pet 1)", s[1]);
	}

	[Fact]
	public void APetDiesInThePilotsPlaceAtTheLastChanceTheBondNames()
	{
		string[] s = Bought("click Sell Basic Shield\nframes 1\n" + Buy("Wingman Crate") + Buy("Combat Stims"),
			"key F3\nwait 2\nkey F3\nwait 2\nkey F3\n" + string.Concat(System.Linq.Enumerable.Repeat("wait 2\nscreen\n", 18)));
		Assert.Contains(s, x => x.Contains("Label: LAST CHANCE!"));
		Assert.DoesNotContain(s, x => x.Contains("destroyed"));
	}

	[Fact]
	public void EmpSparesAShipDisabledInTheLastFifteenSecondsAndPayloadsWaitOutTheirCooldown()
	{
		string[] s = Bought(Buy("Gadget Crate"), "key F5\nframes 30\nkey F5\nframes 2\nscreen\n");
		Assert.DoesNotContain("Your ship has been disabled", s[0]);
		Assert.Contains("Label: Item is cooling down:", s[0]);
	}

	[Fact]
	public void TractorDropsTheCloakAndPullsLooseCargoBackAboard()
	{
		string[] s = Bought(Buy("Gadget Crate"), "hold W\nwait 4\nrelease W\nwait 8\nkey I\nframes 1\nclick Jettison Ricochet Drive\nframes 1\nkey I\nwait 2\nkey F9\nframes 30\nscreen\nwait 5\nscreen\n");
		Assert.Contains("Label: Cloaking Device Fades! (Maverick)", s[0]);
		Assert.Contains("Label: Effect Cooldown: Tractor Beam 5s", s[0]);
		Assert.Contains("Label: Added Payload:", s[1]);
	}

	[Fact]
	public void DamageModAddsItsModifiersOnceAndTakesThemBackOnce()
	{
		var unit = new GameObject("Unit").AddComponent<CombatUnit>();
		unit.td = unit.gameObject.AddComponent<TakeDamage>();
		var all = new GameObject("Stim Rush").AddComponent<DamageMod>();
		var thermal = new GameObject("Burn").AddComponent<DamageMod>();
		all.amount = 0.5;
		all.critChanceAmount = 0.25;
		thermal.damageType = DamageType.Thermal;
		thermal.amount = 0.2;
		all.ApplyToUnit(unit);
		all.OnEnable();
		thermal.ApplyToUnit(unit);
		Assert.Equal(1.5f, unit.td.DamageModifier(DamageType.Electro), 3);
		Assert.Equal(1.8f, unit.td.DamageModifier(DamageType.Thermal), 3);
		Assert.Equal(1.25f, unit.td.CritChanceModifier(DamageType.Kinetic), 3);
		all.OnDisable();
		all.OnDisable();
		Assert.Equal(1f, unit.td.DamageModifier(DamageType.Electro), 3);
		Assert.Equal(1.2f, unit.td.DamageModifier(DamageType.Thermal), 3);
		Assert.Equal(1f, unit.td.CritChanceModifier(DamageType.Kinetic), 3);
	}
}
